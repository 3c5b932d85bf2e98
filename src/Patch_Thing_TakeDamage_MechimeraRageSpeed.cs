/*
 * Gives a living mechimera a rage speed hediff whenever it takes positive damage, checked before
 * the damage is applied. If it already has that hediff of the custom class, its duration is reset
 * instead of a second one being added. This prefix is separate from the horrorclaw one on the same
 * method, and it reads the damage info by value.
 */
using HarmonyLib;
using Verse;

namespace TaldeRia
{
    [HarmonyPatch(typeof(Thing), "TakeDamage")]
    public static class Patch_Thing_TakeDamage_MechimeraRageSpeed
    {
        public static void Prefix(Thing __instance, DamageInfo dinfo)
        {
            Pawn pawn = __instance as Pawn;
            if (pawn == null)
            {
                return;
            }

            if (pawn.def == null || pawn.def.defName != "LANDALIO_Mechimera")
            {
                return;
            }

            // Checked before any lookup, so hits on a dead or destroyed mechimera give no buff.
            if (pawn.Destroyed || pawn.Dead)
            {
                return;
            }

            // A hit with zero or negative damage does not trigger or refresh the buff.
            if (dinfo.Amount <= 0f)
            {
                return;
            }

            ApplyOrRefreshRageSpeed(pawn);
        }

        private static void ApplyOrRefreshRageSpeed(Pawn pawn)
        {
            // If the hediff def cannot be found, the hit is ignored with no error logged.
            HediffDef hediffDef = DefDatabase<HediffDef>.GetNamedSilentFail("LANDALIO_MechimeraRageSpeed");
            if (hediffDef == null)
            {
                return;
            }

            Hediff existing = pawn.health?.hediffSet?.GetFirstHediffOfDef(hediffDef);
            // Only an existing hediff of the custom class is refreshed; when the cast gives null,
            // a new hediff of the def is added.
            Hediff_MechimeraRageSpeed activeHediff = existing as Hediff_MechimeraRageSpeed;

            if (activeHediff != null)
            {
                activeHediff.ResetDuration();
                return;
            }

            pawn.health?.AddHediff(hediffDef);
        }
    }
}
