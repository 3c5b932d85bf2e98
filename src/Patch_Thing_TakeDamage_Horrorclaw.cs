/*
 * Scales all incoming damage on pawns of the horrorclaw def before it is applied. The factor comes
 * from settings, or is 0.5 before they load. Values of 0.9999 and above leave damage untouched,
 * and negative values are raised to 0.
 */
using HarmonyLib;
using Verse;

namespace TaldeRia
{
    [HarmonyPatch(typeof(Thing), "TakeDamage")]
    public static class Patch_Thing_TakeDamage_Horrorclaw
    {
        /// <summary>
        /// The damage info is taken by reference, so the changed amount is what the original
        /// TakeDamage uses.
        /// </summary>
        public static void Prefix(Thing __instance, ref DamageInfo dinfo)
        {
            if (__instance == null)
            {
                return;
            }

            Pawn pawn = __instance as Pawn;
            if (pawn == null)
            {
                return;
            }

            if (pawn.def == null || pawn.def.defName != "LANDALIO_Horrorclaw")
            {
                return;
            }

            float factor = GetDamageFactor();
            // Treating values near 1 as 1 skips rewriting the damage when no reduction is set.
            if (factor >= 0.9999f)
            {
                return;
            }

            if (factor < 0f)
            {
                factor = 0f;
            }

            // Example: 20 damage with factor 0.5 becomes 10; with factor 0 the hit deals none.
            dinfo.SetAmount(dinfo.Amount * factor);
        }

        private static float GetDamageFactor()
        {
            if (LANDALIOMod.Settings == null)
            {
                return 0.5f;
            }

            return LANDALIOMod.Settings.horrorclawDamageFactor;
        }
    }
}
