/*
 * Finds hauling work for wireless chargers on the pawn's map. ShouldSkip is a quick pass that lets
 * the scan run only when some charger has raised its hauling request. HasJobOnThing also needs a
 * free reservation on the charger and a storage cell that a single wastepack can go to. JobOnThing
 * repeats the storage search and builds the emptying job with the charger as target A and the cell
 * as target B, which is the order the job driver reads.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace TaldeRia
{
    public class WorkGiver_EmptyNociosphereMechCharger : WorkGiver_Scanner
    {
        private static JobDef EmptyJobDef
        {
            get { return DefDatabase<JobDef>.GetNamed("LANDALIO_AM_EmptyNociosphereMechCharger"); }
        }

        public override PathEndMode PathEndMode
        {
            get { return PathEndMode.Touch; }
        }

        public override IEnumerable<Thing> PotentialWorkThingsGlobal(Pawn pawn)
        {
            // Yields every wireless charger among colonist buildings; whether each one needs
            // emptying is decided later in HasJobOnThing.
            List<Building> buildings = pawn.Map?.listerBuildings?.allBuildingsColonist;
            if (buildings == null)
            {
                yield break;
            }

            for (int i = 0; i < buildings.Count; i++)
            {
                Building_NociosphereMechCharger charger = buildings[i] as Building_NociosphereMechCharger;
                if (charger != null)
                {
                    yield return charger;
                }
            }
        }

        public override bool ShouldSkip(Pawn pawn, bool forced = false)
        {
            List<Building> buildings = pawn.Map?.listerBuildings?.allBuildingsColonist;
            if (buildings == null)
            {
                // A pawn with no map or no building list never gets this work.
                return true;
            }

            for (int i = 0; i < buildings.Count; i++)
            {
                Building_NociosphereMechCharger charger = buildings[i] as Building_NociosphereMechCharger;
                if (charger != null && charger.ReadyForHauling())
                {
                    return false;
                }
            }

            return true;
        }

        public override bool HasJobOnThing(Pawn pawn, Thing t, bool forced = false)
        {
            Building_NociosphereMechCharger charger = t as Building_NociosphereMechCharger;
            if (charger == null || !charger.ReadyForHauling())
            {
                return false;
            }

            if (!pawn.CanReserve(charger, 1, -1, null, forced))
            {
                return false;
            }

            // A fresh one-pack stack stands in for the stored packs, because storage search needs
            // a thing and the packs inside the container are not on the map.
            Thing wastepack = ThingMaker.MakeThing(ThingDefOf.Wastepack);
            wastepack.stackCount = 1;

            IntVec3 storeCell;
            // Unstored priority means any storage cell that accepts wastepacks qualifies.
            return StoreUtility.TryFindBestBetterStoreCellFor(wastepack, pawn, pawn.Map, StoragePriority.Unstored, pawn.Faction, out storeCell, true);
        }

        public override Job JobOnThing(Pawn pawn, Thing t, bool forced = false)
        {
            Thing wastepack = ThingMaker.MakeThing(ThingDefOf.Wastepack);
            wastepack.stackCount = 1;

            IntVec3 storeCell;
            // The cell is searched again because conditions can change between the check and the
            // job; if none is found, no job is given.
            if (!StoreUtility.TryFindBestBetterStoreCellFor(wastepack, pawn, pawn.Map, StoragePriority.Unstored, pawn.Faction, out storeCell, true))
            {
                return null;
            }

            return JobMaker.MakeJob(EmptyJobDef, t, storeCell);
        }
    }
}
