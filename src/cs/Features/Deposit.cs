/*
 * Moves stacks from the player's pack into chests within deposit range that already hold an item
 * of the same name. Locked items and the stack being dragged are never candidates. Depending on
 * config, equipped items and the top row are skipped too. Each candidate goes to the first chest,
 * nearest first, that takes it. Afterwards the pack is flagged as changed and the chest count
 * cache is reset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ChestLink
{
    internal static class Deposit
    {
        internal static void Run(Player player)
        {
            Inventory playerInv = player.GetInventory();
            var chests = Chests.InRange(player.transform.position, Plugin.DepositRange.Value);
            // With no usable chest in range, nothing is touched and nothing is logged.
            if (chests.Count == 0) return;

            ItemDrop.ItemData dragItem = InventoryGui.instance != null ? InventoryGui.instance.m_dragItem : null;

            // Snapshot: moving items reorders the list while we iterate.
            var candidates = new List<ItemDrop.ItemData>();
            foreach (ItemDrop.ItemData it in playerInv.GetAllItems())
            {
                if (ItemLock.IsLocked(it) || it == dragItem) continue;
                if (Plugin.SkipEquipped.Value && it.m_equipped) continue;
                // Row 0 of the grid is the top row.
                if (Plugin.SkipHotbar.Value && it.m_gridPos.y == 0) continue;
                candidates.Add(it);
            }

            int fullyMoved = 0;
            foreach (ItemDrop.ItemData item in candidates)
            {
                foreach (Container c in chests)
                {
                    // Chests come nearest first, and the break stops after the first one that
                    // accepts the stack.
                    if (!TryMove(playerInv, c, item)) continue;
                    fullyMoved++;
                    break; // item gone
                }
            }
            playerInv.Changed();
            Chests.Invalidate();
            Plugin.Log.LogInfo($"Deposit: {chests.Count} chests in range, {candidates.Count} candidate stacks, {fullyMoved} fully deposited");
        }

        private static bool TryMove(Inventory from, Container chest, ItemDrop.ItemData item)
        {
            Inventory to = chest.GetInventory();
            // Only into chests that already hold this item (auto sort semantics)
            if (!to.ContainsItemByName(item.m_shared.m_name)) return false;
            // Skip chests with neither a free slot nor stack space for the item.
            if (!to.HaveEmptySlot() && to.FindFreeStackSpace(item.m_shared.m_name, item.m_worldLevel) <= 0) return false;
            // Ownership is claimed before AddItem changes the chest.
            chest.m_nview.ClaimOwnership();

            // The stack leaves the pack only when AddItem reports success. On failure the pack is
            // unchanged and the next chest is tried.
            if (to.AddItem(item)) { from.RemoveItem(item); return true; }
            return false;
        }
    }
}
