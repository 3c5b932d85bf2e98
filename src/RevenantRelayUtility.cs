/*
 * Counts the relays that grant a given pawn bandwidth, searching every open map, not only the
 * pawn's own. A relay counts only if it is a colonist building of the relay def and not destroyed,
 * its band node is tuned to exactly this pawn, and its power comp is on. A missing def or a null
 * pawn gives 0. The hediff rechecks this every 60 ticks.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace TaldeRia
{
    public static class RevenantRelayUtility
    {
        private const string RevenantRelayDefName = "LANDALIO_RevenantRelay";

        public static int CountPoweredTunedRelays(Pawn pawn)
        {
            if (pawn == null)
            {
                return 0;
            }

            // Looked up by name without error, so when the def is absent the count is simply 0
            // instead of logging an error.
            ThingDef relayDef = DefDatabase<ThingDef>.GetNamedSilentFail(RevenantRelayDefName);
            if (relayDef == null)
            {
                return 0;
            }

            int count = 0;

            List<Map> maps = Find.Maps;
            for (int i = 0; i < maps.Count; i++)
            {
                Map map = maps[i];
                if (map == null || map.listerBuildings == null)
                {
                    continue;
                }

                foreach (Building relay in map.listerBuildings.AllBuildingsColonistOfDef(relayDef))
                {
                    if (relay == null || relay.Destroyed)
                    {
                        continue;
                    }

                    CompBandNode bandNode = relay.TryGetComp<CompBandNode>();
                    // Relays with no band node, or tuned to another pawn or to no one, are
                    // ignored.
                    if (bandNode == null || bandNode.tunedTo != pawn)
                    {
                        continue;
                    }

                    CompPowerTrader powerTrader = relay.TryGetComp<CompPowerTrader>();
                    // A relay with no power comp is skipped, not treated as always powered.
                    if (powerTrader == null || !powerTrader.PowerOn)
                    {
                        continue;
                    }

                    count++;
                }
            }

            return count;
        }
    }
}
