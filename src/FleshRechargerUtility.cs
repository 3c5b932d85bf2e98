/*
 * Shared helpers for flesh rechargers, used by the charger and waste-producer patches. It
 * recognises the two recharger defs by name and scales waste amounts by a setting. It also turns
 * the resulting amount into twisted meat stacks placed at the charger.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace TaldeRia
{
    public static class FleshRechargerUtility
    {
        private const string TwistedMeatDefName = "Meat_Twisted";

        public static bool IsFleshRecharger(ThingDef def)
        {
            if (def == null)
            {
                return false;
            }

            return def.defName == "LANDALIO_FleshRecharger" || def.defName == "LANDALIO_LargeFleshRecharger";
        }

        public static int ApplyWasteMultiplier(int amount)
        {
            if (amount <= 0)
            {
                return 0;
            }

            // A multiplier of zero or less disables output completely.
            float multiplier = LANDALIOMod.Settings.fleshChargerWasteMultiplier;
            if (multiplier <= 0f)
            {
                return 0;
            }

            // The scaled amount is rounded to the nearest whole item. Example: 3 × 1.3 = 3.9
            // becomes 4.
            return Mathf.Max(0, Mathf.RoundToInt(amount * multiplier));
        }

        public static void ProduceTwistedMeat(Thing charger, int amount)
        {
            if (charger == null || amount <= 0 || !charger.Spawned || charger.Map == null)
            {
                return;
            }

            ThingDef meatDef = DefDatabase<ThingDef>.GetNamedSilentFail(TwistedMeatDefName);
            if (meatDef == null)
            {
                Log.WarningOnce("[LANDALIO] Could not find ThingDef " + TwistedMeatDefName + ". Flesh recharger waste output was skipped.", 91324011);
                return;
            }

            // Unlike the atomizer, this does not check whether the interaction cell can be stood
            // on; it falls back to the building's position only when the cell is invalid.
            IntVec3 dropCell = charger.InteractionCell.IsValid ? charger.InteractionCell : charger.Position;

            int remaining = amount;
            // Each stack is capped at the meat def's stack limit, so large amounts are placed as
            // several stacks near the drop cell.
            while (remaining > 0)
            {
                Thing meat = ThingMaker.MakeThing(meatDef);
                meat.stackCount = System.Math.Min(remaining, meatDef.stackLimit);
                remaining -= meat.stackCount;

                GenPlace.TryPlaceThing(meat, dropCell, charger.Map, ThingPlaceMode.Near);
            }
        }
    }
}
