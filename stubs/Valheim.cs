// Stand-in for Valheim, and at the end TextMeshPro: what the plugin uses, with the game's rules for the pack alone.
// Patched methods keep the parameter names that the patches bind.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Item = ItemDrop.ItemData;

public struct Vector2i { public int x, y; public Vector2i(int x, int y) => (this.x, this.y) = (x, y); }

public class Game : MonoBehaviour
{
    public static Game instance;
    public static int m_worldLevel;
    public PlayerProfile m_profile = new();
    private void Awake() => instance = this;
    public PlayerProfile GetPlayerProfile() => m_profile;
}

public class PlayerProfile { public long m_playerID = 1; public long GetPlayerID() => m_playerID; }
public class MessageHud { public enum MessageType { Center } public static string m_lastMessage; }
/// <summary>
/// Returns the text unchanged; the game translates $ tokens into the chosen language.
/// </summary>
public class Localization { public static Localization instance = new(); public string Localize(string text) => text; }
public static class ZDOVars { public static readonly int s_inUse = "InUse".GetHashCode(); }
public class ZDO { public Dictionary<int, int> m_ints = new(); public int GetInt(int hash, int defaultValue) => m_ints.TryGetValue(hash, out int v) ? v : defaultValue; }

public class ZInput
{
    public static ZInput instance = new();
    public static bool GetKeyDown(KeyCode key) => Host.Down.Contains(key);
    public static bool GetKey(KeyCode key) => Host.Held.Contains(key) || GetKeyDown(key);
}

public static class ZCursor { public static CursorLockMode LockState; public static void Show() { } }

/// <summary>
/// Locks the cursor on every Update here; the game frees it while the inventory or a menu is open.
/// </summary>
public class GameCamera : MonoBehaviour { private void Update() => UpdateMouseCapture(); private void UpdateMouseCapture() => ZCursor.LockState = CursorLockMode.Locked; }

public class ZNetView : MonoBehaviour
{
    public ZDO m_zdo = new();
    public bool m_owner = true;
    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => m_owner;
    public ZDO GetZDO() => m_zdo;
    public void ClaimOwnership() => m_owner = true;
}

public class ItemDrop : MonoBehaviour
{
    public Item m_itemData = new();
    public class SharedData { public string m_name; public int m_maxStackSize = 1, m_maxQuality = 1; }

    public class ItemData
    {
        public SharedData m_shared = new();
        public int m_stack = 1, m_quality = 1, m_worldLevel;
        public bool m_equipped;
        public Vector2i m_gridPos;
        public Dictionary<string, string> m_customData = new();
        /// <summary>
        /// Copies only the shared data, stack, quality and world level here; the game's Clone
        /// copies every field and makes a new copy of the custom data, so a clone there keeps grid
        /// position, equipped state and custom data.
        /// </summary>
        public Item Clone() => new() { m_shared = m_shared, m_stack = m_stack, m_quality = m_quality, m_worldLevel = m_worldLevel };
    }
}

