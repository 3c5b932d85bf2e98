using RimWorld;
using Verse;
using Xunit;

namespace TaldeRia.Tests
{
    public class AtomizerAndRechargerTests
    {
        /// <summary>
        /// Puts one wastepack stack of two into the atomizer's container, so one finished cycle
        /// shows up as the stack dropping from 2 to 1.
        /// </summary>
        private static CompAtomizer AtomizerWithTwoPacks(Map map, string defName)
        {
            CompAtomizer atomizer = World.Spawn<Building>(map, defName, 5, 5).GetComp<CompAtomizer>();
            Thing waste = ThingMaker.MakeThing(ThingDefOf.Wastepack);
            waste.stackCount = 2;
            atomizer.innerContainer.TryAdd(waste);
            return atomizer;
        }

        [Fact]
        public void DevourerAtomizerTakesItsTimeAndBioferriteFromSettings()
        {
            Map map = World.NewMap();
            LANDALIOMod.Settings.devourerAtomizeTicks = 50;
            LANDALIOMod.Settings.bioferritePerWastepack = 3;
            CompAtomizer atomizer = AtomizerWithTwoPacks(map, "LANDALIO_DevourerAtomizer");
            // Fifty ticks at fifty ticks per cycle give exactly one cycle: one pack is used and 3
            // bioferrite are made.
            World.Tick(50);

            Assert.Equal(50, atomizer.TicksPerAtomize);
            Assert.Equal(3, World.Count(map, "Bioferrite"));
            Assert.Equal(1, atomizer.innerContainer[0].stackCount);
        }

        [Fact]
        public void OtherAtomizersKeepTheirTimeAndMakeNoBioferrite()
        {
            Map map = World.NewMap();
            CompAtomizer atomizer = AtomizerWithTwoPacks(map, "Atomizer");
            // Thirty thousand ticks is the plain atomizer's cycle length here, and
            // devourerAtomizeTicks does not change it, so one pack is used and nothing else
            // appears.
            World.Tick(30000);

            Assert.Equal(30000, atomizer.TicksPerAtomize);
            Assert.Equal(1, atomizer.innerContainer[0].stackCount);
            Assert.Equal(0, World.Count(map, "Bioferrite"));
        }

        /// <summary>
        /// With 0 per pack nothing is made and no stacks exist. With 120 the test expects the
        /// amount to land as two separate things rather than one oversized stack.
        /// </summary>
        [Theory]
        [InlineData(0, 0)]
        [InlineData(120, 2)]
        public void BioferriteIsSplitIntoFullStacksOrSwitchedOff(int perWastepack, int stacks)
        {
            Map map = World.NewMap();
            LANDALIOMod.Settings.devourerAtomizeTicks = 1;
            LANDALIOMod.Settings.bioferritePerWastepack = perWastepack;
            AtomizerWithTwoPacks(map, "LANDALIO_DevourerAtomizer");
            // One tick at one tick per cycle consumes a single pack.
            World.Tick(1);

            Assert.Equal(perWastepack, World.Count(map, "Bioferrite"));
            Assert.Equal(stacks, System.Linq.Enumerable.Count(map.AllThings, t => t.def.defName == "Bioferrite"));
        }

        [Fact]
        public void OutputTopsUpAStackAlreadyAtTheDropCellWithoutMakingMore()
        {
            Map map = World.NewMap();
            LANDALIOMod.Settings.devourerAtomizeTicks = 1;
            LANDALIOMod.Settings.bioferritePerWastepack = 3;
            LANDALIOMod.Settings.fleshChargerWasteMultiplier = 2f;
            AtomizerWithTwoPacks(map, "LANDALIO_DevourerAtomizer");
            // The mech starts nearly full, so the charger produces its output within the 20 ticks.
            MechCharging(World.Spawn<Building_MechCharger>(map, "LANDALIO_FleshRecharger", 20, 5), 99.99f);
            // Pre-placed stacks sit on the cells where output is expected: 74 bioferrite beside
            // the atomizer and 10 twisted meat beside the charger.
            World.Spawn<Thing>(map, "Bioferrite", 5, 4).stackCount = 74;
            World.Spawn<Thing>(map, "Meat_Twisted", 20, 4).stackCount = 10;

            // Ticking runs on a task with a five second wait, so a placement that never ends fails
            // the test instead of hanging the run. Both packs are used, giving 74 + 2 × 3 = 80
            // bioferrite, and the multiplier of 2 adds 2 meat to the 10 already there.
            Assert.True(System.Threading.Tasks.Task.Run(() => World.Tick(20)).Wait(5000), "placing the output did not finish");
            Assert.Equal(80, World.Count(map, "Bioferrite"));
            Assert.Equal(12, World.Count(map, "Meat_Twisted"));
        }

