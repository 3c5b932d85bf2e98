/*
 * Drives one trip that empties a wireless charger. Target A is the charger and target B a storage
 * cell chosen by the work giver. The pawn reserves the charger, walks to touch it, waits 30 ticks,
 * then takes as many wastepacks as it can carry. It then carries them to the cell and drops them.
 * The job fails if the charger is destroyed, forbidden or empty partway through, so a pawn never
 * arrives with nothing to take.
 */
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

namespace TaldeRia
{
    public class JobDriver_EmptyNociosphereMechCharger : JobDriver
    {
        private const TargetIndex ChargerInd = TargetIndex.A;
        private const TargetIndex StoreCellInd = TargetIndex.B;

        private Building_NociosphereMechCharger Charger
        {
            get { return job.GetTarget(ChargerInd).Thing as Building_NociosphereMechCharger; }
        }

        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {
            // One reservation on the charger keeps a second pawn from starting the same emptying
            // job at once.
            return pawn.Reserve(Charger, job, 1, -1, null, errorOnFailed);
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {
            this.FailOnDestroyedNullOrForbidden(ChargerInd);
            // Once the pawn carries the packs, an emptied charger is the expected result, not a failure.
            this.FailOn(() => Charger == null || (pawn.carryTracker.CarriedThing == null && !Charger.HasStoredWastepacks()));

            yield return Toils_Goto.GotoThing(ChargerInd, PathEndMode.Touch);

            yield return Toils_General.Wait(30).WithProgressBarToilDelay(ChargerInd);

            Toil takeWastepacks = new Toil();
            takeWastepacks.initAction = delegate
            {
                // Sized to the pawn's free carrying space, so a pawn already holding something
                // takes fewer packs or ends the job.
                int availableSpace = pawn.carryTracker.AvailableStackSpace(ThingDefOf.Wastepack);
                if (availableSpace <= 0)
                {
                    EndJobWith(JobCondition.Incompletable);
                    return;
                }

                Thing wastepacks = Charger.TakeStoredWastepacks(availableSpace);
                if (wastepacks == null)
                {
                    EndJobWith(JobCondition.Incompletable);
                    return;
                }

                // If the pawn cannot carry the split-off packs, they are destroyed here and the
                // job ends incompletable.
                if (!pawn.carryTracker.TryStartCarry(wastepacks))
                {
                    wastepacks.Destroy(DestroyMode.Vanish);
                    EndJobWith(JobCondition.Incompletable);
                    return;
                }
            };
            takeWastepacks.defaultCompleteMode = ToilCompleteMode.Instant;
            yield return takeWastepacks;

            yield return Toils_Haul.CarryHauledThingToCell(StoreCellInd);
            yield return Toils_Haul.PlaceHauledThingInCell(StoreCellInd, null, false);
        }
    }
}
