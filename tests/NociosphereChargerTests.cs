/*
 * Checks the nociosphere charger, which pulses charge to nearby colony mechs while powered and
 * fills with wastepacks that a colonist hauls out. Tests tick in 250-tick steps, one pulse each,
 * then read mech energy, inspect text and hauling jobs. A helper runs one pulse with a high charge
 * multiplier to fill the charger to a chosen level before the real checks.
 */
using RimWorld;
using Verse;
using Xunit;

namespace TaldeRia.Tests
{
    public class NociosphereChargerTests
    {
        private static Pawn Mech(Map map, int x, int z)
        {
            // Mechs start at energy 10, so any charge shows as a rise.
            Pawn mech = World.Spawn<Pawn>(map, "LANDALIO_Mechimera", x, z);
            mech.needs.energy.CurLevel = 10f;
            return mech;
        }

        /// <summary>One pulse with a charge multiplier of 100 makes about 5.2 × wasteMultiplier packs.</summary>
        private static Building_NociosphereMechCharger ChargerAfterOnePulse(Map map, float wasteMultiplier)
        {
            LANDALIOMod.Settings.nociosphereChargeMultiplier = 100f;
            LANDALIOMod.Settings.nociosphereWasteMultiplier = wasteMultiplier;
            Building_NociosphereMechCharger charger = World.Spawn<Building_NociosphereMechCharger>(map, "LANDALIO_NociosphereMechCharger", 20, 20);
            Pawn mech = Mech(map, 22, 20);
            World.Tick(250);
            // Topping up the first mech keeps it out of later checks, which expect no mech in
            // range.
            mech.needs.energy.CurLevel = 100f;
            return charger;
        }

        [Fact]
        public void PulseSplitsTheDailyChargeAmongColonyMechsInRadius()
        {
            Map map = World.NewMap();
            Building_NociosphereMechCharger charger = World.Spawn<Building_NociosphereMechCharger>(map, "LANDALIO_NociosphereMechCharger", 20, 20);
            Pawn near = Mech(map, 22, 20);
            Pawn alsoNear = Mech(map, 20, 23);
            Pawn far = Mech(map, 29, 20);
            World.Tick(250);

            // The daily 50 energy spread over 60000 ticks gives 50 × 250 / 60000 per pulse. That
            // amount is halved between the two mechs in range, while the mech nine cells away is
            // out of range and stays at 10.
            Assert.Equal(10f + 50f * 250f / 60000f / 2f, near.needs.energy.CurLevel, 4);
            Assert.Equal(near.needs.energy.CurLevel, alsoNear.needs.energy.CurLevel);
            Assert.Equal(10f, far.needs.energy.CurLevel);
            Assert.Equal("Power connected\nWaste: 0.1%\nMechs in range: 2", charger.GetInspectString());
        }

        [Fact]
        public void FullContainerRequestsHaulingAndStopsCharging()
        {
            Map map = World.NewMap();
            // A waste multiplier of 15 fills the charger in one pulse, so it asks to be hauled and
            // stops charging. A new mech in range gets nothing and is not counted.
            Building_NociosphereMechCharger charger = ChargerAfterOnePulse(map, 15f);
            Assert.True(charger.ReadyForHauling());

            Pawn mech = Mech(map, 21, 21);
            World.Tick(250);
            Assert.Equal(10f, mech.needs.energy.CurLevel);
            Assert.EndsWith("Mechs in range: 0", charger.GetInspectString());
        }

        [Fact]
        public void UnpoweredChargerGivesNoCharge()
        {
            Map map = World.NewMap();
            Building_NociosphereMechCharger charger = World.Spawn<Building_NociosphereMechCharger>(map, "LANDALIO_NociosphereMechCharger", 20, 20);
            // Power goes off before the first pulse, so no charge is given and the inspect string
            // starts with the power state.
            charger.GetComp<CompPowerTrader>().PowerOn = false;
            Pawn mech = Mech(map, 21, 20);
            World.Tick(250);

            Assert.Equal(10f, mech.needs.energy.CurLevel);
            Assert.StartsWith("No power", charger.GetInspectString());
        }

        [Fact]
        public void ColonistEmptiesFullChargerIntoTheStockpile()
        {
            Map map = World.NewMap();
            Building_NociosphereMechCharger charger = ChargerAfterOnePulse(map, 15f);
            Pawn hauler = World.Spawn<Pawn>(map, "Human", 30, 30);
            // Three storage cells give room for the output. Each loop pass starts a job, ticks 100
            // and expects the job to have succeeded.
            map.storageCells.AddRange(new[] { new IntVec3(35, 0, 35), new IntVec3(36, 0, 35), new IntVec3(37, 0, 35) });

            int trips = 0;
            while (hauler.jobs.TryFindAndStartJob())
            {
                World.Tick(100);
                Assert.Equal(Verse.AI.JobCondition.Succeeded, hauler.jobs.lastJobEndCondition);
                trips++;
            }

            // Emptying is expected to take three trips and leave 15 wastepacks on the map, the
            // charger empty and the hauler carrying nothing.
            Assert.Equal(3, trips);
            Assert.Equal(15, World.Count(map, "Wastepack"));
            Assert.False(charger.HasStoredWastepacks());
            Assert.Null(hauler.carryTracker.CarriedThing);
        }

        [Fact]
        public void NoEmptyingJobBeforeTheChargerFillsOrWithoutStockpileRoom()
        {
            Map map = World.NewMap();
            // A multiplier of 5 leaves the charger holding packs but not full, so no job starts
            // even with a storage cell. A full charger on a new map with no storage cells gets no
            // job either.
            Building_NociosphereMechCharger partly = ChargerAfterOnePulse(map, 5f);
            Pawn hauler = World.Spawn<Pawn>(map, "Human", 30, 30);
            map.storageCells.Add(new IntVec3(35, 0, 35));
            Assert.True(partly.HasStoredWastepacks());
            Assert.False(hauler.jobs.TryFindAndStartJob());

            map = World.NewMap();
            ChargerAfterOnePulse(map, 15f);
            hauler = World.Spawn<Pawn>(map, "Human", 30, 30);
            Assert.False(hauler.jobs.TryFindAndStartJob());
        }
    }
}
