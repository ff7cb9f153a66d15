/*
 * Harmony prefix on both smelter inputs. When the feature is on and the local player holds
 * SmelterModifier, it fills the smelter from chests near the player instead of taking one item
 * from the pack, and reports success so that the game's method is skipped.
 */
using HarmonyLib;
using System.Reflection;

namespace ChestLink
{
    /// <summary>SmelterModifier held while using a smelter's input fills it from chests.</summary>
    [HarmonyPatch]
    internal static class Smelting
    {
        private static MethodBase[] TargetMethods() =>
            new[] { AccessTools.Method(typeof(Smelter), "OnAddOre"), AccessTools.Method(typeof(Smelter), "OnAddFuel") };

        private static bool Prefix(Smelter __instance, Humanoid user, ref bool __result)
        {
            if (!Plugin.ModEnabled.Value || !Plugin.SmelterFromChests.Value || !ZInput.GetKey(Plugin.SmelterModifier.Value)) return true;
            if (!(user is Player player) || player != Player.m_localPlayer) return true;
            Fill(__instance, player);
            __result = true;
            return false;
        }

        /// <summary>Ore, each kind in turn, then fuel, up to the free capacity.</summary>
        private static void Fill(Smelter smelter, Player player)
        {
            var pos = player.transform.position;
            foreach (Smelter.ItemConversion c in smelter.m_conversion)
            {
                string ore = c.m_from.m_itemData.m_shared.m_name;
                // Free room is recomputed for each ore kind: with a maximum of 10 and 5 queued,
                // copper takes up to 5, and tin gets only what copper left.
                int got = Chests.Remove(ore, smelter.m_maxOre - smelter.GetQueueSize(), pos, Plugin.SmelterRange.Value);
                for (int i = 0; i < got; i++) smelter.QueueOre(ore);
            }
            string fuel = smelter.m_fuelItem.m_itemData.m_shared.m_name;
            // The free fuel room is cut to whole items: 20 − 10.5 gives 9.
            smelter.SetFuel(smelter.GetFuel() + Chests.Remove(fuel, (int)(smelter.m_maxFuel - smelter.GetFuel()), pos, Plugin.SmelterRange.Value));
        }
    }
}