public class Inventory
{
    public int m_width, m_height;
    public List<Item> m_inventory = new();
    public Inventory(int w, int h) { m_width = w; m_height = h; }
    public List<Item> GetAllItems() => m_inventory;
    public Item GetItemAt(int x, int y) => m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);
    public bool HaveEmptySlot() => m_inventory.Count < m_width * m_height;
    public bool ContainsItemByName(string name) => m_inventory.Exists(i => i.m_shared.m_name == name);
    /// <summary>
    /// Does nothing here; the game's Changed recomputes the weight and calls the inventory's change
    /// listeners.
    /// </summary>
    public void Changed() { }

    private List<Item> Items(string name, int quality, bool matchWorldLevel) => m_inventory.FindAll(i =>
        i.m_shared.m_name == name && (quality < 0 || i.m_quality == quality) && (!matchWorldLevel || i.m_worldLevel >= Game.m_worldLevel));

    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true) => Items(name, quality, matchWorldLevel).Sum(i => i.m_stack);
    public Item GetItem(string name, int quality = -1) => Items(name, quality, false).FirstOrDefault();

    public int FindFreeStackSpace(string name, float worldLevel) =>
        m_inventory.Where(i => i.m_shared.m_name == name && i.m_worldLevel == worldLevel).Sum(i => i.m_shared.m_maxStackSize - i.m_stack);

    public bool CanAddItem(GameObject prefab, int stack) =>
        HaveEmptySlot() || FindFreeStackSpace(prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_name, 0) >= stack;

    public Item AddItem(GameObject prefab, int amount)
    {
        Item item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_stack = amount;
        return AddItem(item) ? item : null;
    }

    // Fills the stacks of the same item, then a free slot, the top row (the pack's hotbar) last.
    // What does not fit stays in the item.
    public bool AddItem(Item item)
    {
        // Stacks merge only with items that share the same SharedData object here; the game finds
        // a free stack by item name, quality and world level.
        foreach (Item s in m_inventory.Where(i => i.m_shared == item.m_shared && i.m_quality == item.m_quality && i.m_worldLevel == item.m_worldLevel))
        {
            int n = Math.Min(item.m_stack, s.m_shared.m_maxStackSize - s.m_stack);
            s.m_stack += n;
            item.m_stack -= n;
        }
        int slot = Enumerable.Range(m_width, m_width * m_height).FirstOrDefault(i => GetItemAt(i % m_width, i / m_width % m_height) == null);
        if (item.m_stack > 0 && slot == 0) return false;
        item.m_gridPos = new Vector2i(slot % m_width, slot / m_width % m_height);
        if (item.m_stack > 0) m_inventory.Add(item);
        return true;
    }

    public bool RemoveItem(Item item) => m_inventory.Remove(item);

    public bool RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        foreach (Item item in Items(name, itemQuality, worldLevelBased))
        {
            int n = Math.Min(amount, item.m_stack);
            item.m_stack -= n;
            amount -= n;
            if (item.m_stack == 0) m_inventory.Remove(item);
        }
        return amount == 0;
    }
}

public class Container : MonoBehaviour
{
    public ZNetView m_nview;
    public Vagon m_wagon;
    public bool m_checkGuardStone = true, m_inUse;
    public long m_owner;
    /// <summary>
    /// Every container is 4 by 2 here; the game sizes it from the container's width and height
    /// fields.
    /// </summary>
    private Inventory m_inventory = new(4, 2);
    private void Awake() => m_nview = GetComponent<ZNetView>();
    private void OnDestroyed() { }
    public Inventory GetInventory() => m_inventory;
    public bool IsInUse() => m_inUse;
    public bool CheckAccess(long playerID) => m_owner == 0 || m_owner == playerID;
}

public class Vagon : MonoBehaviour { public bool m_inUse; public bool InUse() => m_inUse; }
public class Ship : MonoBehaviour { }
public class TombStone : MonoBehaviour { }

public class PrivateArea : MonoBehaviour
{
    public static List<PrivateArea> m_allAreas = new();
    public float m_radius = 32f;
    public long m_creator;
    private void Awake() => m_allAreas.Add(this);

    /// <summary>
    /// Only the creator counts here; the game also lets permitted players through and ignores wards
    /// that are not enabled.
    /// </summary>
    public static bool CheckAccess(Vector3 point) => !m_allAreas.Exists(a => a && (a.transform.position - point).sqrMagnitude <= a.m_radius * a.m_radius &&
        a.m_creator != Game.instance.GetPlayerProfile().GetPlayerID());
}

public class Piece
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1, m_amountPerLevel = 1, m_extraAmountOnlyOneIngredient;
        public bool m_upgraderResource;
        public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
    }
}

