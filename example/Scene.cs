// The host's part: loads the plugin as BepInEx does and builds a small Valheim scene.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;

public static class Scene
{
    public const string ConfigPath = "BepInEx/config/chestlink.valheim.cfg";
    public static Player Me;
    public static InventoryGui Gui;
    public static BaseUnityPlugin Plugin;

    /// A new scene with the game, its pack window, a camera and the local player at the origin, then the plugin,
    /// which finds its config file (a fresh install's defaults unless keepConfig).
    public static void Start(bool keepConfig = false)
    {
        Host.Reset();
        if (!keepConfig && File.Exists(ConfigPath)) File.Delete(ConfigPath);
        new GameObject("Game").AddComponent<Game>();
        Gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
        new GameObject("GameCamera").AddComponent<GameCamera>();
        Me = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        LoadPlugin();
    }

    /// BepInEx's chainloader: the [BepInPlugin] class of the plugin's assembly goes on a manager object.
    public static void LoadPlugin()
    {
        Type type = Assembly.Load("ChestLink").GetTypes().First(t => t.IsSubclassOf(typeof(BaseUnityPlugin)) && t.GetCustomAttribute<BepInPlugin>() != null);
        Plugin = (BaseUnityPlugin)new GameObject("BepInEx_Manager").AddComponent(type);
    }

    public static ItemDrop Item(string name, int maxStack = 50, int maxQuality = 1)
    {
        var drop = new GameObject(name).AddComponent<ItemDrop>();
        drop.m_itemData.m_shared.m_name = name;
        drop.m_itemData.m_shared.m_maxStackSize = maxStack;
        drop.m_itemData.m_shared.m_maxQuality = maxQuality;
        return drop;
    }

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

    public static ItemDrop.ItemData Give(Inventory inv, ItemDrop item, int amount, int quality = 1)
    {
        ItemDrop.ItemData data = item.m_itemData.Clone();
        data.m_stack = amount;
        data.m_quality = quality;
        inv.AddItem(data);
        return data;
    }

    public static string Show(Inventory inv) =>
        string.Join(", ", inv.GetAllItems().Select(i => $"{i.m_shared.m_name} x{i.m_stack}" + (i.m_quality > 1 ? $" q{i.m_quality}" : "")));

    public static Piece.Requirement Req(ItemDrop item, int amount) => new Piece.Requirement { m_resItem = item, m_amount = amount };
}
