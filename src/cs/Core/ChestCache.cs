/*
 * Keeps an index of every chest component, filled and emptied by Harmony postfixes on Container
 * Awake and OnDestroyed, and answers range queries over it for the deposit, cooking and crafting
 * code. InRange filters the index down to chests the local player may use right now and sorts them
 * nearest first. Count, FindItem and Remove all walk that ordered list. Count builds totals per
 * item name and per name plus quality, then reuses them for half a second while the range and
 * centre stay put. Remove and Invalidate reset that reuse. Every amount offered or taken leaves
 * one copy of each item name in each chest.
 */
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

namespace ChestLink
{
    /// <summary>
    /// Central index of placed chests. Query results are memoised briefly.
    /// </summary>
    internal static class Chests
    {
        /// <summary>
        /// Changed only by the two patches at the end of the class. It can still hold destroyed
        /// objects, which InRange prunes before each query.
        /// </summary>
        private static readonly HashSet<Container> All = new HashSet<Container>();

        // Short-lived count cache, keyed by item name and item name plus quality.
        private const float CacheSeconds = 0.5f;
        /// <summary>
        /// A key is either a bare item name (any quality) or the string built by QualityKey. Its
        /// value is the sum of Spendable over all usable chests in range.
        /// </summary>
        private static readonly Dictionary<string, int> CountCache = new Dictionary<string, int>();
        /// <summary>
        /// -1 makes the age test in Count true on the first call, because Time.time plus one always
        /// exceeds CacheSeconds.
        /// </summary>
        private static float _cacheTime = -1f;
        private static float _cacheRange = -1f;
        private static Vector3 _cachePos;

        internal static void Invalidate()
        {
            // Only the timestamp is reset. The age test alone then forces the next Count to
            // rebuild, so the range and position fields can stay stale.
            _cacheTime = -1f;
        }

        // ------------------------------------------------------------------
        // Queries
        // ------------------------------------------------------------------

        internal static List<Container> InRange(Vector3 center, float range)
        {
            // Unity objects compare equal to null once destroyed, so this also drops chests whose
            // destruction never reached the patch.
            All.RemoveWhere(c => c == null); // destroyed without the OnDestroyed patch firing

            var result = new List<Container>();
            float r2 = range * range;
            // With no game instance, 0 is passed as the player id to the access check.
            long playerId = Game.instance != null ? Game.instance.GetPlayerProfile().GetPlayerID() : 0;

            foreach (Container c in All)
            {
                if ((c.transform.position - center).sqrMagnitude > r2) continue;
                if (!IsUsable(c, playerId)) continue;
                result.Add(c);
            }

            // Sorts nearest first, so Remove and FindItem drain close chests before far ones.
            // Distances are recomputed on every comparison.
            result.Sort((a, b) => (a.transform.position - center).sqrMagnitude
                .CompareTo((b.transform.position - center).sqrMagnitude));
            return result;
        }

        private static bool IsUsable(Container c, long playerId)
        {
            // A chest without a valid network view or inventory can be neither read nor claimed,
            // so it is skipped.
            if (c.m_nview == null || !c.m_nview.IsValid() || c.GetInventory() == null) return false;

            if (c.GetComponent<TombStone>() != null) return false;             // game owns this inventory
            // Carts (m_wagon) and anything parented under a Ship count only when the config option
            // allows them.
            if ((c.m_wagon != null || c.GetComponentInParent<Ship>() != null) && !Plugin.IncludeCartsAndShips.Value)
                return false;

            bool openLocally = InventoryGui.instance != null && InventoryGui.instance.m_currentContainer == c;
            // A chest counts as busy if it is in use locally, or if another peer owns it and its
            // synced in-use flag is 1.
            bool busy = c.IsInUse() || (!c.m_nview.IsOwner() && c.m_nview.GetZDO().GetInt(ZDOVars.s_inUse, 0) == 1);
            // A chest the local player has open stays usable even though it reports in use.
            if (!openLocally && (busy || (c.m_wagon != null && c.m_wagon.InUse())))
                return false;                                                  // opened by someone else

            if (!c.CheckAccess(playerId)) return false;                        // locked/reinforced foreign chest
            if (c.m_checkGuardStone && !PrivateArea.CheckAccess(c.transform.position)) return false; // foreign claim
            return true;
        }

        /// <summary>Amount that can be taken while leaving one copy of the
        /// item in the chest. quality -1 = any quality.</summary>
        private static int Spendable(Inventory inv, string itemName, int quality = -1)
        {
            int all = inv.CountItems(itemName, -1, true);
            int exact = quality < 0 ? all : inv.CountItems(itemName, quality, true);
            // Example: a chest with 5 of an item, 2 of them at quality 3, gives min(2, 4) = 2 at
            // quality 3. A chest with a single copy gives max(0, min(1, 0)) = 0.
            return Mathf.Max(0, Mathf.Min(exact, all - 1));
        }

