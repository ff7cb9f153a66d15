using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace ChestLink
{
    /// <summary>
    /// BepInEx entry point: binds the settings, applies the Harmony patches and
    /// attaches the settings window and the info panels.
    /// </summary>
    [BepInPlugin(Guid, "ChestLink", "1.0.0")]
    internal class Plugin : BaseUnityPlugin
    {
        internal const string Guid = "chestlink.valheim";

        internal static ManualLogSource Log;
        internal static ConfigEntry<bool> ModEnabled, SkipEquipped, SkipHotbar, IncludeCartsAndShips, CraftFromChests, RequireStation,
            CookFromChests, SmelterFromChests, ShowRequirementPanel, ShowSmelterPanel, ShowLockMarkers;
        internal static ConfigEntry<float> DepositRange, CraftingRange, SmelterRange;
        internal static ConfigEntry<KeyCode> DepositKey, LockModifier, LockKey, SmelterModifier, ConfigMenuKey;

        private static Harmony _harmony;

        private void Awake()
        {
            Log = Logger;

            ModEnabled = Config.Bind("General", "ModEnabled", true, "Deposit, item lock, crafting, cooking and smelting from chests.");
            ConfigMenuKey = Config.Bind("General", "ConfigMenuKey", KeyCode.F7, "Opens and closes the settings window.");

            DepositRange = Range("DepositRange", "Chests within this distance take deposits.");
            CraftingRange = Range("CraftingRange", "Chests within this distance supply crafting and cooking.");
            SmelterRange = Range("SmelterRange", "Chests within this distance supply smelters.");

            DepositKey = Config.Bind("Deposit", "DepositKey", KeyCode.G, "Deposits the pack into nearby chests that already hold each item.");
            SkipEquipped = Config.Bind("Deposit", "SkipEquipped", true, "Equipped items stay in the pack.");
            SkipHotbar = Config.Bind("Deposit", "SkipHotbar", true, "The hotbar (top row) stays in the pack.");
            IncludeCartsAndShips = Config.Bind("Deposit", "IncludeCartsAndShips", false, "Carts and ships count as chests.");
            LockModifier = Config.Bind("Deposit", "LockModifier", KeyCode.LeftAlt, "Held with LockKey to lock the hovered item.");
            LockKey = Config.Bind("Deposit", "LockKey", KeyCode.L, "Locks or unlocks the hovered item; locked items are never deposited.");

            CraftFromChests = Config.Bind("Crafting", "CraftFromChests", true, "Crafting and upgrading use nearby chests.");
            RequireStation = Config.Bind("Crafting", "RequireStation", false, "Only while using a crafting station.");
            CookFromChests = Config.Bind("Crafting", "CookFromChests", true, "Cooking stations take raw food from nearby chests.");
            SmelterFromChests = Config.Bind("Crafting", "SmelterFromChests", true, "SmelterModifier + E fills a smelter from nearby chests.");
            SmelterModifier = Config.Bind("Crafting", "SmelterModifier", KeyCode.LeftShift, "Held while using a smelter to fill it.");

            ShowRequirementPanel = Config.Bind("Display", "ShowRequirementPanel", true, "Pack and chest amounts while crafting.");
            ShowSmelterPanel = Config.Bind("Display", "ShowSmelterPanel", true, "Chest stock of a smelter's fuel and ores.");
            ShowLockMarkers = Config.Bind("Display", "ShowLockMarkers", true, "Marks locked items in the pack.");

            if (_harmony == null)
            {
                _harmony = new Harmony(Guid);
                _harmony.PatchAll(typeof(Plugin).Assembly);
            }

            gameObject.AddComponent<ConfigWindow>();
            gameObject.AddComponent<RequirementPanel>();
            gameObject.AddComponent<SmelterPanel>();
        }

        private ConfigEntry<float> Range(string key, string description) =>
            Config.Bind("Ranges", key, 15f, new ConfigDescription(description + " Meters.", new AcceptableValueRange<float>(1f, 50f)));

        private void Update()
        {
            if (ZInput.GetKeyDown(ConfigMenuKey.Value)) ConfigWindow.Toggle();

            Player player = Player.m_localPlayer;
            if (!ModEnabled.Value || player == null) return;
            if (ZInput.GetKeyDown(DepositKey.Value)) Deposit.Run(player);
            if (InventoryGui.IsVisible() && ZInput.GetKey(LockModifier.Value) && ZInput.GetKeyDown(LockKey.Value))
                ItemLock.ToggleSelected(player);
        }
    }
}
