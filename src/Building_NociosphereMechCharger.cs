/*
 * Runs a powered building that charges every colony mechanoid in a circle around it and turns the
 * energy it hands out into stored wastepacks. Every intervalTicks a pulse checks power and
 * container space, then scans the radius for mechs that are not yet full. It splits one day-scaled
 * charge budget evenly among them. Each charge adds to a fractional waste counter, and whole units
 * become wastepacks in the container comp. Once the container fills, a hauling flag is raised; the
 * work giver and job driver read that flag, take packs out through TakeStoredWastepacks, and the
 * flag clears when the container is empty.
 */
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;

namespace TaldeRia
{
    public class Building_NociosphereMechCharger : Building
    {
        /// <summary>
        /// Reused on every pulse and cleared before each scan, so a pulse never sees targets from
        /// an earlier one.
        /// </summary>
        private readonly List<Pawn> targets = new List<Pawn>();

        private CompPowerTrader powerComp;
        private CompThingContainer containerComp;

        /// <summary>
        /// Fractional wastepacks owed but not yet made; whole units are turned into packs and the
        /// remainder carries over, and it is saved with the building.
        /// </summary>
        private float wirelessWasteProgress;

        /// <summary>
        /// Results of the latest pulse, zeroed whenever a pulse is skipped for lack of power, a
        /// full container or no targets; lastTargetCount is what the inspect pane shows.
        /// </summary>
        private int lastTargetCount;
        private float lastChargePerPawn;

        private bool lastPowerOn;
        /// <summary>
        /// Latches true when the container fills and stays true until the container is emptied, so
        /// workers keep hauling after the first pack is removed rather than stopping at one below
        /// capacity.
        /// </summary>
        private bool wasteHaulingRequested;

        private const string LogPrefix = "[LANDALIO AnomalousMechanization:NociosphereMechCharger]";

        private CompProperties_NociosphereMechCharger NociosphereProps
        {
            get { return def.GetCompProperties<CompProperties_NociosphereMechCharger>(); }
        }

