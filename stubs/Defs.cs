// Stand-in for the game: its def types and def database, filled from the XML that ModLoader reads.
using System;
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace Verse
{
    public abstract class Def
    {
        public string defName;
        public string label;

        public override string ToString() => defName;
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly Dictionary<string, T> byName = new Dictionary<string, T>();

        public static IEnumerable<T> AllDefs => byName.Values;

        public static void Add(T def) => byName[def.defName] = def;

        public static T GetNamed(string defName, bool errorOnFail = true)
        {
            T def = GetNamedSilentFail(defName);
            if (def == null && errorOnFail)
            {
                // A missing def throws here when errorOnFail is true, unlike the game, which logs
                // an error and returns null.
                throw new KeyNotFoundException("No " + typeof(T).Name + " named " + defName);
            }

            return def;
        }

        public static T GetNamedSilentFail(string defName)
        {
            return defName != null && byName.TryGetValue(defName, out T def) ? def : null;
        }
    }

    /// <summary>Marks a class whose static def fields are filled by name once the defs are loaded.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DefOf : Attribute
    {
    }

    public enum ThingCategory { None, Item, Building, Pawn }

    public enum Intelligence { Animal, ToolUser, Humanlike }

    public class FleshTypeDef : Def
    {
    }

    public class ThingCategoryDef : Def
    {
    }

    public class RaceProperties
    {
        public Intelligence intelligence;
        public FleshTypeDef fleshType;

        public bool Humanlike => intelligence == Intelligence.Humanlike;
        public bool IsMechanoid => fleshType != null && fleshType.defName == "Mechanoid";
    }

    public class ThingDef : Def
    {
        public Type thingClass = typeof(ThingWithComps);
        public ThingCategory category;
        public int stackLimit = 1;
        public bool impassable;
        public bool hasInteractionCell;
        public IntVec3 interactionCellOffset;
        public RaceProperties race;
        public List<ThingCategoryDef> thingCategories;
        public List<StatModifier> statBases = new List<StatModifier>();
        public List<CompProperties> comps = new List<CompProperties>();

        public T GetCompProperties<T>() where T : CompProperties
        {
            foreach (CompProperties props in comps)
            {
                if (props is T found)
                {
                    return found;
                }
            }

            return null;
        }
    }

    public class ThingDefCountClass
    {
        public ThingDef thingDef;
        public int count;

        public ThingDefCountClass(ThingDef thingDef, int count)
        {
            this.thingDef = thingDef;
            this.count = count;
        }
    }

    public class CompProperties
    {
        public Type compClass = typeof(ThingComp);
    }

    public class HediffStage
    {
        public List<StatModifier> statOffsets = new List<StatModifier>();
    }

    public class HediffDef : Def
    {
        public Type hediffClass = typeof(Hediff);
        public List<HediffStage> stages = new List<HediffStage>();
    }

    public class MessageTypeDef : Def
    {
    }
}

namespace Verse.AI
{
    public class JobDef : Def
    {
        public Type driverClass;
    }
}

namespace RimWorld
{
    public class StatDef : Def
    {
        public float defaultBaseValue;
    }

    public class StatModifier
    {
        public StatDef stat;
        public float value;
    }

    public class KnowledgeCategoryDef : Def
    {
    }

    public class WorkGiverDef : Def
    {
        public Type giverClass;
        private WorkGiver worker;

        public WorkGiver Worker
        {
            get
            {
                if (worker == null)
                {
                    worker = (WorkGiver)Activator.CreateInstance(giverClass);
                    worker.def = this;
                }

                return worker;
            }
        }
    }

    [DefOf]
    public static class ThingDefOf
    {
        public static ThingDef Wastepack;
    }

    [DefOf]
    public static class StatDefOf
    {
        public static StatDef MaxHitPoints;
        public static StatDef MechBandwidth;
        public static StatDef WastepacksPerRecharge;
    }

    [DefOf]
    public static class MessageTypeDefOf
    {
        public static MessageTypeDef PositiveEvent;
    }
}
