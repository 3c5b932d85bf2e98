/*
 * Runs a holding-platform building that, every 250 ticks while powered, fuelled and awake, adds
 * 250 to a saved work counter for the first held subject that resolves to at least one output.
 * When the counter reaches the configured work amount, it spawns those outputs next to the
 * building, consumes the subject and resets the counter. ResolveOutputDefs works out the outputs
 * afresh on each check. A fixed table maps specific creature defs to dedicated cores, and a
 * generic subcore is added on top: lesser when the subject's studiable comp reports a "Basic"
 * knowledge category, greater otherwise. Subjects without a dedicated core must pass a heuristic
 * over comp type names, category names and defName substrings, and humanlike pawns are refused.
 * Def lookups fail silently to null and comp fields are read by name through reflection, so a
 * missing def drops or reroutes its output instead of throwing.
 */
using System;
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;
using UnityEngine;
using System.Reflection;

namespace TaldeRia
{
    public class Building_AnomalousRipscanner : Building_HoldingPlatform
    {
        /// <summary>
        /// Serves as both the polling period and the amount added to workDone on each passing
        /// check, so work is counted in game ticks; at the default 60000 the scanner needs 240
        /// qualifying checks.
        /// </summary>
        private const int CheckIntervalTicks = 250;
        /// <summary>
        /// Static and false, so DebugLog and DebugLogThing print nothing unless this is changed;
        /// LogThingAlways ignores it.
        /// </summary>
        private static bool DebugLogging = false;

        /// <summary>
        /// Saved progress in ticks. It is not tied to a particular subject and is kept while the
        /// scanner is unpowered or empty; only TryCompleteRipscan and DebugResetProgress set it
        /// back to zero.
        /// </summary>
        private int workDone;

        /// <summary>
        /// Each of these properties looks the def up by name on every access and yields null when
        /// that def is not loaded.
        /// </summary>
        private ThingDef LesserAberrantSubcore => DefNamed("LANDALIO_LesserAberrantSubcore");
        private ThingDef GreaterAberrantSubcore => DefNamed("LANDALIO_GreaterAberrantSubcore");

        private ThingDef RevenantCore => DefNamed("LANDALIO_RevenantCore");
        private ThingDef HorrorCore => DefNamed("LANDALIO_HorrorCore");
        private ThingDef ChimeraCore => DefNamed("LANDALIO_ChimeraCore");
        private ThingDef FleshmassNucleusCore => DefNamed("LANDALIO_FleshmassNucleusCore");
        private ThingDef NociosphereCore => DefNamed("LANDALIO_NociosphereCore");
        private ThingDef DevourerCore => DefNamed("LANDALIO_DevourerCore");

        /// <summary>
        /// Work threshold in ticks. It falls back to 60000 when the mod settings are not available,
        /// and otherwise is clamped to at least 1, so a setting of 0 or less completes on the first
        /// qualifying check.
        /// </summary>
        private int WorkRequired
        {
            get
            {
                if (LANDALIOMod.Settings == null)
                {
                    return 60000;
                }

                return Mathf.Max(1, LANDALIOMod.Settings.ripscannerWorkAmount);
            }
        }

        public override void ExposeData()
        {
            base.ExposeData();
            // Saves written before this field existed load with 0 progress.
            Scribe_Values.Look(ref workDone, "workDone", 0);
        }

        protected override void Tick()
        {
            try
            {
                // Only ArgumentNullException from the base holding-platform tick is caught and
                // logged, so the ripscan logic below still runs; any other exception type
                // propagates.
                base.Tick();
            }
            catch (ArgumentNullException ex)
            {
                DebugLog("base.Tick skipped ArgumentNullException: " + ex.Message);
            }

            if (!Spawned || Map == null)
            {
                return;
            }

            // IsHashIntervalTick offsets the interval by this thing's hash, so several scanners do
            // not all run their check on the same tick.
            if (!this.IsHashIntervalTick(CheckIntervalTicks))
            {
                return;
            }

            if (!CanWorkNow())
            {
                return;
            }

            Thing subject = GetHeldSubject();
            if (subject == null || subject.Destroyed)
            {
                return;
            }

            if (!IsValidSubject(subject))
            {
                return;
            }

            // Example: after 120 qualifying checks workDone is 30000, which is half of the default
            // 60000.
            workDone += CheckIntervalTicks;

            // Uses >= so progress that already exceeds a lowered threshold still completes on the
            // next check.
            if (workDone >= WorkRequired)
            {
                TryCompleteRipscan(subject);
            }
        }

