/*
 * BepInEx entry point. Awake binds all settings into the plugin's config file as static entries
 * that the patches and panels read through Value. It applies the assembly's Harmony patches once
 * per process and adds the settings window and both panels to the plugin's own GameObject. Update
 * then polls keys every frame: the menu key always, and deposit and item lock only while the mod
 * is on and a local player exists.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace ChestLink
{
    /// <summary>Binds the settings, applies the patches, attaches the window and panels.</summary>
    [BepInPlugin(Guid, "ChestLink", "1.0.0")]
    internal class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also names the Harmony instance and, through BepInEx, the config file
        /// chestlink.valheim.cfg.
        /// </summary>
        internal const string Guid = "chestlink.valheim";

        /// <summary>
        /// Set in Awake; null until the plugin has loaded.
        /// </summary>
        internal static ManualLogSource Log;
        internal static ConfigEntry<bool> ModEnabled, SkipEquipped, SkipHotbar, IncludeCartsAndShips, CraftFromChests, RequireStation,
            CookFromChests, SmelterFromChests, ShowRequirementPanel, ShowSmelterPanel, ShowLockMarkers;
        internal static ConfigEntry<float> DepositRange, CraftingRange, SmelterRange;
        internal static ConfigEntry<KeyCode> DepositKey, LockModifier, LockKey, SmelterModifier, ConfigMenuKey;

        private static Harmony _harmony;

        private void Awake()
        {
            Log = Logger;

            ModEnabled = Config.Bind("General", "ModEnabled", true, "Master switch.");
            ConfigMenuKey = Config.Bind("General", "ConfigMenuKey", KeyCode.F7, "Opens the settings window.");
            DepositRange = Range("DepositRange", "Deposit range.");
            CraftingRange = Range("CraftingRange", "Crafting and cooking range.");
            SmelterRange = Range("SmelterRange", "Smelter range.");
            DepositKey = Config.Bind("Deposit", "DepositKey", KeyCode.G, "Deposits the pack.");
            SkipEquipped = Config.Bind("Deposit", "SkipEquipped", true, "Keep equipped items.");
            SkipHotbar = Config.Bind("Deposit", "SkipHotbar", true, "Keep the hotbar.");
            IncludeCartsAndShips = Config.Bind("Deposit", "IncludeCartsAndShips", false, "Use carts and ships.");
            LockModifier = Config.Bind("Deposit", "LockModifier", KeyCode.LeftAlt, "Held to lock an item.");
            LockKey = Config.Bind("Deposit", "LockKey", KeyCode.L, "Locks the hovered item.");
            CraftFromChests = Config.Bind("Crafting", "CraftFromChests", true, "Craft from chests.");
            RequireStation = Config.Bind("Crafting", "RequireStation", false, "Only at a station.");
            CookFromChests = Config.Bind("Crafting", "CookFromChests", true, "Cook from chests.");
            SmelterFromChests = Config.Bind("Crafting", "SmelterFromChests", true, "Fill smelters from chests.");
            SmelterModifier = Config.Bind("Crafting", "SmelterModifier", KeyCode.LeftShift, "Held to fill a smelter.");
            ShowRequirementPanel = Config.Bind("Display", "ShowRequirementPanel", true, "Requirement panel.");
            ShowSmelterPanel = Config.Bind("Display", "ShowSmelterPanel", true, "Smelter panel.");
            ShowLockMarkers = Config.Bind("Display", "ShowLockMarkers", true, "Lock markers.");

            // _harmony is static, so a later Awake, such as one for a new plugin object after a
            // scene reset, rebinds the settings but does not patch again.
            if (_harmony == null)
            {
                _harmony = new Harmony(Guid);
                // PatchAll applies every [HarmonyPatch] class in this assembly, Smelting among
                // them.
                _harmony.PatchAll(typeof(Plugin).Assembly);
            }

            gameObject.AddComponent<ConfigWindow>();
            gameObject.AddComponent<RequirementPanel>();
            gameObject.AddComponent<SmelterPanel>();
        }

        /// <summary>
        /// All three ranges default to 15 and declare 1 to 50 as acceptable.
        /// </summary>
        private ConfigEntry<float> Range(string key, string description) =>
            Config.Bind("Ranges", key, 15f, new ConfigDescription(description, new AcceptableValueRange<float>(1f, 50f)));

        private void Update()
        {
            // Checked before the ModEnabled test, so the settings window opens even with the mod
            // off.
            if (ZInput.GetKeyDown(ConfigMenuKey.Value)) ConfigWindow.Toggle();

            Player player = Player.m_localPlayer;
            if (!ModEnabled.Value || player == null) return;
            if (ZInput.GetKeyDown(DepositKey.Value)) Deposit.Run(player);
            // Locking needs the inventory open, LockModifier held and LockKey pressed this frame.
            if (InventoryGui.IsVisible() && ZInput.GetKey(LockModifier.Value) && ZInput.GetKeyDown(LockKey.Value))
                ItemLock.ToggleSelected(player);
        }
    }
}
