/*
 * Lets the local player craft with materials held in nearby chests by patching the game's
 * requirement checks and consumption. Active gates every patch: mod and feature on, local player,
 * and a current crafting station if that is required. HaveRequirementItems and SetupRequirement
 * count pack plus chest stock. ConsumeResources, and RemoveItem by name while DoCrafting runs,
 * take from the pack first and from chests for the rest. GetFirstRequiredItem may return an item
 * still in a chest. A postfix copies the shown requirement list, quality and multiplier into
 * static fields.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ChestLink
{
    internal static class Crafting
    {
        /// <summary>Preview quality, set by the requirement-panel patch.</summary>
        internal static int ShownQuality;
        /// <summary>
        /// Set only between the DoCrafting prefix and finalizer; RemoveItemByNamePatch reads it.
        /// </summary>
        private static bool _inDoCrafting;

        internal static bool Active(Player player) =>
            Plugin.ModEnabled.Value && Plugin.CraftFromChests.Value &&
            player != null && player == Player.m_localPlayer &&
            (!Plugin.RequireStation.Value || player.GetCurrentCraftingStation() != null);

        /// <summary>
        /// Uses the cached chest totals at any quality.
        /// </summary>
        internal static int ChestCount(Player player, string itemName) =>
            Chests.Count(itemName, player.transform.position, Plugin.CraftingRange.Value);

        /// <summary>
        /// Example: 3 in the pack and 7 spendable in chests gives 10.
        /// </summary>
        internal static int TotalCount(Player player, string itemName) =>
            player.GetInventory().CountItems(itemName) + ChestCount(player, itemName);

        /// <summary>A requirement applies when it names an item and its
        /// upgrader flag matches the current station.</summary>
        internal static bool Applies(Piece.Requirement req, CraftingStation station)
        {
            // Unity's implicit bool treats a missing or destroyed item as false.
            if (!req.m_resItem) return false;
            // With a station, the requirement's upgrader flag must equal the station's. Without
            // one, upgrader-only requirements never apply.
            if (station != null && station.m_upgrader != req.m_upgraderResource) return false;
            if (station == null && req.m_upgraderResource) return false;
            return true;
        }

        /// <summary>Requirement-panel preview state, refreshed every UI update.</summary>
        internal static readonly List<Piece.Requirement> ShownRequirements = new List<Piece.Requirement>();
        internal static int ShownMultiplier = 1;
        /// <summary>
        /// Starts at -10 and is set to Time.time whenever the requirement list is rebuilt.
        /// </summary>
        internal static float ShownTime = -10f;

        // ------------------------------------------------------------------
        // Harmony patches
        // ------------------------------------------------------------------

        [HarmonyPatch(typeof(Player), "HaveRequirementItems")]
        private static class HaveRequirementItemsPatch
        {
            private static bool Prefix(Player __instance, Recipe piece, bool discover, int qualityLevel, int amount, ref bool __result)
            {
                // Discovery checks and inactive cases run the game's own method unchanged.
                if (discover || !Active(__instance)) return true;
                CraftingStation station = __instance.GetCurrentCraftingStation();
                foreach (Piece.Requirement req in piece.m_resources)
                {
                    if (!Applies(req, station)) continue;
                    int need = req.GetAmount(qualityLevel) * amount;
                    int have = TotalCount(__instance, req.m_resItem.m_itemData.m_shared.m_name);
                    // With only-one-ingredient recipes, the first covered requirement succeeds.
                    // Otherwise, any shortfall fails at once.
                    if (piece.m_requireOnlyOneIngredient)
                    {
                        if (have >= need) { __result = true; return false; }
                    }
                    else if (have < need) { __result = false; return false; }
                }
                // Reaching here means every requirement was covered (true for normal recipes) or
                // none was (false for only-one recipes).
                __result = !piece.m_requireOnlyOneIngredient;
                return false;
            }
        }

        [HarmonyPatch(typeof(Player), "ConsumeResources")]
        private static class ConsumeResourcesPatch
        {
            private static bool Prefix(Player __instance, Piece.Requirement[] requirements, int qualityLevel, int itemQuality, int multiplier)
            {
                // Runs only while the inventory screen is visible; otherwise the game consumes
                // from the pack alone.
                if (!Active(__instance) || !InventoryGui.IsVisible()) return true;
                Inventory inv = __instance.GetInventory();
                CraftingStation station = __instance.GetCurrentCraftingStation();
                foreach (Piece.Requirement req in requirements)
                {
                    if (!Applies(req, station)) continue;
                    int need = req.GetAmount(qualityLevel) * multiplier;
                    if (need <= 0) continue;
                    string itemName = req.m_resItem.m_itemData.m_shared.m_name;
                    // Example: need 10 with 4 in the pack at that quality takes 4 from the pack
                    // and asks chests for 6.
                    int fromPack = Mathf.Min(need, inv.CountItems(itemName, itemQuality));
                    if (fromPack > 0) inv.RemoveItem(itemName, fromPack, itemQuality);
                    int left = need - fromPack;
                    if (left > 0) Chests.Remove(itemName, left, __instance.transform.position, Plugin.CraftingRange.Value, itemQuality);
                }
                // False skips the original method, so nothing is consumed twice.
                return false;
            }
        }

        [HarmonyPatch(typeof(Player), "GetFirstRequiredItem")]
        private static class GetFirstRequiredItemPatch
        {
            private static void Postfix(Player __instance, Inventory inventory, Recipe recipe, int qualityLevel, ref int amount,
                ref int extraAmount, int craftMultiplier, ref ItemDrop.ItemData __result)
            {
                // Only fills in when the game found nothing in the pack.
                if (__result != null || !Active(__instance)) return;
                CraftingStation station = __instance.GetCurrentCraftingStation();
                Vector3 pos = __instance.transform.position;
                float range = Plugin.CraftingRange.Value;
                foreach (Piece.Requirement req in recipe.m_resources)
                {
                    if (!Applies(req, station)) continue;
                    int need = req.GetAmount(qualityLevel) * craftMultiplier;
                    string name = req.m_resItem.m_itemData.m_shared.m_name;
                    // Tries qualities 1 to the item's maximum. The first one whose pack plus chest
                    // count covers need is chosen.
                    for (int q = 1; q <= req.m_resItem.m_itemData.m_shared.m_maxQuality; q++)
                    {
                        if (inventory.CountItems(name, q) + Chests.Count(name, pos, range, q) < need) continue;
                        // A pack item is preferred; otherwise the nearest chest item of that
                        // quality is returned.
                        ItemDrop.ItemData item = inventory.GetItem(name, q) ?? Chests.FindItem(name, q, pos, range);
                        if (item != null)
                        {
                            amount = need;
                            extraAmount = req.m_extraAmountOnlyOneIngredient;
                            __result = item;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>While a craft is carried out, removals by name from the
        /// pack take whatever the pack lacks from nearby chests.</summary>
        [HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
        private static class DoCraftingPatch
        {
            private static void Prefix() => _inDoCrafting = true;
            /// <summary>
            /// A finalizer runs even if DoCrafting throws, so the flag cannot stay set.
            /// </summary>
            private static void Finalizer() => _inDoCrafting = false;
        }

        /// <summary>
        /// Targets the overload taking name, amount, quality and the world-level flag.
        /// </summary>
        [HarmonyPatch(typeof(Inventory), "RemoveItem", new System.Type[] { typeof(string), typeof(int), typeof(int), typeof(bool) })]
        private static class RemoveItemByNamePatch
        {
            private static void Prefix(Inventory __instance, string name, ref int amount, int itemQuality, bool worldLevelBased)
            {
                Player player = Player.m_localPlayer;
                if (!_inDoCrafting || player == null || __instance != player.GetInventory() || !Active(player)) return;
                int fromPack = __instance.CountItems(name, itemQuality, worldLevelBased);
                // Only a shortfall in the pack involves chests.
                if (fromPack >= amount) return;
                Chests.Remove(name, amount - fromPack, player.transform.position, Plugin.CraftingRange.Value, itemQuality);
                // Example: amount 5 with 2 in the pack takes 3 from chests and lowers amount to 2,
                // so the original removes only the pack's copies.
                amount = fromPack;
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "SetupRequirement")]
        private static class SetupRequirementPatch
        {
            private static void Postfix(Transform elementRoot, Piece.Requirement req, Player player, bool craft, int quality,
                int craftMultiplier, bool __result)
            {
                // Only successfully set-up crafting rows are touched, and only when chest crafting
                // is active.
                if (!__result || !craft || req.m_resItem == null || !Active(player)) return;
                int need = req.GetAmount(quality) * craftMultiplier;
                if (TotalCount(player, req.m_resItem.m_itemData.m_shared.m_name) < need) return;
                // pack and chest stock together cover the amount; show it as available.
                var amountText = elementRoot.Find("res_amount")?.GetComponent<TMPro.TMP_Text>();
                // The colour is all that changes; the amount text keeps what the game wrote.
                if (amountText != null) amountText.color = Color.white;
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "SetupRequirementList")]
        private static class SetupRequirementListPatch
        {
            private static void Postfix(InventoryGui __instance, int quality, int amount)
            {
                ShownRequirements.Clear();
                // Copied, not referenced, so later edits of m_reqList do not change this snapshot.
                ShownRequirements.AddRange(__instance.m_reqList);
                ShownQuality = quality;
                // Kept at least 1 so it is always usable as a multiplier.
                ShownMultiplier = Mathf.Max(1, amount);
                ShownTime = Time.time;
            }
        }
    }
}