        public override string GetInspectString()
        {
            string text = base.GetInspectString();

            if (!string.IsNullOrEmpty(text))
            {
                text += "\n";
            }

            Thing subject = GetHeldSubject();
            // Uses the same validity test as Tick, but CanWorkNow is not consulted here, so
            // progress still shows while the scanner is unpowered or out of fuel.
            if (subject == null || subject.Destroyed || !IsValidSubject(subject))
            {
                text += "LANDALIO_AnomalousRipscanner_NoSubject".Translate();
                return text;
            }

            // The clamp caps the display at 100% when workDone is above a lowered threshold; for
            // example 30000/60000 shows 50%.
            float progress = Mathf.Clamp01((float)workDone / WorkRequired);
            text += "LANDALIO_AnomalousRipscanner_Progress".Translate(progress.ToStringPercent());

            return text;
        }

        /// <summary>
        /// Each gate applies only when the comp exists. A building without a power, fuel or
        /// dormancy comp passes that gate automatically.
        /// </summary>
        private bool CanWorkNow()
        {
            CompPowerTrader power = this.TryGetComp<CompPowerTrader>();
            if (power != null && !power.PowerOn)
            {
                return false;
            }

            CompRefuelable refuelable = this.TryGetComp<CompRefuelable>();
            if (refuelable != null && !refuelable.HasFuel)
            {
                return false;
            }

            CompCanBeDormant dormant = this.TryGetComp<CompCanBeDormant>();
            if (dormant != null && !dormant.Awake)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the first held thing that is neither null nor destroyed, or null when there is
        /// none or any exception occurs.
        /// </summary>
        private Thing GetHeldSubject()
        {
            try
            {
                ThingOwner owner = GetDirectlyHeldThings();
                if (owner == null)
                {
                    DebugLog("GetHeldSubject: GetDirectlyHeldThings returned null.");
                    return null;
                }

                for (int i = 0; i < owner.Count; i++)
                {
                    Thing thing = owner[i];
                    if (thing == null || thing.Destroyed)
                    {
                        continue;
                    }

                    DebugLogThing("Held subject found", thing);
                    return thing;
                }
            }
            catch (Exception ex)
            {
                // Every exception is swallowed here, so a failing container makes Tick skip the
                // check rather than break the building's tick.
                DebugLog("GetHeldSubject failed: " + ex.GetType().Name + " " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Rejects this mod's own cores and the ignore list first, then accepts a subject only if
        /// ResolveOutputDefs yields at least one entry; that keeps validity and actual output
        /// consistent.
        /// </summary>
        private bool IsValidSubject(Thing subject)
        {
            if (subject == null || subject.Destroyed) return false;
            if (subject.def == null) return false;

            // Stops finished cores placed back on the platform from being scanned into more cores.
            if (IsLANDALIOOutput(subject.def)) return false;
            if (IsExplicitlyIgnoredSubject(subject.def)) return false;

            List<ThingDefCountClass> outputs = ResolveOutputDefs(subject);
            if (outputs.Count > 0)
            {
                DebugLog("Valid subject: subject=" + SafeDefName(subject) + " -> outputs=" + OutputListToDebugString(outputs));
                return true;
            }

            DebugLog("Invalid subject: defName=" + SafeDefName(subject));
            return false;
        }

        private bool IsLANDALIOOutput(ThingDef def)
        {
            if (def == null) return false;

            return def == LesserAberrantSubcore
                || def == GreaterAberrantSubcore
                || def == RevenantCore
                || def == HorrorCore
                || def == ChimeraCore
                || def == FleshmassNucleusCore
                || def == NociosphereCore
                || def == DevourerCore;
        }

        private bool IsExplicitlyIgnoredSubject(ThingDef def)
        {
            // Unlike IsLANDALIOOutput, a null def counts as ignored here.
            if (def == null) return true;

            // Golden Cube se por design nao deve produzir Subcore nem especializado.
            // Mantemos como excecao explicita apenas para evitar falso positivo por heuristica.
            ThingDef goldenCubeDef = DefNamed("GoldenCube");
            // The exclusion applies only when a def named GoldenCube is loaded; otherwise nothing
            // is ignored.
            if (goldenCubeDef != null && def == goldenCubeDef)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Runs when the work threshold is reached. workDone goes back to 0 on every path,
        /// including failure, so progress toward an unresolvable subject is thrown away.
        /// </summary>
        private void TryCompleteRipscan(Thing subject)
        {
            if (subject == null || subject.Destroyed)
            {
                DebugLog("Complete failed: subject is null or destroyed.");
                workDone = 0;
                return;
            }

            // Outputs are resolved again because the held thing may have changed since validation.
            List<ThingDefCountClass> outputs = ResolveOutputDefs(subject);

            if (outputs.Count == 0)
            {
                DebugLog("Complete failed: outputs are empty. subject=" + SafeDefName(subject));
                workDone = 0;
                return;
            }

            DebugLog("Ripscanner outputs resolved: subject=" + SafeDefName(subject) + " -> outputs=" + OutputListToDebugString(outputs));

            // A single cell is used for every output entry.
            IntVec3 cell = FindOutputCell();

            for (int i = 0; i < outputs.Count; i++)
            {
                ThingDefCountClass entry = outputs[i];
                // Skips malformed entries so that one bad entry does not stop the rest from
                // spawning.
                if (entry == null || entry.thingDef == null || entry.count <= 0)
                {
                    continue;
                }

                Thing output = ThingMaker.MakeThing(entry.thingDef);
                // The stack count is set straight from the entry, so a count of 2 spawns one stack
                // of two.
                output.stackCount = entry.count;
                // Near mode lets the placement spill into nearby cells when the chosen cell is
                // already occupied.
                GenPlace.TryPlaceThing(output, cell, Map, ThingPlaceMode.Near);
            }

            Messages.Message(
                "LANDALIO_AnomalousRipscanner_OutputReady".Translate(),
                new TargetInfo(cell, Map),
                MessageTypeDefOf.PositiveEvent);

            // The subject is consumed only after the outputs have been placed.
            DestroyOrConsumeSubject(subject);
            workDone = 0;

        }

        /// <summary>
        /// Returns an empty list for unknown subjects. A dedicated core gives the dedicated core x1
        /// plus a generic subcore x1; otherwise a generic-eligible subject gives a generic subcore
        /// x2. Example: a Revenant with a Basic category gives RevenantCore x1 and
        /// LesserAberrantSubcore x1.
        /// </summary>
        private List<ThingDefCountClass> ResolveOutputDefs(Thing subject)
        {
            List<ThingDefCountClass> outputs = new List<ThingDefCountClass>();

            if (subject == null || subject.def == null)
            {
                return outputs;
            }

            if (TryGetSpecificOutput(subject, out ThingDef specificDef))
            {
                outputs.Add(new ThingDefCountClass(specificDef, 1));

                // The specific path skips CanProduceGenericSubcore, so a mapped subject always
                // gets a graded subcore if that def is loaded.
                ThingDef genericDef = ResolveGenericSubcoreOutputDef(subject);
                if (genericDef != null)
                {
                    outputs.Add(new ThingDefCountClass(genericDef, 1));
                }

                return outputs;
            }

            if (!CanProduceGenericSubcore(subject))
            {
                return outputs;
            }

            ThingDef normalizedGenericDef = ResolveGenericSubcoreOutputDef(subject);
            if (normalizedGenericDef != null)
            {
                // Two generic subcores stand in for the missing dedicated core.
                outputs.Add(new ThingDefCountClass(normalizedGenericDef, 2));
            }

            return outputs;
        }

        /// <summary>
        /// Returns a null def when the chosen subcore is not loaded, and callers then leave that
        /// entry out.
        /// </summary>
        private ThingDef ResolveGenericSubcoreOutputDef(Thing subject)
        {
            if (subject == null || subject.def == null)
            {
                return null;
            }

            return IsBasicStudySubject(subject)
                ? LesserAberrantSubcore
                : GreaterAberrantSubcore;
        }

        /// <summary>
        /// Returns false both for unmapped defs and for mapped defs whose core is not loaded; in
        /// the second case ResolveOutputDefs falls through to the generic path.
        /// </summary>
        private bool TryGetSpecificOutput(Thing subject, out ThingDef outputDef)
        {
            outputDef = null;

            if (subject == null || subject.def == null)
            {
                return false;
            }

            ThingDef d = subject.def;

            // The creature and its spine or shard defs share one core.
            if (IsDef(d, "Revenant") || IsDef(d, "RevenantSpine"))
            {
                outputDef = RevenantCore;
                return outputDef != null;
            }

            if (IsDef(d, "Metalhorror") || IsDef(d, "MetalhorrorShard"))
            {
                outputDef = HorrorCore;
                return outputDef != null;
            }

            if (IsDef(d, "Chimera"))
            {
                outputDef = ChimeraCore;
                return outputDef != null;
            }

            if (IsDef(d, "FleshmassNucleus"))
            {
                outputDef = FleshmassNucleusCore;
                return outputDef != null;
            }

            if (IsDef(d, "Nociosphere"))
            {
                outputDef = NociosphereCore;
                return outputDef != null;
            }

            if (IsDef(d, "Devourer"))
            {
                outputDef = DevourerCore;
                return outputDef != null;
            }

            return false;
        }

        /// <summary>
        /// Humanlike pawns and pawns without race properties are refused; every other thing, pawn
        /// or not, goes through the anomaly heuristic.
        /// </summary>
        private bool CanProduceGenericSubcore(Thing subject)
        {
            if (subject == null || subject.def == null)
            {
                return false;
            }

            // Anomalias humanoides permanecem fora do ripscan automatico.
            if (subject is Pawn pawn)
            {
                if (pawn.RaceProps == null)
                {
                    return false;
                }

                if (pawn.RaceProps.Humanlike)
                {
                    return false;
                }

                return IsAnomalyLikeThing(subject);
            }

            return IsAnomalyLikeThing(subject);
        }

        /// <summary>
        /// Grades the subject only by knowledge category: "Basic" in any letter case means lesser,
        /// and anything else, including no category at all, means greater.
        /// </summary>
        private bool IsBasicStudySubject(Thing subject)
        {
            if (subject == null || subject.def == null)
            {
                return false;
            }

            string knowledgeCategory = GetKnowledgeCategory(subject);
            // anomalyKnowledge only appears in the log text and does not affect the result.
            float anomalyKnowledge = GetAnomalyKnowledge(subject);

            if (string.Equals(knowledgeCategory, "Basic", StringComparison.OrdinalIgnoreCase))
            {
                DebugLog(
                    "Basic subject by knowledge category: defName=" + SafeDefName(subject) +
                    ", knowledgeCategory=" + knowledgeCategory +
                    ", anomalyKnowledge=" + anomalyKnowledge.ToString("0.###"));
                return true;
            }

            DebugLog(
                "Greater subject by knowledge category: defName=" + SafeDefName(subject) +
                ", knowledgeCategory=" + (string.IsNullOrEmpty(knowledgeCategory) ? "null" : knowledgeCategory) +
                ", anomalyKnowledge=" + anomalyKnowledge.ToString("0.###"));
            return false;
        }

        /// <summary>
        /// Returns the ToString of the knowledgeCategory member on the first studiable comp that
        /// has a non-null value, or null when there is none.
        /// </summary>
        private string GetKnowledgeCategory(Thing subject)
        {
            if (subject == null)
            {
                return null;
            }

            ThingWithComps thingWithComps = subject as ThingWithComps;
            if (thingWithComps == null || thingWithComps.AllComps == null)
            {
                return null;
            }

            for (int i = 0; i < thingWithComps.AllComps.Count; i++)
            {
                ThingComp comp = thingWithComps.AllComps[i];
                if (comp == null || comp.props == null)
                {
                    continue;
                }

                if (!IsStudiableComp(comp))
                {
                    continue;
                }

                // Read by member name through reflection, so any props type that has a field or
                // property called knowledgeCategory is accepted.
                object value = TryReadMember(comp.props, "knowledgeCategory");
                if (value != null)
                {
                    return value.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the largest anomalyKnowledge found across all studiable comps.
        /// </summary>
        private float GetAnomalyKnowledge(Thing subject)
        {
            if (subject == null)
            {
                return 0f;
            }

            ThingWithComps thingWithComps = subject as ThingWithComps;
            if (thingWithComps == null || thingWithComps.AllComps == null)
            {
                return 0f;
            }

            // Starting at 0 means negative values, and comps that lack the member, all come out as
            // 0.
            float biggestValue = 0f;

            for (int i = 0; i < thingWithComps.AllComps.Count; i++)
            {
                ThingComp comp = thingWithComps.AllComps[i];
                if (comp == null || comp.props == null)
                {
                    continue;
                }

                if (!IsStudiableComp(comp))
                {
                    continue;
                }

                float currentValue = TryReadFloatMember(comp.props, "anomalyKnowledge");
                if (currentValue > biggestValue)
                {
                    biggestValue = currentValue;
                }
            }

            return biggestValue;
        }

        /// <summary>
        /// A comp counts as studiable when its type name or its props type name contains
        /// "Studiable" in any letter case.
        /// </summary>
        private bool IsStudiableComp(ThingComp comp)
        {
            if (comp == null)
            {
                return false;
            }

            string compTypeName = comp.GetType().Name;
            if (ContainsIgnoreCase(compTypeName, "Studiable"))
            {
                return true;
            }

            if (comp.props != null)
            {
                string propsTypeName = comp.props.GetType().Name;
                if (ContainsIgnoreCase(propsTypeName, "Studiable"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fields are tried before properties, with public and non-public instance members searched
        /// from the runtime type upward.
        /// </summary>
        private object TryReadMember(object obj, string memberName)
        {
            if (obj == null)
            {
                return null;
            }

            Type type = obj.GetType();

            // The hierarchy is walked by hand because Type.GetField does not return private fields
            // that are declared on base types.
            FieldInfo field = FindFieldInHierarchy(type, memberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field != null)
            {
                return field.GetValue(obj);
            }

            PropertyInfo property = FindPropertyInHierarchy(type, memberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (property != null)
            {
                return property.GetValue(obj, null);
            }

            return null;
        }

        /// <summary>
        /// Only boxed float and int convert; every other type, including double, and a missing
        /// member give 0.
        /// </summary>
        private float TryReadFloatMember(object obj, string memberName)
        {
            object value = TryReadMember(obj, memberName);

            if (value is float)
            {
                return (float)value;
            }

            if (value is int)
            {
                return (int)value;
            }

            return 0f;
        }

        /// <summary>
        /// Returns on the first hit: first comp type names, then category defNames, then substrings
        /// of the subject's own defName.
        /// </summary>
        private bool IsAnomalyLikeThing(Thing subject)
        {
            if (subject == null || subject.def == null)
            {
                return false;
            }

            if (HasCompWithName(subject, "CompStudiable"))
            {
                return true;
            }

            if (HasCompWithName(subject, "CompHoldingPlatformTarget"))
            {
                return true;
            }

            if (HasCompWithName(subject, "CompEntityHolder"))
            {
                return true;
            }

            // A category whose defName contains "Anomaly" or "Entity" qualifies the subject.
            if (subject.def.thingCategories != null)
            {
                for (int i = 0; i < subject.def.thingCategories.Count; i++)
                {
                    ThingCategoryDef category = subject.def.thingCategories[i];
                    if (category == null)
                    {
                        continue;
                    }

                    string categoryDefName = category.defName ?? string.Empty;
                    if (ContainsIgnoreCase(categoryDefName, "Anomaly"))
                    {
                        return true;
                    }

                    if (ContainsIgnoreCase(categoryDefName, "Entity"))
                    {
                        return true;
                    }
                }
            }

            // The match is by substring, so any defName containing one of these words, such as a
            // name with "Horror" in it, qualifies.
            string defName = subject.def.defName ?? string.Empty;
            if (ContainsIgnoreCase(defName, "Anomaly"))
            {
                return true;
            }

            if (ContainsIgnoreCase(defName, "Entity"))
            {
                return true;
            }

            if (ContainsIgnoreCase(defName, "Fleshmass"))
            {
                return true;
            }

            if (ContainsIgnoreCase(defName, "Revenant"))
            {
                return true;
            }

            if (ContainsIgnoreCase(defName, "Nociosphere"))
            {
                return true;
            }

            if (ContainsIgnoreCase(defName, "Chimera"))
            {
                return true;
            }

            if (ContainsIgnoreCase(defName, "Horror"))
            {
                return true;
            }

            if (ContainsIgnoreCase(defName, "Devourer"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Matches a case-insensitive substring against both the comp type name and its props type
        /// name; for example "CompStudiable" also matches longer names that contain it.
        /// </summary>
        private bool HasCompWithName(Thing subject, string compTypeNamePart)
        {
            ThingWithComps thingWithComps = subject as ThingWithComps;
            if (thingWithComps == null || thingWithComps.AllComps == null)
            {
                return false;
            }

            for (int i = 0; i < thingWithComps.AllComps.Count; i++)
            {
                ThingComp comp = thingWithComps.AllComps[i];
                if (comp == null)
                {
                    continue;
                }

                string compTypeName = comp.GetType().Name;
                if (ContainsIgnoreCase(compTypeName, compTypeNamePart))
                {
                    return true;
                }

                if (comp.props != null)
                {
                    string propsTypeName = comp.props.GetType().Name;
                    if (ContainsIgnoreCase(propsTypeName, compTypeNamePart))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Prefers the interaction cell when it is valid, inside the map and walkable, then the
        /// first walkable cell of the eight around the building, and finally the building's own
        /// position.
        /// </summary>
        private IntVec3 FindOutputCell()
        {
            IntVec3 interactionCell = InteractionCell;

            if (interactionCell.IsValid && interactionCell.InBounds(Map) && interactionCell.Walkable(Map))
            {
                return interactionCell;
            }

            foreach (IntVec3 adjacent in GenAdj.CellsAdjacent8Way(this))
            {
                if (adjacent.InBounds(Map) && adjacent.Walkable(Map))
                {
                    return adjacent;
                }
            }

            return Position;
        }

        /// <summary>
        /// Consumes one unit of the subject.
        /// </summary>
        private void DestroyOrConsumeSubject(Thing subject)
        {
            if (subject == null || subject.Destroyed)
            {
                return;
            }

            DebugLogThing("Consuming subject", subject);

            // A stack loses one unit and stays in the holder.
            if (subject.stackCount > 1)
            {
                subject.stackCount--;
            }
            else
            {
                // Vanish mode removes the subject without leaving a corpse or other leavings.
                subject.Destroy(DestroyMode.Vanish);
            }
        }

        /// <summary>
        /// Compares against the loaded def by name; when that def is missing the result is false
        /// instead of an error.
        /// </summary>
        private bool IsDef(ThingDef actual, string defName)
        {
            if (actual == null || string.IsNullOrEmpty(defName))
            {
                return false;
            }

            ThingDef expected = DefNamed(defName);
            return expected != null && actual == expected;
        }

        private ThingDef DefNamed(string defName)
        {
            if (string.IsNullOrEmpty(defName))
            {
                return null;
            }

            // GetNamedSilentFail returns null for an unknown name without logging an error.
            return DefDatabase<ThingDef>.GetNamedSilentFail(defName);
        }

        /// <summary>
        /// An empty or null text or search value never matches.
        /// </summary>
        private static bool ContainsIgnoreCase(string text, string value)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(value))
            {
                return false;
            }

            return text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Walks the base types in turn so that members declared further up the hierarchy are found
        /// as well.
        /// </summary>
        private static MethodInfo FindMethodInHierarchy(Type type, string name, BindingFlags flags)
        {
            while (type != null)
            {
                MethodInfo method = type.GetMethod(name, flags);
                if (method != null)
                {
                    return method;
                }

                type = type.BaseType;
            }

            return null;
        }

        private static FieldInfo FindFieldInHierarchy(Type type, string name, BindingFlags flags)
        {
            while (type != null)
            {
                FieldInfo field = type.GetField(name, flags);
                if (field != null)
                {
                    return field;
                }

                type = type.BaseType;
            }

            return null;
        }

        private static PropertyInfo FindPropertyInHierarchy(Type type, string name, BindingFlags flags)
        {
            while (type != null)
            {
                PropertyInfo property = type.GetProperty(name, flags);
                if (property != null)
                {
                    return property;
                }

                type = type.BaseType;
            }

            return null;
        }

        /// <summary>
        /// Formats the list as "defName xcount" entries joined by commas, for example
        /// "LANDALIO_RevenantCore x1, LANDALIO_LesserAberrantSubcore x1", or "none" when nothing is
        /// printable.
        /// </summary>
        private static string OutputListToDebugString(List<ThingDefCountClass> outputs)
        {
            if (outputs == null || outputs.Count == 0)
            {
                return "none";
            }

            List<string> parts = new List<string>();
            for (int i = 0; i < outputs.Count; i++)
            {
                ThingDefCountClass entry = outputs[i];
                if (entry == null || entry.thingDef == null)
                {
                    continue;
                }

                parts.Add(entry.thingDef.defName + " x" + entry.count);
            }

            if (parts.Count == 0)
            {
                return "none";
            }

            return string.Join(", ", parts.ToArray());
        }

        /// <summary>
        /// Always returns a string, using the text "null" in place of any missing thing, def or
        /// defName.
        /// </summary>
        private static string SafeDefName(Thing thing)
        {
            return thing != null && thing.def != null ? (thing.def.defName ?? "null") : "null";
        }

        private static string SafeDefName(ThingDef thingDef)
        {
            return thingDef != null ? (thingDef.defName ?? "null") : "null";
        }

        private static void DebugLogThing(string prefix, Thing thing)
        {
            if (!DebugLogging)
            {
                return;
            }

            LogThingAlways(prefix, thing);
        }

        /// <summary>
        /// Prints regardless of DebugLogging; it is the formatter DebugLogThing uses once the flag
        /// allows output.
        /// </summary>
        private static void LogThingAlways(string prefix, Thing thing)
        {
            if (thing == null)
            {
                Log.Message("[LANDALIO] " + prefix + ": null");
                return;
            }

            string label = thing.LabelCap.ToString();
            string defName = thing.def != null ? (thing.def.defName ?? "null") : "null";
            string typeName = thing.GetType().FullName ?? thing.GetType().Name;
            string position = thing.Spawned ? thing.Position.ToString() : "not spawned";

            Log.Message("[LANDALIO] " + prefix + ": label=" + label + ", defName=" + defName + ", type=" + typeName + ", pos=" + position);
        }

        private static void DebugLog(string message)
        {
            if (!DebugLogging)
            {
                return;
            }

            Log.Message("[LANDALIO] " + message);
        }

        /// <summary>
        /// Logs the held subject, its resolved outputs, its knowledge category and its anomaly
        /// knowledge without checking DebugLogging.
        /// </summary>
        private void DebugDumpHeldSubject()
        {
            Thing thing = GetHeldSubject();
            if (thing == null)
            {
                Log.Message("[LANDALIO] Current held subject: null");
                return;
            }

            LogThingAlways("Current held subject", thing);

            List<ThingDefCountClass> outputs = ResolveOutputDefs(thing);
            Log.Message("[LANDALIO] Current held subject outputs: subject=" + SafeDefName(thing) + " -> outputs=" + OutputListToDebugString(outputs));

            string knowledgeCategory = GetKnowledgeCategory(thing);
            float anomalyKnowledge = GetAnomalyKnowledge(thing);
            Log.Message("[LANDALIO] Current held subject knowledgeCategory=" + (string.IsNullOrEmpty(knowledgeCategory) ? "null" : knowledgeCategory) +
                        ", anomalyKnowledge=" + anomalyKnowledge.ToString("0.###"));
        }

        private void DebugResetProgress()
        {
            workDone = 0;
            Log.Message("[LANDALIO] Progress reset.");
        }

        /// <summary>
        /// Passes the base building's gizmos through unchanged and adds none of its own.
        /// </summary>
        public override IEnumerable<Gizmo> GetGizmos()
        {
            foreach (Gizmo gizmo in base.GetGizmos())
            {
                yield return gizmo;
            }
        }
    }
}
