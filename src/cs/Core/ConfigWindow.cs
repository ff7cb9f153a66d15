/*
 * Draws an IMGUI settings window that writes straight into the plugin's config entries, so each
 * change applies as soon as a control moves. The static IsOpen flag is the shared state: Toggle
 * flips it, Escape or the Close button clears it, and two Harmony postfixes read it. While it is
 * set, those postfixes free the cursor and block player input. OnGUI centres the window on its
 * first draw, then hands drawing to DrawWindow through GUILayout.Window on every GUI pass.
 */
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace ChestLink
{
    /// <summary>
    /// In-game settings panel.
    /// </summary>
    internal class ConfigWindow : MonoBehaviour
    {
        /// <summary>
        /// GUILayout.Window uses this constant id to tie each frame's drawing to the same window.
        /// </summary>
        private const int WindowId = 1128811595;

        /// <summary>
        /// Static, so the key handler, the patches and this component all see one shared open
        /// state.
        /// </summary>
        internal static bool IsOpen { get; private set; }

        internal static void Toggle() => IsOpen = !IsOpen;

        /// <summary>
        /// The size is fixed at 440 by 620; x and y are set once, on the first draw.
        /// </summary>
        private Rect _rect = new Rect(0f, 0f, 440f, 620f);
        private Vector2 _scroll;
        private bool _centered;

        private void Update()
        {
            // Escape only closes the window; reopening goes through Toggle.
            if (IsOpen && ZInput.instance != null && ZInput.GetKeyDown(KeyCode.Escape))
                IsOpen = false;
        }

        private void OnGUI()
        {
            if (!IsOpen) return;
            if (!_centered)
            {
                // Example: on a 1920 by 1080 screen, x = (1920 - 440) / 2 = 740 and y = (1080 -
                // 620) / 2 = 230.
                _rect.x = (Screen.width - _rect.width) / 2f;
                _rect.y = (Screen.height - _rect.height) / 2f;
                _centered = true;
            }
            GUI.backgroundColor = new Color(0.15f, 0.12f, 0.10f, 1f);
            // GUILayout.Window returns the rectangle after any drag. Storing it back keeps the
            // window's position from frame to frame.
            _rect = GUILayout.Window(WindowId, _rect, DrawWindow, "Brilara Auto Storage/Craft settings");
        }

        private void DrawWindow(int id)
        {
            // Everything up to EndScrollView scrolls; the button row after it stays fixed at the
            // bottom.
            _scroll = GUILayout.BeginScrollView(_scroll);

            Header("General");
            Toggle(Plugin.ModEnabled, "Mod enabled");

            Header("Ranges (meters)");
            Slider(Plugin.DepositRange, "Deposit range");
            Slider(Plugin.CraftingRange, "Crafting / cooking range");
            Slider(Plugin.SmelterRange, "Smelter range");

            // The label shows the key currently bound in config, read fresh each frame.
            Header("Deposit (" + Plugin.DepositKey.Value + ")");
            Toggle(Plugin.SkipEquipped, "Keep equipped items");
            Toggle(Plugin.SkipHotbar, "Keep hotbar (top row)");
            GUILayout.Label("Items only go into chests that already hold at least one of them.");
            Toggle(Plugin.IncludeCartsAndShips, "Include carts and ships");

            Header("Crafting, cooking & smelting");
            Toggle(Plugin.CraftFromChests, "Craft / upgrade from nearby chests");
            Toggle(Plugin.RequireStation, "Only while using a crafting station");
            Toggle(Plugin.CookFromChests, "Cooking stations take raw food from chests");
            Toggle(Plugin.SmelterFromChests, "Smelter fill (" + Plugin.SmelterModifier.Value + " + E)");

            Header("Display");
            Toggle(Plugin.ShowRequirementPanel, "Requirement panel while crafting");
            Toggle(Plugin.ShowSmelterPanel, "Smelter panel");
            Toggle(Plugin.ShowLockMarkers, "Lock markers on inventory slots");

            GUILayout.Space(8f);
            GUILayout.Label("Lock item: hover it in your inventory and press " +
                Plugin.LockModifier.Value + " + " + Plugin.LockKey.Value + ".");
            GUILayout.Label("Key bindings can be changed in BepInEx/config/chestlink.valheim.cfg");

            GUILayout.EndScrollView();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Reset ranges to 15 m"))
            {
                // Only the three range entries are reset; toggles keep their values.
                Plugin.DepositRange.Value = 15f;
                Plugin.CraftingRange.Value = 15f;
                Plugin.SmelterRange.Value = 15f;
            }
            if (GUILayout.Button("Close (" + Plugin.ConfigMenuKey.Value + ")")) IsOpen = false;
            GUILayout.EndHorizontal();

            // Dragging is limited to a strip 22 pixels high at the top. The 10000 width just spans
            // the whole title bar.
            GUI.DragWindow(new Rect(0f, 0f, 10000f, 22f));
        }

        private static void Header(string text)
        {
            GUILayout.Space(8f);
            GUILayout.Label("<b><color=#ffd27a>" + text + "</color></b>");
        }

        private static void Toggle(ConfigEntry<bool> entry, string label)
        {
            // Writing only on change avoids assigning the config value every GUI pass.
            bool value = GUILayout.Toggle(entry.Value, " " + label);
            if (value != entry.Value) entry.Value = value;
        }

        private static void Slider(ConfigEntry<float> entry, string label)
        {
            // Slider bounds come from the entry's AcceptableValueRange. Entries without one fall
            // back to 1 through 50.
            var range = entry.Description.AcceptableValues as AcceptableValueRange<float>;
            float min = range?.MinValue ?? 1f, max = range?.MaxValue ?? 50f;
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, GUILayout.Width(170f));
            float value = GUILayout.HorizontalSlider(entry.Value, min, max, GUILayout.Width(170f));
            GUILayout.Label(Mathf.Round(value) + " m", GUILayout.Width(50f));
            GUILayout.EndHorizontal();
            // Stored values snap to whole meters. For example, a slider at 14.6 stores 15, and
            // 15.2 against a stored 15 writes nothing.
            value = Mathf.Round(value);
            if (!Mathf.Approximately(value, entry.Value)) entry.Value = value;
        }

        // ------------------------------------------------------------------
        // Free the cursor and block player input while the window is open
        // ------------------------------------------------------------------

        [HarmonyPatch(typeof(GameCamera), "UpdateMouseCapture")]
        private static class MouseCapturePatch
        {
            private static void Postfix()
            {
                // When the window is closed, the game's own cursor handling stays as it was.
                if (!IsOpen) return;
                // Runs after the camera's capture update, so it overrides the game's cursor lock
                // on every frame the window is open.
                ZCursor.LockState = CursorLockMode.None;
                ZCursor.Show();
            }
        }

        [HarmonyPatch(typeof(Player), "TakeInput")]
        private static class TakeInputPatch
        {
            private static void Postfix(ref bool __result)
            {
                // A false result makes the player ignore movement and action input.
                if (IsOpen) __result = false;
            }
        }
    }
}
