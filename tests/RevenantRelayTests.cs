/*
 * Checks that a revenant relay adds bandwidth to the mechanitor it is tuned to while powered,
 * counting relays on every map. It also checks that removing power takes that bandwidth back.
 */
using RimWorld;
using Verse;
using Xunit;

namespace TaldeRia.Tests
{
    public class RevenantRelayTests
    {
        private static Pawn Mechanitor(Map map, int x)
        {
            Pawn pawn = World.Spawn<Pawn>(map, "Human", x, 10);
            pawn.mechanitor = new Pawn_MechanitorTracker(pawn);
            return pawn;
        }

        private static Building Relay(Map map, int x, Pawn tunedTo)
        {
            Building relay = World.Spawn<Building>(map, "LANDALIO_RevenantRelay", x, 5);
            relay.GetComp<CompBandNode>().TuneTo(tunedTo);
            return relay;
        }

        [Fact]
        public void EachPoweredRelayTunedToTheMechanitorOnAnyMapAddsTwoBandwidth()
        {
            Map map = World.NewMap();
            Pawn mechanitor = Mechanitor(map, 10);
            Pawn other = Mechanitor(map, 12);
            Building first = Relay(map, 5, mechanitor);
            // The second relay sits on a separate 10 by 10 map and still counts for the same
            // mechanitor.
            Building second = Relay(new Map(10, 10), 5, mechanitor);
            Relay(map, 7, other);
            World.Tick(1);

            Assert.Equal(4, mechanitor.mechanitor.TotalBandwidth);
            Assert.Equal(2, other.mechanitor.TotalBandwidth);

            first.GetComp<CompPowerTrader>().PowerOn = false;
            // Power changes are checked after 60 ticks. Each unpowered relay takes away two
            // bandwidth, down to zero, and no condition is left on the mechanitor.
            World.Tick(60);
            Assert.Equal(2, mechanitor.mechanitor.TotalBandwidth);

            second.GetComp<CompPowerTrader>().PowerOn = false;
            World.Tick(60);
            Assert.Equal(0, mechanitor.mechanitor.TotalBandwidth);
            Assert.Empty(mechanitor.health.hediffSet.hediffs);
        }
    }
}