        /// <summary>Total available. quality -1 = any quality.</summary>
        internal static int Count(string itemName, Vector3 center, float range, int quality = -1)
        {
            // Rebuilds when the totals are older than 0.5 s, the range differs, or the centre has
            // moved more than 1 m (squared distance above 1).
            if (Time.time - _cacheTime > CacheSeconds || !Mathf.Approximately(range, _cacheRange) ||
                (center - _cachePos).sqrMagnitude > 1f)
            {
                CountCache.Clear();
                var names = new HashSet<string>();
                foreach (Container c in InRange(center, range))
                {
                    Inventory inv = c.GetInventory();
                    // Cleared per chest so each key gets one Spendable call per chest. Spendable
                    // already sums every stack of that name, so adding once per stack would count
                    // stacks twice.
                    names.Clear();
                    foreach (ItemDrop.ItemData it in inv.GetAllItems())
                    {
                        // Items below the current world level are left out of the totals, matching
                        // the world-level check in FindItem.
                        if (it.m_worldLevel < Game.m_worldLevel) continue;
                        string n = it.m_shared.m_name;
                        if (names.Add(n))
                            Add(n, Spendable(inv, n));
                        string qn = QualityKey(n, it.m_quality);
                        if (names.Add(qn))
                            Add(qn, Spendable(inv, n, it.m_quality));
                    }
                }
                _cacheTime = Time.time;
                _cacheRange = range;
                _cachePos = center;
            }
            string key = quality < 0 ? itemName : QualityKey(itemName, quality);
            // An item absent from every chest in range yields 0.
            return CountCache.TryGetValue(key, out int value) ? value : 0;
        }

        /// <summary>
        /// For example, quality 2 gives the name followed by "#2".
        /// </summary>
        private static string QualityKey(string name, int quality) => name + "#" + quality;

        private static void Add(string key, int amount)
        {
            // When the key is missing, current stays 0, so the first chest's amount becomes the
            // starting total.
            CountCache.TryGetValue(key, out int current);
            CountCache[key] = current + amount;
        }

        internal static ItemDrop.ItemData FindItem(string itemName, int quality, Vector3 center, float range)
        {
            foreach (Container c in InRange(center, range))
            {
                Inventory inv = c.GetInventory();
                // Chests that hold only their reserved last copy are passed over.
                if (Spendable(inv, itemName, quality) <= 0) continue;
                ItemDrop.ItemData item = inv.GetItem(itemName, quality);
                // Returns the item object while it still sits in the chest. Callers get the
                // nearest match at or above the current world level, or null.
                if (item != null && item.m_worldLevel >= Game.m_worldLevel) return item;
            }
            return null;
        }

        /// <summary>
        /// Removes until amount gone. Leaves the last copy of the item in each
        /// chest. quality -1 = any quality. Takes ownership of a chest before
        /// removing from it.
        /// </summary>
        internal static int Remove(string itemName, int amount, Vector3 center, float range, int quality = -1)
        {
            int removed = 0;
            foreach (Container c in InRange(center, range))
            {
                // The loop can end short of amount, so removed is the true total taken and may be
                // less than asked.
                if (removed >= amount) break;
                Inventory inv = c.GetInventory();
                int available = Spendable(inv, itemName, quality);
                if (available <= 0) continue;
                int take = Mathf.Min(available, amount - removed);
                // Network ownership is claimed before the inventory is changed.
                c.m_nview.ClaimOwnership();
                inv.RemoveItem(itemName, take, quality);
                removed += take;
            }
            // The stock has changed, so the next Count must rebuild.
            Invalidate();
            return removed;
        }

        // ------------------------------------------------------------------
        // Index maintenance
        // ------------------------------------------------------------------

        [HarmonyPatch(typeof(Container), "Awake")]
        private static class ContainerAwakePatch
        {
            /// <summary>
            /// Every container registers itself as it wakes, including wagon and ship storage.
            /// </summary>
            private static void Postfix(Container __instance) => All.Add(__instance);
        }

        [HarmonyPatch(typeof(Container), "OnDestroyed")]
        private static class ContainerDestroyedPatch
        {
            /// <summary>
            /// Removes the container when the game reports it destroyed; InRange covers any that
            /// skip this.
            /// </summary>
            private static void Postfix(Container __instance) => All.Remove(__instance);
        }
    }
}
