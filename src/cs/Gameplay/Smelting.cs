using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;

namespace ChestLink
{
    /// <summary>
    /// Smelter fill: SmelterModifier held while using a smelter's ore or fuel
    /// input fills it from nearby chests.
    /// </summary>
    [HarmonyPatch]
    internal static class Smelting
    {
        private static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(Smelter), "OnAddOre");
            yield return AccessTools.Method(typeof(Smelter), "OnAddFuel");
        }

        /// <summary>Before the game's input handler: fills the smelter instead
        /// while the modifier is held.</summary>
        private static bool Prefix(Smelter __instance, Humanoid user, ref bool __result)
        {
            if (!Plugin.ModEnabled.Value || !Plugin.SmelterFromChests.Value || !ZInput.GetKey(Plugin.SmelterModifier.Value)) return true;
            if (!(user is Player player) || player != Player.m_localPlayer) return true;
            Fill(__instance, player);
            __result = true;
            return false;
        }

        /// <summary>Ore up to the free ore capacity, each ore kind in turn, then
        /// fuel up to the free fuel capacity.</summary>
        internal static void Fill(Smelter smelter, Player player)
        {
            var pos = player.transform.position;
            float range = Plugin.SmelterRange.Value;
            foreach (Smelter.ItemConversion c in smelter.m_conversion)
            {
                string ore = c.m_from.m_itemData.m_shared.m_name;
                int got = Chests.Remove(ore, smelter.m_maxOre - smelter.GetQueueSize(), pos, range);
                for (int i = 0; i < got; i++) smelter.QueueOre(ore);
            }
            string fuel = smelter.m_fuelItem.m_itemData.m_shared.m_name;
            smelter.SetFuel(smelter.GetFuel() + Chests.Remove(fuel, (int)(smelter.m_maxFuel - smelter.GetFuel()), pos, range));
            Plugin.Log.LogInfo($"Smelter fill: {smelter.GetQueueSize()} ore queued, fuel {smelter.GetFuel()}");
        }
    }
}
