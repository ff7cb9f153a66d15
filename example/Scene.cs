// The host's part: loads the plugin as BepInEx does and builds small scenes.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;

public static class Scene
{
    /// <summary>
    /// The same path that BaseUnityPlugin builds from the plugin's GUID, so deleting the file makes
    /// the next load bind every setting at its default.
    /// </summary>
    public const string ConfigPath = "BepInEx/config/chestlink.valheim.cfg";
    public static Player Me;
    public static InventoryGui Gui;
    public static BaseUnityPlugin Instance;

    /// A new scene (game, pack window, camera, local player), then the plugin as BepInEx loads it.
    public static void Start(bool keepConfig = false)
    {
        // Destroys every object from the last scene, releases held keys and moves Time.time on by
        // 10 s, so timestamps from before look old.
        Host.Reset();
        // keepConfig keeps the file the previous plugin saved, so a test can check that settings
        // come back after a reload.
        if (!keepConfig && File.Exists(ConfigPath)) File.Delete(ConfigPath);
        // AddComponent runs Awake at once, so Game.instance and InventoryGui.instance are set
        // before the plugin's Awake runs.
        new GameObject("Game").AddComponent<Game>();
        Gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
        new GameObject("GameCamera").AddComponent<GameCamera>();
        Me = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        // Takes the first type in the ChestLink assembly that carries BepInPlugin; its constructor
        // opens the config file, and Awake then binds, patches and adds the panels.
        Type type = Assembly.Load("ChestLink").GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
        Instance = (BaseUnityPlugin)new GameObject("BepInEx_Manager").AddComponent(type);
    }

    /// <summary>
    /// Each call makes new SharedData, so items from separate calls never stack here, because
    /// AddItem merges by shared reference, though CountItems by name adds them together.
    /// </summary>
    public static ItemDrop Item(string name, int maxStack = 50, int maxQuality = 1)
    {
        var drop = new GameObject(name).AddComponent<ItemDrop>();
        drop.m_itemData.m_shared = new() { m_name = name, m_maxStackSize = maxStack, m_maxQuality = maxQuality };
        return drop;
    }

    /// <summary>
    /// ZNetView goes on first so that T's Awake, such as Container's, finds it; the player stands
    /// at the origin, so x is the distance in metres.
    /// </summary>
    public static T Place<T>(float x) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.transform.position = new Vector3(x, 0f, 0f);
        go.AddComponent<ZNetView>();
        return go.AddComponent<T>();
    }

    public static Container Chest(float x, params (ItemDrop item, int amount)[] items)
    {
        var chest = Place<Container>(x);
        foreach (var (item, amount) in items) Give(chest.GetInventory(), item, amount);
        return chest;
    }

    /// <summary>
    /// If AddItem merges the whole stack into an existing one, the returned item has stack 0 and is
    /// not in the inventory.
    /// </summary>
    public static ItemDrop.ItemData Give(Inventory inv, ItemDrop item, int amount, int quality = 1)
    {
        ItemDrop.ItemData data = item.m_itemData.Clone();
        (data.m_stack, data.m_quality) = (amount, quality);
        inv.AddItem(data);
        return data;
    }

    public static string Show(Inventory inv) =>
        string.Join(", ", inv.GetAllItems().Select(i => $"{i.m_shared.m_name} x{i.m_stack}" + (i.m_quality > 1 ? $" q{i.m_quality}" : "")));

    /// A pack, a chest that holds each of its items and a full one with 18 of 20 Stone.
    public static (Container, Container) Deposit()
    {
        ItemDrop resin = Item("Resin"), honey = Item("Honey"), axe = Item("Axe", 1), tar = Item("Tar"), stone = Item("Stone", 20), wood = Item("Wood");
        Inventory pack = Me.GetInventory();
        // Resin carries the lock key in custom data, Honey becomes the dragged item, the Axe is
        // equipped and Tar is moved to (7, 0) in the top row, the hotbar; Wood and Stone carry no
        // such mark.
        Give(pack, resin, 3).m_customData["ChestLink.Locked"] = "1";
        Gui.m_dragItem = Give(pack, honey, 2);
        Give(pack, axe, 1).m_equipped = true;
        Give(pack, tar, 4).m_gridPos = new Vector2i(7, 0);
        Give(pack, wood, 30);
        Give(pack, stone, 15);
        Container full = Chest(3f, (stone, 18));
        // Seven Fillers, each with its own SharedData, take the seven slots left beside the Stone,
        // so the 4×2 chest is full and only 2 more Stone fit.
        for (int i = 0; i < 7; i++) Give(full.GetInventory(), Item("Filler"), 1);
        return (Chest(2f, (wood, 1), (resin, 1), (honey, 1), (axe, 1), (tar, 1)), full);
    }

    /// Shows a recipe, with a chest of 10 Wood at 6 m, for a frame, then crafts it.
    public static Container Craft(bool onlyOne, params Piece.Requirement[] reqs)
    {
        // Visible, so the frame's InventoryGui.Update fills the requirement rows for this recipe
        // before the craft.
        Gui.m_visible = true;
        Gui.m_craftRecipe = new Recipe { m_item = Item("Club", 1), m_resources = reqs, m_requireOnlyOneIngredient = onlyOne };
        Container chest = Chest(6f, (Item("Wood"), 10));
        Host.Frame();
        Gui.DoCrafting(Me);
        return chest;
    }

    public static (CookingStation, Container) Grill()
    {
        var grill = Place<CookingStation>(1f);
        grill.m_conversion.Add(new CookingStation.ItemConversion { m_from = Item("RawMeat"), m_to = Item("CookedMeat") });
        return (grill, Chest(3f, (grill.m_conversion[0].m_from, 2)));
    }

    /// A smelter that the player looks at, half full, and two chests of ore and Coal.
    public static (Smelter, Container, Container) Smelter()
    {
        ItemDrop coal = Item("Coal"), copper = Item("CopperOre"), tin = Item("TinOre");
        var smelter = Place<Smelter>(1f);
        smelter.m_fuelItem = coal;
        foreach (ItemDrop ore in new[] { copper, tin }) smelter.m_conversion.Add(new() { m_from = ore });
        // Five of the 10 ore places and 10 of the 20 fuel are used, leaving room for 5 ore and 10
        // fuel.
        smelter.m_queue.AddRange(Enumerable.Repeat("CopperOre", 5));
        smelter.SetFuel(10f);
        Me.m_hovering = smelter.gameObject;
        return (smelter, Chest(2f, (copper, 3), (coal, 4)), Chest(4f, (tin, 6), (coal, 20)));
    }

    public static Color AmountColour(int row) => Gui.m_recipeRequirementList[row].Find("res_amount").GetComponent<TMPro.TMP_Text>().color;

    /// <summary>
    /// Slot elements exist only after InventoryGui.Update has run with the window visible; each
    /// active marker child yields the name of the pack item at that slot.
    /// </summary>
    public static string[] Marked() => Gui.m_playerGrid.m_elements.Where(e => e.m_go.transform.Find("ChestLink.LockMarker")?.gameObject.activeSelf == true)
        .Select(e => Me.GetInventory().GetItemAt(e.Position.x, e.Position.y).m_shared.m_name).ToArray();

    public static Piece.Requirement Req(ItemDrop item, int amount) => new() { m_resItem = item, m_amount = amount };
}