public class Recipe { public ItemDrop m_item; public int m_amount = 1; public bool m_requireOnlyOneIngredient; public Piece.Requirement[] m_resources; }
public class CraftingStation : MonoBehaviour { public bool m_upgrader; }
public class Humanoid : MonoBehaviour { public Inventory m_inventory = new(8, 4); public Inventory GetInventory() => m_inventory; }

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public CraftingStation m_currentStation;
    public GameObject m_hovering;
    public CraftingStation GetCurrentCraftingStation() => m_currentStation;
    public GameObject GetHoverObject() => m_hovering;
    /// <summary>
    /// Only stores the text in MessageHud.m_lastMessage; the game shows it on the HUD.
    /// </summary>
    public void Message(MessageHud.MessageType type, string msg) => MessageHud.m_lastMessage = msg;
    public bool TakeInput() => !InventoryGui.IsVisible();
    private static string Name(Piece.Requirement req) => req.m_resItem.m_itemData.m_shared.m_name;

    public bool HaveRequirementItems(Recipe piece, bool discover, int qualityLevel, int amount = 1)
    {
        foreach (Piece.Requirement req in piece.m_resources)
        {
            bool have = m_inventory.CountItems(Name(req)) >= req.GetAmount(qualityLevel) * amount;
            if (piece.m_requireOnlyOneIngredient == have) return have;
        }
        return !piece.m_requireOnlyOneIngredient;
    }

    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int itemQuality = -1, int multiplier = 1)
    {
        foreach (Piece.Requirement req in requirements) m_inventory.RemoveItem(Name(req), req.GetAmount(qualityLevel) * multiplier, itemQuality);
    }

    public Item GetFirstRequiredItem(Inventory inventory, Recipe recipe, int qualityLevel, out int amount, out int extraAmount, int craftMultiplier)
    {
        Piece.Requirement req = recipe.m_resources.FirstOrDefault(r => inventory.CountItems(Name(r)) >= r.GetAmount(qualityLevel) * craftMultiplier);
        amount = req?.GetAmount(qualityLevel) * craftMultiplier ?? 0;
        extraAmount = req?.m_extraAmountOnlyOneIngredient ?? 0;
        return req == null ? null : inventory.GetItem(Name(req));
    }
}

public class InventoryElement { public Vector2i Position; public GameObject m_go; }

public class InventoryGrid
{
    public Inventory m_inventory;
    public InventoryElement m_hovered;
    public List<InventoryElement> m_elements = new();
    public Inventory GetInventory() => m_inventory;
    public InventoryElement GetHoveredElement() => m_hovered;

    public void UpdateGui()
    {
        for (int i = m_elements.Count; i < m_inventory.m_width * m_inventory.m_height; i++)
            m_elements.Add(new InventoryElement { Position = new Vector2i(i % m_inventory.m_width, i / m_inventory.m_width), m_go = new GameObject("slot") });
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public bool m_visible;
    public Container m_currentContainer;
    public Item m_dragItem, m_craftUpgradeItem;
    public Inventory m_dragInventory;
    public InventoryGrid m_playerGrid = new();
    public Recipe m_craftRecipe;
    public List<Piece.Requirement> m_reqList = new();
    public List<Transform> m_recipeRequirementList = new();
    public static bool IsVisible() => instance && instance.m_visible;
    private int CraftQuality => m_craftUpgradeItem != null ? m_craftUpgradeItem.m_quality + 1 : 1;
    private void Awake() => instance = this;

    private void Update()
    {
        Player player = Player.m_localPlayer;
        if (!m_visible || !player) return;
        m_playerGrid.m_inventory = player.GetInventory();
        m_playerGrid.UpdateGui();
        if (m_craftRecipe != null) SetupRequirementList(CraftQuality, player, 1);
    }

    public void SetupRequirementList(int quality, Player player, int amount)
    {
        m_reqList.Clear();
        foreach (Piece.Requirement req in m_craftRecipe.m_resources)
        {
            if (m_recipeRequirementList.Count == m_reqList.Count)
            {
                var text = new GameObject("res_amount");
                text.AddComponent<TMP_Text>();
                text.transform.SetParent(new GameObject("req").transform);
                m_recipeRequirementList.Add(text.transform.parent);
            }
            if (SetupRequirement(m_recipeRequirementList[m_reqList.Count], req, player, true, quality, amount)) m_reqList.Add(req);
        }
    }

    // The amount's text: the game's "missing" colour when the pack alone lacks it.
    public static bool SetupRequirement(Transform elementRoot, Piece.Requirement req, Player player, bool craft, int quality, int craftMultiplier)
    {
        int need = req.GetAmount(quality) * craftMultiplier;
        var text = elementRoot.Find("res_amount").GetComponent<TMP_Text>();
        text.text = need.ToString();
        text.color = player.GetInventory().CountItems(req.m_resItem.m_itemData.m_shared.m_name) < need ? Color.red : Color.white;
        return need > 0;
    }

    public void DoCrafting(Player player)
    {
        Inventory inv = player.GetInventory();
        int quality = CraftQuality, amount = m_craftRecipe.m_amount;
        if (!player.HaveRequirementItems(m_craftRecipe, false, quality)) return;
        if (m_craftRecipe.m_requireOnlyOneIngredient)
        {
            Item first = player.GetFirstRequiredItem(inv, m_craftRecipe, quality, out int need, out int extra, 1);
            if (first == null) return;
            inv.RemoveItem(first.m_shared.m_name, need, first.m_quality, true);
            amount += extra;
        }
        else player.ConsumeResources(m_craftRecipe.m_resources, quality);
        if (m_craftUpgradeItem != null) m_craftUpgradeItem.m_quality = quality;
        else inv.AddItem(m_craftRecipe.m_item.gameObject, amount);
    }
}

public class CookingStation : MonoBehaviour
{
    public class ItemConversion { public ItemDrop m_from, m_to; }
    public List<ItemConversion> m_conversion = new();
    public bool m_requireFire, m_fireLit = true;
    public float m_cookTime = 10f;
    public ItemConversion[] m_slots = new ItemConversion[3];
    public float[] m_doneAt = new float[3];
    private int DoneSlot() => Array.FindIndex(m_doneAt, t => t > 0f && t <= Time.time);
    public bool HaveDoneItem() => DoneSlot() >= 0;
    public int GetFreeSlot() => Array.IndexOf(m_slots, null);
    public bool IsFireLit() => m_fireLit;
    public Item FindCookableItem(Inventory inventory) => m_conversion.Select(c => inventory.GetItem(c.m_from.m_itemData.m_shared.m_name)).FirstOrDefault(i => i != null);

