/*
 * Checks the mod's damage hooks: horrorclaw damage scaled by a settings factor, and a
 * speed-boosting rage condition on mechimeras that a later hit renews. Each test spawns pawns on a
 * fresh map, calls TakeDamage directly and reads hit points, conditions and stats.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace TaldeRia.Tests
{
    public class DamageTests
    {
        [Theory]
        [InlineData(0.5f, 10)]
        [InlineData(1f, 20)]
        [InlineData(-1f, 0)]
        public void HorrorclawTakesDamageScaledByTheSettingsFactor(float factor, int expectedLoss)
        {
            Map map = World.NewMap();
            LANDALIOMod.Settings.horrorclawDamageFactor = factor;
            Pawn horrorclaw = World.Spawn<Pawn>(map, "LANDALIO_Horrorclaw", 5, 5);
            horrorclaw.TakeDamage(new DamageInfo(20f));

            Assert.Equal(150 - expectedLoss, horrorclaw.HitPoints);
        }

        [Fact]
        public void MechimeraHitGivesRageThatAnotherHitRefreshes()
        {
            Map map = World.NewMap();
            Pawn mechimera = World.Spawn<Pawn>(map, "LANDALIO_Mechimera", 5, 5);
            HediffDef rage = DefDatabase<HediffDef>.GetNamed("LANDALIO_MechimeraRageSpeed");
            StatDef moveSpeed = DefDatabase<StatDef>.GetNamed("MoveSpeed");

            mechimera.TakeDamage(new DamageInfo(20f));
            Assert.Equal(180, mechimera.HitPoints);
            Hediff first = mechimera.health.hediffSet.GetFirstHediffOfDef(rage);
            Assert.IsType<Hediff_MechimeraRageSpeed>(first);
            Assert.Equal(5.5f, mechimera.GetStatValue(moveSpeed));

            // The second hit comes 300 ticks after the first. Four hundred ticks after the second
            // hit the rage is still the same single condition, so that hit renews the existing one
            // instead of adding another. Six hundred ticks after it, the rage is expected to be
            // gone.
            World.Tick(300);
            mechimera.TakeDamage(new DamageInfo(20f));
            World.Tick(400);
            Assert.Same(first, mechimera.health.hediffSet.hediffs.Single());

            World.Tick(200);
            Assert.Empty(mechimera.health.hediffSet.hediffs);
        }

        [Fact]
        public void HarmlessHitsAndOtherPawnsGetNoRage()
        {
            Map map = World.NewMap();
            Pawn mechimera = World.Spawn<Pawn>(map, "LANDALIO_Mechimera", 5, 5);
            Pawn horrorclaw = World.Spawn<Pawn>(map, "LANDALIO_Horrorclaw", 6, 5);
            // A zero damage hit gives no rage, and damage to a horrorclaw gives none either.
            mechimera.TakeDamage(new DamageInfo(0f));
            horrorclaw.TakeDamage(new DamageInfo(20f));

            Assert.Empty(mechimera.health.hediffSet.hediffs);
            Assert.Empty(horrorclaw.health.hediffSet.hediffs);
        }
    }
}
