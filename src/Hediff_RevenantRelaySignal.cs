/*
 * Gives a mechanitor extra mech bandwidth, 2 per powered relay tuned to them. The count comes from
 * RevenantRelayUtility when the hediff is added and again every 60 ticks. When the count changes,
 * the cached stage is dropped and the mechanitor is told to recompute bandwidth. The stage is
 * rebuilt lazily with a bandwidth offset of count × 2; for example 3 relays give +6. A count of
 * zero marks the hediff for removal.
 */
using Verse;
using RimWorld;
using System.Collections.Generic;

namespace TaldeRia
{
    public class Hediff_RevenantRelaySignal : Hediff
    {
        private const int CheckIntervalTicks = 60;
        private const int BandwidthPerRelay = 2;

        private int cachedTunedRelayCount;
        /// <summary>
        /// Not saved; after loading it is rebuilt on first read from the saved relay count.
        /// </summary>
        private HediffStage curStage;

        public int TunedRelayCount => cachedTunedRelayCount;

        public int AdditionalBandwidth => cachedTunedRelayCount * BandwidthPerRelay;

        public override bool ShouldRemove => cachedTunedRelayCount == 0;

        public override HediffStage CurStage
        {
            get
            {
                // With no bandwidth to add, this returns null, which means no stat offsets at all.
                if (curStage == null && AdditionalBandwidth > 0)
                {
                    StatModifier mod = new StatModifier
                    {
                        stat = StatDefOf.MechBandwidth,
                        value = AdditionalBandwidth
                    };

                    curStage = new HediffStage
                    {
                        statOffsets = new List<StatModifier> { mod }
                    };
                }

                return curStage;
            }
        }

        public override void PostTickInterval(int delta)
        {
            base.PostTickInterval(delta);

            if (pawn.IsHashIntervalTick(CheckIntervalTicks, delta))
            {
                RecacheRevenantRelays();
            }
        }

        public override void PostAdd(DamageInfo? dinfo)
        {
            base.PostAdd(dinfo);
            RecacheRevenantRelays();
        }

        public void RecacheRevenantRelays()
        {
            int oldTunedRelayCount = cachedTunedRelayCount;

            cachedTunedRelayCount = RevenantRelayUtility.CountPoweredTunedRelays(pawn);

            if (oldTunedRelayCount != cachedTunedRelayCount)
            {
                curStage = null;
                // Without this notice the mechanitor's bandwidth would keep its old value until
                // something else made it recompute.
                pawn.mechanitor?.Notify_BandwidthChanged();
            }
        }

        public override void ExposeData()
        {
            base.ExposeData();
            // Saving the count lets the bandwidth apply right after loading, before the first
            // 60-tick recheck, and keeps ShouldRemove from firing at once.
            Scribe_Values.Look(ref cachedTunedRelayCount, "cachedTunedRelayCount");
        }
    }
}