    // Hands a done item to the user, else puts one cookable item from the user's pack on a free slot.
    public bool OnInteract(Humanoid user)
    {
        Inventory inv = user.GetInventory();
        int slot = DoneSlot();
        if (slot >= 0)
        {
            inv.AddItem(m_slots[slot].m_to.gameObject, 1);
            (m_slots[slot], m_doneAt[slot]) = (null, 0f);
            return true;
        }
        Item item = FindCookableItem(inv);
        slot = GetFreeSlot();
        if (item == null || slot < 0 || (m_requireFire && !IsFireLit())) return false;
        inv.RemoveItem(item.m_shared.m_name, 1);
        (m_slots[slot], m_doneAt[slot]) = (m_conversion.Find(c => c.m_from.m_itemData.m_shared == item.m_shared), Time.time + m_cookTime);
        return true;
    }
}

public class Smelter : MonoBehaviour
{
    public class ItemConversion { public ItemDrop m_from; }
    public ItemDrop m_fuelItem;
    public int m_maxOre = 10, m_maxFuel = 20;
    public List<ItemConversion> m_conversion = new();
    public List<string> m_queue = new();
    public float m_fuel;
    public int GetQueueSize() => m_queue.Count;
    public void QueueOre(string name) => m_queue.Add(name);
    public float GetFuel() => m_fuel;
    public void SetFuel(float fuel) => m_fuel = fuel;

    // The ore input: one ore that it converts from the user's pack.
    public bool OnAddOre(Humanoid user, Item item)
    {
        item ??= m_conversion.Select(c => user.GetInventory().GetItem(c.m_from.m_itemData.m_shared.m_name)).FirstOrDefault(i => i != null);
        if (item == null || GetQueueSize() >= m_maxOre) return false;
        user.GetInventory().RemoveItem(item.m_shared.m_name, 1);
        QueueOre(item.m_shared.m_name);
        return true;
    }

    // The fuel input: one fuel item from the user's pack.
    public bool OnAddFuel(Humanoid user, Item item)
    {
        if (GetFuel() > m_maxFuel - 1 || !user.GetInventory().RemoveItem(m_fuelItem.m_itemData.m_shared.m_name, 1)) return false;
        SetFuel(GetFuel() + 1);
        return true;
    }
}

namespace TMPro
{
    public class TMP_Text : MonoBehaviour { public Color color; public string text; }
    public class TextMeshProUGUI : TMP_Text { }
}
