/*
 * Two IMGUI windows redrawn on every OnGUI. RequirementPanel is shown while Crafting reports the
 * local player crafting and has refreshed its shown recipe within the last half second; for each
 * requirement that applies at the current station, it lists the needed amount beside the pack
 * count and the chest count. SmelterPanel is shown whenever the player hovers a Smelter or one of
 * its children, and lists how many of its fuel and of each ore the chests within SmelterRange of
 * the player hold.
 */
using UnityEngine;

namespace ChestLink
{
    /// <summary>Needed, pack and chest amounts of the recipe that the crafting panel shows.</summary>
    internal class RequirementPanel : MonoBehaviour
    {
        private const int WindowId = 1128811596;

        private Rect _rect = new Rect(20f, 120f, 320f, 10f);

        private void OnGUI()
        {
            // The 0.5 s limit hides the panel soon after Crafting.ShownTime stops being refreshed.
            if (Plugin.ShowRequirementPanel.Value && Crafting.Active(Player.m_localPlayer) && Time.time - Crafting.ShownTime <= 0.5f)
                _rect = GUILayout.Window(WindowId, _rect, DrawWindow, "Requirements (pack + chests)");
        }

        private void DrawWindow(int id)
        {
            Player player = Player.m_localPlayer;
            foreach (Piece.Requirement req in Crafting.ShownRequirements)
            {
                if (!Crafting.Applies(req, player.GetCurrentCraftingStation())) continue;
                string name = req.m_resItem.m_itemData.m_shared.m_name;
                // The need is the per-level amount times the multiplier: amount 3 at multiplier 2
                // shows need 6.
                GUILayout.Label(Localization.instance.Localize(name) + ": need " + req.GetAmount(Crafting.ShownQuality) * Crafting.ShownMultiplier +
                    ", pack " + player.GetInventory().CountItems(name) + ", chests " + Crafting.ChestCount(player, name));
            }
        }
    }

    /// <summary>Chest stock of the fuel and ores of the smelter that the player looks at.</summary>
    internal class SmelterPanel : MonoBehaviour
    {
        private const int WindowId = 1128811597;

        private Rect _rect = new Rect(20f, 360f, 320f, 10f);

        private void OnGUI()
        {
            GameObject hover = Player.m_localPlayer != null ? Player.m_localPlayer.GetHoverObject() : null;
            Smelter smelter = hover != null ? hover.GetComponentInParent<Smelter>() : null;
            if (Plugin.ModEnabled.Value && Plugin.ShowSmelterPanel.Value && smelter != null)
                _rect = GUILayout.Window(WindowId, _rect, id => DrawWindow(smelter), "Smelter (chests)");
        }

        private static void DrawWindow(Smelter smelter)
        {
            Line("Fuel", smelter.m_fuelItem);
            foreach (Smelter.ItemConversion c in smelter.m_conversion) Line("Ore", c.m_from);
        }

        private static void Line(string kind, ItemDrop item)
        {
            string name = item.m_itemData.m_shared.m_name;
            // Counts around the player's position, not the smelter's.
            int count = Chests.Count(name, Player.m_localPlayer.transform.position, Plugin.SmelterRange.Value);
            GUILayout.Label(kind + " " + Localization.instance.Localize(name) + ": " + count + " in chests");
        }
    }
}
