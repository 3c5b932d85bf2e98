// Stand-in for the game: pawns with their health, hediffs, needs, mechanitor bandwidth and carrying.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse.AI;

namespace Verse
{
    public class Pawn : ThingWithComps
    {
        public Pawn_HealthTracker health;
        public Pawn_NeedsTracker needs;
        public Pawn_MechanitorTracker mechanitor;
        public Pawn_CarryTracker carryTracker;
        public Pawn_JobTracker jobs;

        public RaceProperties RaceProps => def.race;
        public bool Dead => health.Dead;
        public bool IsColonyMech => RaceProps.IsMechanoid && Faction == Faction.OfPlayer;

        public override void PostMake()
        {
            base.PostMake();
            health = new Pawn_HealthTracker(this);
            needs = new Pawn_NeedsTracker(this);
            carryTracker = new Pawn_CarryTracker();
            jobs = new Pawn_JobTracker(this);
        }

        /// <summary>
        /// No corpse is left here: the pawn is only marked dead and destroyed, whereas the game's
        /// Kill makes a corpse.
        /// </summary>
        public override void Kill()
        {
            health.Dead = true;
            base.Kill();
        }

        protected override void Tick()
        {
            base.Tick();
            health.HealthTick();
            jobs.JobTrackerTick();
        }
    }

    public class Hediff : IExposable
    {
        public HediffDef def;
        public Pawn pawn;

        public virtual bool ShouldRemove => false;

        /// <summary>
        /// This stub always uses the first stage; the game picks the stage whose minimum severity
        /// the hediff's severity has reached.
        /// </summary>
        public virtual HediffStage CurStage => def.stages.Count > 0 ? def.stages[0] : null;

        public virtual void PostAdd(DamageInfo? dinfo)
        {
        }

        public virtual void PostTickInterval(int delta)
        {
        }

        public virtual void ExposeData()
        {
        }
    }

    public class HediffSet
    {
        public readonly List<Hediff> hediffs = new List<Hediff>();

        public Hediff GetFirstHediffOfDef(HediffDef def) => hediffs.FirstOrDefault(h => h.def == def);
    }

    public class Pawn_HealthTracker
    {
        private readonly Pawn pawn;
        public readonly HediffSet hediffSet = new HediffSet();
        public bool Dead;

        public Pawn_HealthTracker(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public Hediff AddHediff(HediffDef def)
        {
            Hediff hediff = (Hediff)Activator.CreateInstance(def.hediffClass);
            hediff.def = def;
            hediff.pawn = pawn;
            hediffSet.hediffs.Add(hediff);
            hediff.PostAdd(null);
            pawn.mechanitor?.Notify_BandwidthChanged();
            return hediff;
        }

        /// <summary>Ticks each hediff, then drops those that ask to be removed.</summary>
        public void HealthTick()
        {
            foreach (Hediff hediff in hediffSet.hediffs.ToArray())
            {
                hediff.PostTickInterval(1);
            }

            if (hediffSet.hediffs.RemoveAll(h => h.ShouldRemove) > 0)
            {
                pawn.mechanitor?.Notify_BandwidthChanged();
            }
        }
    }

    public class Need
    {
        private float curLevel;

        public virtual float MaxLevel => 1f;

        public float CurLevel
        {
            get => curLevel;
            set => curLevel = Math.Clamp(value, 0f, MaxLevel);
        }
    }

    public class Need_MechEnergy : Need
    {
        public override float MaxLevel => 100f;
    }

    public class Pawn_NeedsTracker
    {
        public readonly Need_MechEnergy energy;

        public Pawn_NeedsTracker(Pawn pawn)
        {
            if (pawn.RaceProps != null && pawn.RaceProps.IsMechanoid)
            {
                energy = new Need_MechEnergy();
            }
        }

        public T TryGetNeed<T>() where T : Need => energy as T;
    }

    public class Pawn_MechanitorTracker
    {
        private readonly Pawn pawn;

        public Pawn_MechanitorTracker(Pawn pawn)
        {
            this.pawn = pawn;
            Notify_BandwidthChanged();
        }

        /// <summary>Cached; worked out again only when told that bandwidth changed.</summary>
        public int TotalBandwidth { get; private set; }

        public void Notify_BandwidthChanged()
        {
            TotalBandwidth = Mathf.RoundToInt(pawn.GetStatValue(StatDefOf.MechBandwidth));
        }
    }

    public class Pawn_CarryTracker
    {
        public readonly ThingOwner innerContainer = new ThingOwner();

        public Thing CarriedThing => innerContainer.Count > 0 ? innerContainer[0] : null;

        public int AvailableStackSpace(ThingDef def)
        {
            if (CarriedThing == null)
            {
                return def.stackLimit;
            }

            return CarriedThing.def == def ? def.stackLimit - CarriedThing.stackCount : 0;
        }

        public bool TryStartCarry(Thing thing)
        {
            if (thing.stackCount > AvailableStackSpace(thing.def))
            {
                return false;
            }

            return innerContainer.TryAdd(thing);
        }

        public bool TryDropCarriedThing(IntVec3 cell, Map map, ThingPlaceMode mode)
        {
            Thing carried = CarriedThing;
            if (carried == null)
            {
                return false;
            }

            innerContainer.Remove(carried);
            return GenPlace.TryPlaceThing(carried, cell, map, mode);
        }
    }
}

namespace RimWorld
{
    using Verse;

    public static class StatExtension
    {
        /// <summary>The def's base value (or the stat's default) plus the offsets of a pawn's hediff stages.</summary>
        public static float GetStatValue(this Thing thing, StatDef stat)
        {
            if (stat == null)
            {
                return 0f;
            }

            StatModifier baseValue = thing.def.statBases.FirstOrDefault(m => m.stat == stat);
            float value = baseValue != null ? baseValue.value : stat.defaultBaseValue;
            // Only base values and hediff stage offsets count in this stub; the game also applies
            // stat factors, stat parts and equipment.
            if (thing is Pawn pawn && pawn.health != null)
            {
                foreach (Hediff hediff in pawn.health.hediffSet.hediffs)
                {
                    HediffStage stage = hediff.CurStage;
                    value += stage == null ? 0f : stage.statOffsets.Where(m => m.stat == stat).Sum(m => m.value);
                }
            }

            return value;
        }
    }
}