        /// <summary>
        /// Spawns a mechimera at (6, 5), sets its energy and starts charging it, then returns the
        /// pawn so the test can read its energy later.
        /// </summary>
        private static Pawn MechCharging(Building_MechCharger charger, float energy)
        {
            Pawn mech = World.Spawn<Pawn>(charger.Map, "LANDALIO_Mechimera", 6, 5);
            mech.needs.energy.CurLevel = energy;
            charger.StartCharging(mech);
            return mech;
        }

        [Theory]
        [InlineData("LANDALIO_FleshRecharger")]
        [InlineData("LANDALIO_LargeFleshRecharger")]
        public void FleshRechargerShowsAndMakesTwistedMeatInsteadOfWaste(string defName)
        {
            Map map = World.NewMap();
            LANDALIOMod.Settings.fleshChargerWasteMultiplier = 2f;
            Building_MechCharger charger = World.Spawn<Building_MechCharger>(map, defName, 5, 5);
            MechCharging(charger, 99.99f);

            // Before any tick the inspect string shows twisted meat at 0% where a waste level
            // would be. After charging, a multiplier of 2 gives 2 meat and no wastepack.
            Assert.Equal("Twisted meat: 0%", charger.GetInspectString());
            World.Tick(20);
            Assert.Equal(2, World.Count(map, "Meat_Twisted"));
            Assert.Equal(0, World.Count(map, "Wastepack"));
        }

        [Fact]
        public void FleshRechargerChargeIsScaledButPlainChargersAreNot()
        {
            Map map = World.NewMap();
            LANDALIOMod.Settings.fleshChargerChargeMultiplier = 3f;
            Pawn fleshCharged = MechCharging(World.Spawn<Building_MechCharger>(map, "LANDALIO_FleshRecharger", 5, 5), 50f);
            Pawn plainCharged = MechCharging(World.Spawn<Building_MechCharger>(map, "MechCharger", 10, 5), 50f);
            World.Tick(1);

            // A plain charger adds 4/4800 per tick here. The flesh charger's multiplier of 3
            // triples that, giving 50 + 12/4800.
            Assert.Equal(50f + 3f * 4f / 4800f, fleshCharged.needs.energy.CurLevel, 5);
            Assert.Equal(50f + 4f / 4800f, plainCharged.needs.energy.CurLevel, 5);
        }

        [Fact]
        public void ZeroWasteMultiplierMakesNothingWhilePlainChargersMakeWastepacks()
        {
            Map map = World.NewMap();
            LANDALIOMod.Settings.fleshChargerWasteMultiplier = 0f;
            MechCharging(World.Spawn<Building_MechCharger>(map, "LANDALIO_FleshRecharger", 5, 5), 99.99f);
            Building_MechCharger plain = World.Spawn<Building_MechCharger>(map, "MechCharger", 20, 5);
            MechCharging(plain, 99.99f);
            World.Tick(20);

            Assert.Equal(0, World.Count(map, "Meat_Twisted"));
            // With a multiplier of 0 the flesh charger gives no meat. The plain charger makes its
            // one wastepack, and its waste level reads 0% again.
            Assert.Equal(1, World.Count(map, "Wastepack"));
            Assert.Equal("WasteLevel: 0%", plain.GetInspectString());
        }
    }
}
