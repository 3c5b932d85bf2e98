// Stand-in for the game: jobs, their drivers and toils, reservations, work givers and storage search.
// There is no path finder: a pawn on its way steps one cell a tick straight toward its target.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse.AI
{
    public enum TargetIndex { None, A, B }

    public enum PathEndMode { None, OnCell, Touch }

    public enum JobCondition { None, Ongoing, Succeeded, Incompletable }

    public enum ToilCompleteMode { Instant, Delay, PatherArrival }

    public class ReservationLayerDef : Def
    {
    }

    public struct LocalTargetInfo
    {
        private readonly Thing thing;
        private readonly IntVec3 cell;

        public LocalTargetInfo(Thing thing)
        {
            this.thing = thing;
            cell = IntVec3.Invalid;
        }

        public LocalTargetInfo(IntVec3 cell)
        {
            thing = null;
            this.cell = cell;
        }

        public Thing Thing => thing;
        public bool HasThing => thing != null;
        public IntVec3 Cell => thing != null ? thing.Position : cell;
        internal object Key => thing ?? (object)cell;

        public static implicit operator LocalTargetInfo(Thing thing) => new LocalTargetInfo(thing);
        public static implicit operator LocalTargetInfo(IntVec3 cell) => new LocalTargetInfo(cell);
    }

    public class Job
    {
        public JobDef def;
        public LocalTargetInfo targetA;
        public LocalTargetInfo targetB;

        public LocalTargetInfo GetTarget(TargetIndex ind) => ind == TargetIndex.A ? targetA : targetB;
    }

    public static class JobMaker
    {
        public static Job MakeJob(JobDef def, LocalTargetInfo targetA, LocalTargetInfo targetB)
        {
            return new Job { def = def, targetA = targetA, targetB = targetB };
        }
    }

    public class Toil
    {
        public Pawn actor;
        public Action initAction;
        public Action tickAction;
        public ToilCompleteMode defaultCompleteMode = ToilCompleteMode.Instant;
        public int defaultDuration;
    }

    public abstract class JobDriver
    {
        public Pawn pawn;
        public Job job;

        private readonly List<Func<bool>> failConditions = new List<Func<bool>>();
        private List<Toil> toils;
        private int curToilIndex = -1;
        private int ticksLeftThisToil;

        private bool Current => pawn.jobs.curDriver == this;

        public abstract bool TryMakePreToilReservations(bool errorOnFailed);

        protected abstract IEnumerable<Toil> MakeNewToils();

        public void AddFailCondition(Func<bool> condition) => failConditions.Add(condition);

        public void EndJobWith(JobCondition condition) => pawn.jobs.EndCurrentJob(condition);

        internal void Start()
        {
            toils = MakeNewToils().ToList();
            toils.ForEach(t => t.actor = pawn);
            ReadyForNextToil();
        }

        /// <summary>Each tick the fail conditions are checked first, then the current toil runs.</summary>
        internal void DriverTick()
        {
            if (failConditions.Any(condition => condition()))
            {
                EndJobWith(JobCondition.Incompletable);
                return;
            }

            Toil toil = toils[curToilIndex];
            toil.tickAction?.Invoke();
            if (Current && toil.defaultCompleteMode == ToilCompleteMode.Delay && --ticksLeftThisToil <= 0)
            {
                ReadyForNextToil();
            }
        }

        /// <summary>Starts the next toil, running instant toils straight through; the last one ends the job.</summary>
        public void ReadyForNextToil()
        {
            while (Current)
            {
                curToilIndex++;
                if (curToilIndex >= toils.Count)
                {
                    EndJobWith(JobCondition.Succeeded);
                    return;
                }

                Toil toil = toils[curToilIndex];
                toil.initAction?.Invoke();
                if (toil.defaultCompleteMode != ToilCompleteMode.Instant)
                {
                    ticksLeftThisToil = toil.defaultDuration;
                    return;
                }
            }
        }
    }

    public static class JobDriverExtensions
    {
        public static void FailOn(this JobDriver driver, Func<bool> condition) => driver.AddFailCondition(condition);

        /// <summary>The stand-in has no forbidding, so this fails on a missing or destroyed target.</summary>
        public static void FailOnDestroyedNullOrForbidden(this JobDriver driver, TargetIndex ind)
        {
            driver.AddFailCondition(() => driver.job.GetTarget(ind).Thing == null || driver.job.GetTarget(ind).Thing.Destroyed);
        }

        /// <summary>Only draws a bar in the game.</summary>
        public static Toil WithProgressBarToilDelay(this Toil toil, TargetIndex ind) => toil;
    }

    public static class Toils_Goto
    {
        public static Toil GotoThing(TargetIndex ind, PathEndMode peMode)
        {
            Toil toil = new Toil { defaultCompleteMode = ToilCompleteMode.PatherArrival };
            toil.tickAction = delegate
            {
                Pawn actor = toil.actor;
                IntVec3 offset = actor.jobs.curJob.GetTarget(ind).Cell - actor.Position;
                bool arrived = peMode == PathEndMode.Touch ? Math.Max(Math.Abs(offset.x), Math.Abs(offset.z)) <= 1 : offset == new IntVec3(0, 0, 0);
                if (arrived)
                {
                    actor.jobs.curDriver.ReadyForNextToil();
                    return;
                }

                actor.Position += new IntVec3(Math.Sign(offset.x), 0, Math.Sign(offset.z));
            };
            return toil;
        }
    }

    public static class Toils_General
    {
        public static Toil Wait(int ticks) => new Toil { defaultCompleteMode = ToilCompleteMode.Delay, defaultDuration = ticks };
    }

    public static class Toils_Haul
    {
        public static Toil CarryHauledThingToCell(TargetIndex squareIndex) => Toils_Goto.GotoThing(squareIndex, PathEndMode.OnCell);

        public static Toil PlaceHauledThingInCell(TargetIndex cellInd, Toil nextToilOnPlaceFailOrIncomplete, bool storageMode)
        {
            Toil toil = new Toil();
            // nextToilOnPlaceFailOrIncomplete and storageMode are ignored, so a failed drop always
            // ends the job as incompletable. The game can instead look for another storage cell
            // and jump back to that toil.
            toil.initAction = delegate
            {
                Pawn actor = toil.actor;
                if (!actor.carryTracker.TryDropCarriedThing(actor.jobs.curJob.GetTarget(cellInd).Cell, actor.Map, ThingPlaceMode.Direct))
                {
                    actor.jobs.curDriver.EndJobWith(JobCondition.Incompletable);
                }
            };
            return toil;
        }
    }

    public class Pawn_JobTracker
    {
        private readonly Pawn pawn;
        public Job curJob;
        public JobDriver curDriver;
        public JobCondition lastJobEndCondition;

        public Pawn_JobTracker(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public bool StartJob(Job job)
        {
            JobDriver driver = (JobDriver)Activator.CreateInstance(job.def.driverClass);
            driver.pawn = pawn;
            driver.job = job;
            curJob = job;
            curDriver = driver;
            if (!driver.TryMakePreToilReservations(false))
            {
                EndCurrentJob(JobCondition.Incompletable);
                return false;
            }

            lastJobEndCondition = JobCondition.Ongoing;
            driver.Start();
            return true;
        }

        public void EndCurrentJob(JobCondition condition)
        {
            pawn.Map?.reservationManager.ReleaseAllClaimedBy(pawn);
            lastJobEndCondition = condition;
            curJob = null;
            curDriver = null;
        }

        public void JobTrackerTick() => curDriver?.DriverTick();

        /// <summary>The colonist's work scan: the first thing a scanner work giver has a job on.</summary>
        public bool TryFindAndStartJob()
        {
            // Work givers are tried in def-database order with no work priorities or work types,
            // unlike the game, which ranks them by the colonist's work settings.
            foreach (WorkGiverDef giverDef in DefDatabase<WorkGiverDef>.AllDefs)
            {
                if (!(giverDef.Worker is WorkGiver_Scanner scanner) || scanner.ShouldSkip(pawn))
                {
                    continue;
                }

                foreach (Thing thing in scanner.PotentialWorkThingsGlobal(pawn))
                {
                    Job job = scanner.HasJobOnThing(pawn, thing) ? scanner.JobOnThing(pawn, thing) : null;
                    if (job != null && StartJob(job))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    public class ReservationManager
    {
        private readonly Dictionary<object, Pawn> claims = new Dictionary<object, Pawn>();

        public bool CanReserve(Pawn claimant, LocalTargetInfo target)
        {
            return !claims.TryGetValue(target.Key, out Pawn holder) || holder == claimant;
        }

        public bool Reserve(Pawn claimant, LocalTargetInfo target)
        {
            if (!CanReserve(claimant, target))
            {
                return false;
            }

            claims[target.Key] = claimant;
            return true;
        }

        public void ReleaseAllClaimedBy(Pawn claimant)
        {
            foreach (object key in claims.Where(c => c.Value == claimant).Select(c => c.Key).ToList())
            {
                claims.Remove(key);
            }
        }
    }

    public static class ReservationUtility
    {
        /// <summary>
        /// The job, maxPawns, stackCount, layer and errorOnFailed arguments are ignored, so one
        /// pawn holds a target at a time. The game lets up to maxPawns share it.
        /// </summary>
        public static bool Reserve(this Pawn p, LocalTargetInfo target, Job job, int maxPawns = 1, int stackCount = -1, ReservationLayerDef layer = null, bool errorOnFailed = true)
        {
            return p.Map.reservationManager.Reserve(p, target);
        }

        public static bool CanReserve(this Pawn p, LocalTargetInfo target, int maxPawns = 1, int stackCount = -1, ReservationLayerDef layer = null, bool ignoreOtherReservations = false)
        {
            return ignoreOtherReservations || p.Map.reservationManager.CanReserve(p, target);
        }
    }
}

namespace RimWorld
{
    using Verse;
    using Verse.AI;

    public enum StoragePriority { Unstored, Normal }

    public abstract class WorkGiver
    {
        public WorkGiverDef def;

        public virtual bool ShouldSkip(Pawn pawn, bool forced = false) => false;
    }

    public abstract class WorkGiver_Scanner : WorkGiver
    {
        public virtual PathEndMode PathEndMode => PathEndMode.Touch;

        public virtual IEnumerable<Thing> PotentialWorkThingsGlobal(Pawn pawn) => Enumerable.Empty<Thing>();

        public virtual bool HasJobOnThing(Pawn pawn, Thing t, bool forced = false) => false;

        public virtual Job JobOnThing(Pawn pawn, Thing t, bool forced = false) => null;
    }

    public static class StoreUtility
    {
        /// <summary>
        /// Stockpile cells count as normal priority; the nearest one to the carrier that is empty or
        /// holds a stack of the same def with room is found.
        /// </summary>
        public static bool TryFindBestBetterStoreCellFor(Thing t, Pawn carrier, Map map, StoragePriority currentPriority, Faction faction, out IntVec3 foundCell, bool needAccurateResult = true)
        {
            foundCell = IntVec3.Invalid;
            if (currentPriority >= StoragePriority.Normal)
            {
                return false;
            }

            // No reservation, reach, faction or filter test is made, so two haulers can be sent to
            // the same cell. The game skips cells that are already reserved.
            foreach (IntVec3 cell in map.storageCells.OrderBy(c => (c - carrier.Position).LengthSquared))
            {
                List<Thing> items = cell.GetThingList(map).Where(i => i.def.category == ThingCategory.Item).ToList();
                if (items.Count == 0 || items.Any(i => i.def == t.def && i.stackCount < i.def.stackLimit))
                {
                    foundCell = cell;
                    return true;
                }
            }

            return false;
        }
    }
}
