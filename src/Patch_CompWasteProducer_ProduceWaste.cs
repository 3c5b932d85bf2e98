/*
 * Replaces the standard waste producer's output on flesh rechargers with twisted meat, scaled by
 * the flesh waste multiplier. Returning false from the prefix stops the original method, so these
 * chargers never make their normal waste. Every other producer runs as usual.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace TaldeRia
{
    [HarmonyPatch(typeof(CompWasteProducer), "ProduceWaste")]
    public static class Patch_CompWasteProducer_ProduceWaste
    {
        public static bool Prefix(CompWasteProducer __instance, int amountToMake)
        {
            if (__instance == null || __instance.parent == null)
            {
                return true;
            }

            Thing thing = __instance.parent;

            if (!FleshRechargerUtility.IsFleshRecharger(thing.def))
            {
                return true;
            }

            int producedAmount = FleshRechargerUtility.ApplyWasteMultiplier(amountToMake);

            // When the multiplier rounds the amount to zero, the original still stays skipped, so
            // nothing at all is produced.
            if (producedAmount > 0)
            {
                FleshRechargerUtility.ProduceTwistedMeat(thing, producedAmount);
            }

            return false;
        }
    }
}
