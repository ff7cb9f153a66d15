using HarmonyLib;
using UnityEngine;

namespace ChestLink
{
    [HarmonyPatch(typeof(CookingStation), "OnInteract")]
    internal static class Cooking
    {
        /// <summary>Before OnInteract: when the pack holds nothing cookable,
        /// one raw item is moved from nearby chests into the pack.</summary>
        private static void Prefix(CookingStation __instance, Humanoid user)
        {
            if (!Plugin.ModEnabled.Value || !Plugin.CookFromChests.Value) return;
            if (!(user is Player player) || player != Player.m_localPlayer) return;
            if (__instance.HaveDoneItem()) return;                      // a cooked portion is waiting to be taken
            if (__instance.FindCookableItem(player.GetInventory()) != null) return; // already in the pack
            if (__instance.GetFreeSlot() == -1) return;                 // no free slot on the station
            if (__instance.m_requireFire && !__instance.IsFireLit()) return;

            Inventory playerInv = player.GetInventory();
            foreach (CookingStation.ItemConversion it in __instance.m_conversion)
            {
                // Conversions whose raw item would not fit in the pack are skipped.
                if (it.m_from == null || !playerInv.CanAddItem(it.m_from.gameObject, 1)) continue;
                // Remove leaves the last copy in each chest and takes only one item in total.
                if (Chests.Remove(it.m_from.m_itemData.m_shared.m_name, 1, player.transform.position, Plugin.CraftingRange.Value) > 0)
                {
                    playerInv.AddItem(it.m_from.gameObject, 1);
                    // One item per interaction. The original OnInteract then finds it in the pack.
                    return;
                }
            }
        }
    }
}
