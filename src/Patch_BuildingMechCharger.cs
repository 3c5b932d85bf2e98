/*
 * Changes the two flesh recharger defs that use the standard mech charger class. One patch renames
 * the waste line in the inspect text to a twisted meat label. The other adds extra energy each
 * tick on top of the standard charge while a mech is charging and the building is powered.
 * Chargers of every other def are left unchanged.
 */
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace TaldeRia
{
    [HarmonyPatch(typeof(Building_MechCharger), "GetInspectString")]
    public static class Patch_Building_MechCharger_GetInspectString
    {
        public static void Postfix(Building_MechCharger __instance, ref string __result)
        {
            if (__instance == null || __instance.def == null || __result.NullOrEmpty())
            {
                return;
            }

            if (!FleshRechargerUtility.IsFleshRecharger(__instance.def))
            {
                return;
            }

            string wasteLabel = "WasteLevel".Translate().ToString();
            string twistedMeatLabel = "LANDALIO_TwistedMeatLevel".Translate().ToString();

            string wasteLabelWithColon = wasteLabel + ":";
            string twistedMeatLabelWithColon = twistedMeatLabel + ":";

            // Matching the label with its colon first limits the rename to the label itself; the
            // bare label is replaced only when no colon form appears.
            if (__result.Contains(wasteLabelWithColon))
            {
                __result = __result.Replace(wasteLabelWithColon, twistedMeatLabelWithColon);
            }
            else if (__result.Contains(wasteLabel))
            {
                __result = __result.Replace(wasteLabel, twistedMeatLabel);
            }
        }
    }

    [HarmonyPatch(typeof(Building_MechCharger), "Tick")]
    public static class Patch_Building_MechCharger_Tick
    {
        /// <summary>
        /// This constant is the base per-tick amount that the multiplier scales.
        /// </summary>
        private const float VanillaChargePerTick = 4f / 4800f;

        public static void Postfix(Building_MechCharger __instance)
        {
            if (__instance == null || __instance.def == null)
            {
                return;
            }

            if (!FleshRechargerUtility.IsFleshRecharger(__instance.def))
            {
                return;
            }

            Pawn pawn = __instance.CurrentlyChargingMech;
            if (pawn == null || pawn.needs?.energy == null)
            {
                return;
            }

            CompPowerTrader power = __instance.TryGetComp<CompPowerTrader>();
            if (power == null || !power.PowerOn)
            {
                return;
            }

            // Only the amount above 1× is added here, because the original method has already
            // charged. Example: multiplier 2 adds exactly VanillaChargePerTick, multiplier 1 adds
            // nothing, and 0.5 subtracts half of it.
            float multiplier = LANDALIOMod.Settings.fleshChargerChargeMultiplier;
            float extraChargePerTick = VanillaChargePerTick * (multiplier - 1f);

            if (Mathf.Approximately(extraChargePerTick, 0f))
            {
                return;
            }

            // With a multiplier below 1 the result is negative, and the level is kept at 0 or
            // above.
            pawn.needs.energy.CurLevel = Mathf.Max(0f, pawn.needs.energy.CurLevel + extraChargePerTick);
        }
    }
}
