/*
 * Marks single items as locked by adding a key to their m_customData; Deposit checks this to leave
 * them in the pack. ToggleSelected adds or removes the key on the pack item being held or hovered,
 * then shows a centre message. A postfix on the inventory grid's UpdateGui shows or hides an "L"
 * text child on each slot of the player's own grid.
 */
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

namespace ChestLink
{
    /// <summary>
    /// Per-item lock stored in ItemData.m_customData (serialised with the save).
    /// </summary>
    internal static class ItemLock
    {
        private const string Key = "ChestLink.Locked";

        /// <summary>
        /// Only the key's presence matters. A null item or a null m_customData reads as unlocked.
        /// </summary>
        internal static bool IsLocked(ItemDrop.ItemData item) =>
            item != null && item.m_customData != null && item.m_customData.ContainsKey(Key);

        internal static void ToggleSelected(Player player)
        {
            ItemDrop.ItemData item = GetSelectedItem(player);
            if (item == null) return;
            if (IsLocked(item))
            {
                item.m_customData.Remove(Key);
                player.Message(MessageHud.MessageType.Center, Localization.instance.Localize(item.m_shared.m_name) + " unlocked");
            }
            else
            {
                // The stored value is never read; its presence is the lock.
                item.m_customData[Key] = "1";
                player.Message(MessageHud.MessageType.Center, Localization.instance.Localize(item.m_shared.m_name) + " locked");
            }
        }

        /// <summary>Hovered slot or held item while the pack is open.</summary>
        private static ItemDrop.ItemData GetSelectedItem(Player player)
        {
            InventoryGui gui = InventoryGui.instance;
            if (gui == null) return null;
            // A held item counts only if it was picked up from the player's own inventory, not
            // from a chest.
            if (gui.m_dragItem != null && gui.m_dragInventory == player.GetInventory()) return gui.m_dragItem;
            InventoryGrid grid = gui.m_playerGrid;
            InventoryElement hovered = grid != null ? grid.GetHoveredElement() : null;
            // Maps the hovered element's grid position to a cell. An empty cell yields null, and
            // ToggleSelected then does nothing.
            return hovered == null ? null : grid.GetInventory()?.GetItemAt(hovered.Position.x, hovered.Position.y);
        }

        // ------------------------------------------------------------------
        // Lock markers on the pack's slots
        // ------------------------------------------------------------------

        private const string MarkerName = "ChestLink.LockMarker";

        [HarmonyPatch(typeof(InventoryGrid), "UpdateGui")]
        private static class UpdateGuiPatch
        {
            private static void Postfix(InventoryGrid __instance)
            {
                // Chest and other grids share this method, so only the player's grid gets markers.
                if (__instance != InventoryGui.instance.m_playerGrid) return;
                Inventory inv = __instance.GetInventory();
                foreach (InventoryElement element in __instance.m_elements)
                {
                    bool show = Plugin.ShowLockMarkers.Value && IsLocked(inv.GetItemAt(element.Position.x, element.Position.y));
                    // Looked up by name, so each slot creates its marker at most once and then
                    // reuses it.
                    Transform marker = element.m_go.transform.Find(MarkerName);
                    if (marker == null && show)
                    {
                        marker = new GameObject(MarkerName).transform;
                        marker.SetParent(element.m_go.transform);
                        marker.gameObject.AddComponent<TMPro.TextMeshProUGUI>().text = "L";
                    }
                    // Existing markers are hidden when the item is unlocked or markers are
                    // switched off.
                    if (marker != null) marker.gameObject.SetActive(show);
                }
            }
        }
    }
}
