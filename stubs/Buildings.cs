// Stand-in for the game: the buildings and comps that the mod subclasses, patches or reads.
// There is no power grid: a power comp is on until something switches it off.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Verse;

namespace Verse
{
    public class Building : ThingWithComps
    {
    }

    public static class GenDraw
    {
        /// <summary>Only draws in the game.</summary>
        public static void DrawRadiusRing(IntVec3 center, float radius)
        {
        }
    }
}

namespace RimWorld
{
    public class CompProperties_Power : CompProperties
    {
    }

    public class CompPowerTrader : ThingComp
    {
        public bool PowerOn { get; set; } = true;
    }

    public class CompRefuelable : ThingComp
    {
        public float fuel;

        public bool HasFuel => fuel > 0f;
    }

    public class CompCanBeDormant : ThingComp
    {
        public bool Awake { get; set; } = true;
    }

    public class CompProperties_ThingContainer : CompProperties
    {
        public CompProperties_ThingContainer()
        {
            compClass = typeof(CompThingContainer);
        }

        public int stackLimit = 1;
    }

    public class CompThingContainer : ThingComp
    {
        public readonly ThingOwner innerContainer = new ThingOwner();

        public CompProperties_ThingContainer Props => (CompProperties_ThingContainer)props;
    }

    public class CompProperties_Studiable : CompProperties
    {
        public CompProperties_Studiable()
        {
            compClass = typeof(CompStudiable);
        }

        public KnowledgeCategoryDef knowledgeCategory;
        public float anomalyKnowledge;
    }

    public class CompStudiable : ThingComp
    {
    }

    public class CompProperties_BandNode : CompProperties
    {
        public CompProperties_BandNode()
        {
            compClass = typeof(CompBandNode);
        }

        public HediffDef hediff;
    }

    /// <summary>Once tuned to a pawn and powered, gives that pawn the node's hediff if they lack it.</summary>
    public class CompBandNode : ThingComp
    {
        public Pawn tunedTo;

        public void TuneTo(Pawn pawn) => tunedTo = pawn;

        public override void CompTick()
        {
            HediffDef hediff = ((CompProperties_BandNode)props).hediff;
            if (tunedTo != null && parent.GetComp<CompPowerTrader>()?.PowerOn != false && tunedTo.health.hediffSet.GetFirstHediffOfDef(hediff) == null)
            {
                tunedTo.health.AddHediff(hediff);
            }
        }
    }

    public class CompProperties_Atomizer : CompProperties
    {
        public CompProperties_Atomizer()
        {
            compClass = typeof(CompAtomizer);
        }

        public ThingDef thingDef;
        public int ticksPerAtomize = 30000;
    }

    /// <summary>Holds things to atomize and, while powered, destroys one unit of them every cycle.</summary>
    public class CompAtomizer : ThingComp
    {
        public readonly ThingOwner innerContainer = new ThingOwner();
        private int ticksDone;

        public int TicksPerAtomize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ((CompProperties_Atomizer)props).ticksPerAtomize; }
        }

        public override void CompTick()
        {
            if (innerContainer.Count == 0 || parent.GetComp<CompPowerTrader>()?.PowerOn == false)
            {
                return;
            }

            if (++ticksDone >= TicksPerAtomize)
            {
                ticksDone = 0;
                DoAtomize();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoAtomize()
        {
            innerContainer[0].SplitOff(1).Destroy();
        }
    }

    /// <summary>Puts the waste a building made next to it as wastepacks.</summary>
    public class CompWasteProducer : ThingComp
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ProduceWaste(int amountToMake)
        {
            Thing waste = ThingMaker.MakeThing(ThingDefOf.Wastepack);
            waste.stackCount = amountToMake;
            GenPlace.TryPlaceThing(waste, parent.Position, parent.Map, ThingPlaceMode.Near);
        }
    }

    public class Building_HoldingPlatform : Building, IThingHolder
    {
        public readonly ThingOwner innerContainer = new ThingOwner();

        public ThingOwner GetDirectlyHeldThings() => innerContainer;
    }

    /// <summary>
    /// Charges the mech put on it while powered, 50 energy a day, and builds up waste by the mech's
    /// wastepacks per recharge; when the mech is full the waste comes out, rounded up, and the mech leaves.
    /// </summary>
    public class Building_MechCharger : Building
    {
        private const float ChargePerTick = 50f / GenDate.TicksPerDay;
        private Pawn currentlyCharging;
        private float wasteProgress;

        public Pawn CurrentlyChargingMech => currentlyCharging;

        public void StartCharging(Pawn mech) => currentlyCharging = mech;

        protected override void Tick()
        {
            base.Tick();
            Need_MechEnergy energy = currentlyCharging?.needs.energy;
            if (energy == null || GetComp<CompPowerTrader>()?.PowerOn == false)
            {
                return;
            }

            float before = energy.CurLevel;
            energy.CurLevel += ChargePerTick;
            wasteProgress += (energy.CurLevel - before) / energy.MaxLevel * currentlyCharging.GetStatValue(StatDefOf.WastepacksPerRecharge);
            if (energy.CurLevel >= energy.MaxLevel)
            {
                int waste = Mathf.CeilToInt(wasteProgress);
                wasteProgress = 0f;
                if (waste > 0)
                {
                    GetComp<CompWasteProducer>()?.ProduceWaste(waste);
                }

                currentlyCharging = null;
            }
        }

        public override string GetInspectString()
        {
            return "WasteLevel".Translate() + ": " + wasteProgress.ToStringPercent();
        }
    }

    public static class Messages
    {
        public static readonly List<string> received = new List<string>();

        /// <summary>
        /// Records the text and writes it to the console, where the game shows it as an on-screen
        /// message instead.
        /// </summary>
        public static void Message(string text, TargetInfo lookTarget, MessageTypeDef def)
        {
            received.Add(text);
            Log.Message("[" + def + "] " + text);
        }
    }
}
