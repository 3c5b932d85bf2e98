/*
 * Checks the anomalous ripscanner, which turns a held entity into products once a work amount from
 * the settings is done, making progress only while powered. Each test loads one subject with the
 * work set to 500, then reads the progress text, the products on the map and the held container.
 */
using RimWorld;
using Verse;
using Xunit;

namespace TaldeRia.Tests
{
    public class RipscannerTests
    {
        private static Building_AnomalousRipscanner ScannerHolding(Map map, string subjectDefName)
        {
            // Set inside the helper, after NewMap, so it survives that reset. At 500 work, 250
            // powered ticks read as 50%.
            LANDALIOMod.Settings.ripscannerWorkAmount = 500;
            Building_AnomalousRipscanner scanner = World.Spawn<Building_AnomalousRipscanner>(map, "LANDALIO_AnomalousRipscanner", 5, 5);
            scanner.GetDirectlyHeldThings().TryAdd(ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed(subjectDefName)));
            return scanner;
        }

        [Fact]
        public void PoweredScannerTurnsHeldRevenantIntoItsCoreAndLesserSubcore()
        {
            Map map = World.NewMap();
            Building_AnomalousRipscanner scanner = ScannerHolding(map, "Revenant");

            // After the full 500 ticks the revenant becomes one core and one lesser subcore. The
            // container empties, a message is sent and the scanner reports that it has no subject.
            World.Tick(250);
            Assert.Equal("Ripscan progress: 50%", scanner.GetInspectString());
            World.Tick(250);

            Assert.Equal(1, World.Count(map, "LANDALIO_RevenantCore"));
            Assert.Equal(1, World.Count(map, "LANDALIO_LesserAberrantSubcore"));
            Assert.Equal(0, scanner.GetDirectlyHeldThings().Count);
            Assert.Equal("The anomalous ripscanner has finished a ripscan.", Messages.received[Messages.received.Count - 1]);
            Assert.Equal("No subject to ripscan.", scanner.GetInspectString());
        }

        [Fact]
        public void UnmappedEntityWithoutBasicCategoryGivesTwoGreaterSubcores()
        {
            Map map = World.NewMap();
            ScannerHolding(map, "LANDALIO_Horrorclaw");
            // A horrorclaw gives two greater subcores and no lesser ones.
            World.Tick(500);

            Assert.Equal(2, World.Count(map, "LANDALIO_GreaterAberrantSubcore"));
            Assert.Equal(0, World.Count(map, "LANDALIO_LesserAberrantSubcore"));
        }

        [Theory]
        [InlineData("Human")]
        [InlineData("GoldenCube")]
        [InlineData("LANDALIO_RevenantCore")]
        public void RefusedSubjectsAreNeitherScannedNorConsumed(string defName)
        {
            Map map = World.NewMap();
            Building_AnomalousRipscanner scanner = ScannerHolding(map, defName);
            World.Tick(1000);

            Assert.Equal("No subject to ripscan.", scanner.GetInspectString());
            Assert.Equal(1, scanner.GetDirectlyHeldThings().Count);
        }

        [Fact]
        public void UnpoweredScannerMakesNoProgressButKeepsShowingIt()
        {
            Map map = World.NewMap();
            Building_AnomalousRipscanner scanner = ScannerHolding(map, "Revenant");
            World.Tick(250);
            // Progress already made is kept and still shown as 50% with power off, and no product
            // appears.
            scanner.GetComp<CompPowerTrader>().PowerOn = false;
            World.Tick(1000);

            Assert.Equal("Ripscan progress: 50%", scanner.GetInspectString());
            Assert.Equal(0, World.Count(map, "LANDALIO_RevenantCore"));
        }
    }
}