        /// <summary>
        /// Shared by all chargers and by the selection ring; the setting is clamped to at least 1
        /// cell, so a zero or negative value still covers the centre area.
        /// </summary>
        public static float ChargeRadius
        {
            get
            {
                return Mathf.Max(1f, LANDALIOMod.Settings.nociosphereChargeRadius);
            }
        }

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            powerComp = GetComp<CompPowerTrader>();
            containerComp = GetComp<CompThingContainer>();
            // A charger with no power comp counts as always powered, here and in every pulse.
            lastPowerOn = powerComp == null || powerComp.PowerOn;
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref wirelessWasteProgress, "wirelessWasteProgress", 0f);
            Scribe_Values.Look(ref lastTargetCount, "lastTargetCount", 0);
            Scribe_Values.Look(ref lastChargePerPawn, "lastChargePerPawn", 0f);
            Scribe_Values.Look(ref lastPowerOn, "lastPowerOn", true);
            Scribe_Values.Look(ref wasteHaulingRequested, "wasteHaulingRequested", false);
        }

        /// <summary>
        /// The comps are ticked on every tick, but charging runs only on hash-interval ticks, so
        /// chargers built together do not all pulse on the same tick.
        /// </summary>
        protected override void Tick()
        {
            TickCompsManually();

            CompProperties_NociosphereMechCharger p = NociosphereProps;
            if (p == null)
            {
                return;
            }

            if (!this.IsHashIntervalTick(p.intervalTicks))
            {
                return;
            }

            WirelessChargeTick(p);
        }

        private void TickCompsManually()
        {
            List<ThingComp> comps = AllComps;
            if (comps == null)
            {
                return;
            }

            for (int i = 0; i < comps.Count; i++)
            {
                comps[i].CompTick();
            }
        }

        /// <summary>
        /// Gives each pulse the order power, then space, then targets, then split. Example:
        /// baseChargePerDay 50, multiplier 1 and intervalTicks 250 give 50 × 250 / 60000 ≈ 0.208
        /// energy per pulse, or about 0.104 each for two mechs. The budget is divided by the number
        /// of mechs rather than given to each, so more mechs nearby means slower charging for each
        /// one.
        /// </summary>
        private void WirelessChargeTick(CompProperties_NociosphereMechCharger props)
        {
            if (Map == null)
            {
                return;
            }

            lastPowerOn = powerComp == null || powerComp.PowerOn;
            if (!lastPowerOn)
            {
                lastTargetCount = 0;
                lastChargePerPawn = 0f;
                return;
            }

            if (IsWasteContainerFull())
            {
                lastTargetCount = 0;
                lastChargePerPawn = 0f;
                DebugLog("Skip: waste container full. wastepacks=" + CurrentWastepackCount() + "/" + WastepackCapacity());
                return;
            }

            targets.Clear();
            FindTargetsInRadius(props, targets);
            lastTargetCount = targets.Count;

            if (targets.Count == 0)
            {
                lastChargePerPawn = 0f;
                return;
            }

            float chargePerDay = props.baseChargePerDay * LANDALIOMod.Settings.nociosphereChargeMultiplier;
            float totalCharge = chargePerDay * props.intervalTicks / GenDate.TicksPerDay;
            float chargePerPawn = totalCharge / targets.Count;
            lastChargePerPawn = chargePerPawn;

            DebugLog("Pulse targets=" + targets.Count + " chargePerPawn=" + chargePerPawn.ToString("0.######") + " wasteProgress=" + wirelessWasteProgress.ToString("0.###"));

            for (int i = 0; i < targets.Count; i++)
            {
                // The container can fill partway through the list; the mechs after that point get
                // nothing this pulse.
                if (IsWasteContainerFull())
                {
                    return;
                }

                TryChargePawn(targets[i], chargePerPawn);
            }
        }

        private void FindTargetsInRadius(CompProperties_NociosphereMechCharger props, List<Pawn> outTargets)
        {
            // The final argument includes the centre cell, so a mech standing on the charger's own
            // position is also found.
            foreach (IntVec3 cell in GenRadial.RadialCellsAround(Position, ChargeRadius, true))
            {
                if (!cell.InBounds(Map))
                {
                    continue;
                }

                List<Thing> things = cell.GetThingList(Map);
                for (int i = 0; i < things.Count; i++)
                {
                    Pawn pawn = things[i] as Pawn;
                    if (pawn != null && IsValidWirelessTarget(pawn))
                    {
                        outTargets.Add(pawn);
                    }
                }
            }
        }

        private bool IsValidWirelessTarget(Pawn pawn)
        {
            if (pawn == null || !pawn.Spawned || pawn.Dead || pawn.Map != Map)
            {
                return false;
            }

            if (pawn.RaceProps == null || !pawn.RaceProps.IsMechanoid)
            {
                return false;
            }

            if (!SafeIsColonyMech(pawn))
            {
                return false;
            }

            Need_MechEnergy need = pawn.needs?.TryGetNeed<Need_MechEnergy>();
            if (need == null)
            {
                return false;
            }

            // The small tolerance skips mechs that are full apart from float error, so they
            // neither take budget nor add waste.
            return need.CurLevel < need.MaxLevel - 0.0001f;
        }

        /// <summary>
        /// Charges up to the mech's maximum and turns the gain into waste progress in proportion to
        /// the share of a full recharge. Example: MaxLevel 100, gain 10, WastepacksPerRecharge 5
        /// and waste multiplier 1 give 0.1 × 5 = 0.5 progress; a second identical charge reaches
        /// 1.0 and makes one pack.
        /// </summary>
        private void TryChargePawn(Pawn pawn, float chargeAmount)
        {
            Need_MechEnergy need = pawn.needs?.TryGetNeed<Need_MechEnergy>();
            if (need == null)
            {
                return;
            }

            float before = need.CurLevel;
            float desired = Mathf.Min(need.MaxLevel, before + chargeAmount);
            float actualCharge = desired - before;
            if (actualCharge <= 0f)
            {
                return;
            }

            need.CurLevel = desired;
            // The gain is measured from the level actually stored after assignment, not from the
            // requested amount.
            float actualGain = need.CurLevel - before;

            float pawnWasteRate = 0f;
            try
            {
                pawnWasteRate = pawn.GetStatValue(StatDefOf.WastepacksPerRecharge);
            }
            catch
            {
                pawnWasteRate = 0f;
            }

            float fractionGained = need.MaxLevel <= 0f ? 0f : actualGain / need.MaxLevel;
            float wasteGained = fractionGained * pawnWasteRate * LANDALIOMod.Settings.nociosphereWasteMultiplier;
            wirelessWasteProgress += wasteGained;

            DebugLog("Charged " + pawn.LabelShortCap + ": " + before.ToString("0.###") + "->" + need.CurLevel.ToString("0.###") + ", waste+=" + wasteGained.ToString("0.###") + ", progress=" + wirelessWasteProgress.ToString("0.###"));

            GenerateWastepacksFromProgress();
        }

        /// <summary>
        /// The remainder stays below 1 unless the container fills or an add fails; in those cases
        /// the unspent progress is kept for later pulses.
        /// </summary>
        private void GenerateWastepacksFromProgress()
        {
            while (wirelessWasteProgress >= 1f && !IsWasteContainerFull())
            {
                if (!TryGenerateWastepack())
                {
                    break;
                }

                wirelessWasteProgress -= 1f;
            }

            // Checked even when no pack was made this call, so a container found full always
            // raises the hauling request.
            if (IsWasteContainerFull())
            {
                wasteHaulingRequested = true;
            }
        }

        private bool TryGenerateWastepack()
        {
            if (containerComp == null || containerComp.innerContainer == null || IsWasteContainerFull())
            {
                return false;
            }

            Thing wastepack = ThingMaker.MakeThing(ThingDefOf.Wastepack);
            wastepack.stackCount = 1;

            bool added = containerComp.innerContainer.TryAdd(wastepack, true);
            DebugLog("Wastepack add: added=" + added + " stored=" + CurrentWastepackCount() + "/" + WastepackCapacity());
            return added;
        }

        public bool ReadyForHauling()
        {
            return wasteHaulingRequested && CurrentWastepackCount() > 0;
        }

        public bool HasStoredWastepacks()
        {
            return CurrentWastepackCount() > 0;
        }

        /// <summary>
        /// Takes at most maxCount from the first wastepack stack found, so one call can leave packs
        /// in other stacks for a later trip. The request flag is cleared only once nothing is left.
        /// </summary>
        public Thing TakeStoredWastepacks(int maxCount)
        {
            if (containerComp == null || containerComp.innerContainer == null)
            {
                return null;
            }

            for (int i = 0; i < containerComp.innerContainer.Count; i++)
            {
                Thing thing = containerComp.innerContainer[i];
                if (thing != null && thing.def == ThingDefOf.Wastepack && thing.stackCount > 0)
                {
                    int toRemove = Mathf.Min(maxCount, thing.stackCount);
                    Thing split = thing.SplitOff(toRemove);

                    if (CurrentWastepackCount() <= 0)
                    {
                        wasteHaulingRequested = false;
                    }

                    return split;
                }
            }

            // Reached when no wastepack stack exists, so an empty container also clears the
            // request.
            wasteHaulingRequested = false;
            return null;
        }

        private bool IsWasteContainerFull()
        {
            int cap = WastepackCapacity();
            // A capacity of zero or less is treated as unlimited and never reports full.
            if (cap <= 0)
            {
                return false;
            }

            return CurrentWastepackCount() >= cap;
        }

        private int CurrentWastepackCount()
        {
            if (containerComp == null || containerComp.innerContainer == null)
            {
                return 0;
            }

            int total = 0;
            for (int i = 0; i < containerComp.innerContainer.Count; i++)
            {
                Thing thing = containerComp.innerContainer[i];
                if (thing != null && thing.def == ThingDefOf.Wastepack)
                {
                    total += thing.stackCount;
                }
            }

            return total;
        }

        private int WastepackCapacity()
        {
            if (containerComp != null && containerComp.Props != null)
            {
                return containerComp.Props.stackLimit;
            }

            // Used only when there is no container comp; in that case the count is always 0, so
            // the fallback matters only for the inspect percentage.
            return 15;
        }

        public override void DrawExtraSelectionOverlays()
        {
            base.DrawExtraSelectionOverlays();

            CompProperties_NociosphereMechCharger props = NociosphereProps;
            if (props != null && Map != null)
            {
                GenDraw.DrawRadiusRing(Position, ChargeRadius);
            }
        }

        public override string GetInspectString()
        {
            List<string> lines = new List<string>();

            string baseInspect = base.GetInspectString();
            if (!baseInspect.NullOrEmpty())
            {
                lines.Add(baseInspect);
            }

            if (powerComp != null)
            {
                lines.Add(powerComp.PowerOn ? "LANDALIO_NociosphereCharger_PowerConnected".Translate().ToString() : "LANDALIO_NociosphereCharger_NoPower".Translate().ToString());
            }

            // Counts the pending fraction as well as whole packs. Example: 6 packs plus 0.5
            // progress with capacity 15 shows 6.5 / 15 × 100 = 43.3%.
            float wastePercent = (CurrentWastepackCount() + wirelessWasteProgress) / WastepackCapacity() * 100f;
            lines.Add("LANDALIO_NociosphereCharger_InspectWasteCompact".Translate(wastePercent.ToString("0.#")));

            CompProperties_NociosphereMechCharger props = NociosphereProps;
            if (props != null)
            {
                lines.Add("LANDALIO_NociosphereCharger_InspectTargets".Translate(lastTargetCount.ToString()));
            }

            return string.Join("\n", lines);
        }

        /// <summary>
        /// Any exception from the colony-mech check excludes that pawn from charging instead of
        /// stopping the pulse.
        /// </summary>
        private bool SafeIsColonyMech(Pawn pawn)
        {
            try
            {
                return pawn.IsColonyMech;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes only when debugLogging is set in the def's comp properties, so the strings built
        /// for logging are still assembled on every call.
        /// </summary>
        private void DebugLog(string message)
        {
            CompProperties_NociosphereMechCharger props = NociosphereProps;
            if (props != null && props.debugLogging)
            {
                Log.Message(LogPrefix + " " + message);
            }
        }
    }
}
