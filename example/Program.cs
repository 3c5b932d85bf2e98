// The host's part, as the game plays it: loads the mod folder through the stand-in, which creates
// LANDALIOMod, then makes a map, spawns the mod's buildings and creatures, ticks the world and
// prints what each job did. Some settings are raised, as a player would, so that it runs in seconds.
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using RimWorld;
using TaldeRia;
using Verse;

// With no argument the working directory is the mod folder. LoadGame reads the Core folder first
// and creates LANDALIOMod, which fills LANDALIOMod.Settings and applies the patches. Only then
// does it read the defs, so every def lookup below must follow this call.
ModLoader.LoadGame(Path.GetFullPath(args.Length > 0 ? args[0] : "."));
LANDALIOSettings settings = LANDALIOMod.Settings;
// In a fresh process nothing has been saved, so Scribe.Load finds no values and the work amount
// printed is the initializer, 60000.
Console.WriteLine("1. Mod start: ripscanner work " + settings.ripscannerWorkAmount + ", patched methods: "
    + string.Join(", ", Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name)));
// These edits go straight to the shared settings object and are never written with Write, so they
// last only for this run.
settings.ripscannerWorkAmount = 1000;
settings.nociosphereChargeMultiplier = 100f;
settings.nociosphereWasteMultiplier = 15f;
settings.devourerAtomizeTicks = 100;
settings.bioferritePerWastepack = 3;
settings.fleshChargerWasteMultiplier = 2f;

Map map = new Map(40, 40);
// An unknown defName throws in GetNamed. The faction is set before spawning, and a def whose thing
// is not a T throws InvalidCastException at the cast.
T Spawn<T>(string defName, int x, int z) where T : Thing
{
    Thing thing = ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed(defName));
    thing.SetFaction(Faction.OfPlayer);
    return (T)GenSpawn.Spawn(thing, new IntVec3(x, 0, z), map);
}
void Tick(int ticks)
{
    for (int i = 0; i < ticks; i++)
    {
        Find.TickManager.DoSingleTick();
    }
}
// Sums stack counts, not things: wastepack stacks of 2 and 1 count as 3.
int CountOnMap(string defName) => map.AllThings.Where(t => t.def.defName == defName).Sum(t => t.stackCount);

Building_AnomalousRipscanner scanner = Spawn<Building_AnomalousRipscanner>("LANDALIO_AnomalousRipscanner", 5, 5);
Console.WriteLine("2. Ripscanner, empty: " + scanner.GetInspectString());
// The revenant is made from its def and put straight into the held things without being spawned.
scanner.GetDirectlyHeldThings().TryAdd(ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("Revenant")));
Tick(500);
Console.WriteLine("   holding a revenant: " + scanner.GetInspectString());
Tick(600);
Console.WriteLine("   done: revenant core " + CountOnMap("LANDALIO_RevenantCore") + ", lesser subcore " + CountOnMap("LANDALIO_LesserAberrantSubcore")
    + ", held " + scanner.GetDirectlyHeldThings().Count + "; " + scanner.GetInspectString());

Building_NociosphereMechCharger charger = Spawn<Building_NociosphereMechCharger>("LANDALIO_NociosphereMechCharger", 20, 20);
// Three cells east of the charger, inside the default nociosphereChargeRadius of 8, which the
// edits above leave alone.
Pawn mech = Spawn<Pawn>("LANDALIO_Mechimera", 23, 20);
mech.needs.energy.CurLevel = 10f;
Tick(250);
// GenDraw.DrawRadiusRing has an empty body here, so this runs the overlay code without drawing.
charger.DrawExtraSelectionOverlays();
Console.WriteLine("3. Nociosphere charger: mech energy 10 -> " + mech.needs.energy.CurLevel.ToString("0.#") + ", radius "
    + Building_NociosphereMechCharger.ChargeRadius + ", ready for hauling " + charger.ReadyForHauling() + "; " + charger.GetInspectString().Replace("\n", "; "));

mech.needs.energy.CurLevel = 100f;
Pawn hauler = Spawn<Pawn>("Human", 30, 30);
// From the hauler at (30,30), cells are tried nearest first by squared distance: 50 for (35,35),
// 61 for (36,35), 74 for (37,35).
map.storageCells.AddRange(new[] { new IntVec3(35, 0, 35), new IntVec3(36, 0, 35), new IntVec3(37, 0, 35) });
Console.Write("4. Emptying:");
// Stops when no scanner work giver can start a job. lastJobEndCondition stays Ongoing for a job
// still running after the 100 ticks.
while (hauler.jobs.TryFindAndStartJob())
{
    Tick(100);
    Console.Write(" trip " + hauler.jobs.lastJobEndCondition + ", " + CountOnMap("Wastepack") + " in the stockpile;");
}

Console.WriteLine(" still ready for hauling " + charger.ReadyForHauling());

Pawn mechanitor = Spawn<Pawn>("Human", 10, 30);
mechanitor.mechanitor = new Pawn_MechanitorTracker(mechanitor);
Building relay = Spawn<Building>("LANDALIO_RevenantRelay", 12, 30);
relay.GetComp<CompBandNode>().TuneTo(mechanitor);
// One tick lets the tuned, powered band node add its hediff before the bandwidth is read.
Tick(1);
Console.Write("5. Revenant relay: bandwidth with a powered tuned relay " + mechanitor.mechanitor.TotalBandwidth);
relay.GetComp<CompPowerTrader>().PowerOn = false;
Tick(60);
Console.WriteLine(", unpowered " + mechanitor.mechanitor.TotalBandwidth + ", signal hediffs " + mechanitor.health.hediffSet.hediffs.Count);

Building atomizer = Spawn<Building>("LANDALIO_DevourerAtomizer", 5, 15);
Thing waste = ThingMaker.MakeThing(ThingDefOf.Wastepack);
// A stack of 2, so one cycle, which splits off and destroys one unit, leaves 1.
waste.stackCount = 2;
atomizer.GetComp<CompAtomizer>().innerContainer.TryAdd(waste);
// ticksDone counts up from 0, so with a TicksPerAtomize of 100 the hundredth tick runs exactly one
// cycle.
Tick(100);
Console.WriteLine("6. Devourer atomizer: atomize ticks " + atomizer.GetComp<CompAtomizer>().TicksPerAtomize + ", bioferrite after one cycle "
    + CountOnMap("Bioferrite") + ", wastepacks left " + waste.stackCount);

Building_MechCharger recharger = Spawn<Building_MechCharger>("LANDALIO_FleshRecharger", 5, 25);
Pawn hungryMech = Spawn<Pawn>("LANDALIO_Mechimera", 6, 25);
// If MaxLevel is 100, the 0.01 gap closes in 12 ticks at 50 energy per 60000-tick day. That is
// inside the 20 ticks below, so the charge ends.
hungryMech.needs.energy.CurLevel = 99.99f;
recharger.StartCharging(hungryMech);
Console.Write("7. Flesh recharger: " + recharger.GetInspectString());
// Counted first, so that wastepacks left from earlier steps are not printed as new.
int packsBefore = CountOnMap("Wastepack");
Tick(20);
Console.WriteLine(", twisted meat " + CountOnMap("Meat_Twisted") + ", new wastepacks " + (CountOnMap("Wastepack") - packsBefore));

Pawn horrorclaw = Spawn<Pawn>("LANDALIO_Horrorclaw", 15, 5);
horrorclaw.TakeDamage(new DamageInfo(20f));
// Reads as damage taken only if the horrorclaw spawns with 150 hit points.
Console.WriteLine("8. Horrorclaw: a 20 damage hit took " + (150 - horrorclaw.HitPoints) + " hit points");

HediffDef rage = DefDatabase<HediffDef>.GetNamed("LANDALIO_MechimeraRageSpeed");
mech.TakeDamage(new DamageInfo(10f));
Tick(300);
mech.TakeDamage(new DamageInfo(10f));
Console.Write("9. Mechimera rage: rage hediffs after two hits " + mech.health.hediffSet.hediffs.Count(h => h.def == rage)
    + ", move speed " + mech.GetStatValue(DefDatabase<StatDef>.GetNamed("MoveSpeed")));
// A duration restarted at the second hit falls from 600 to 0 over these 600 ticks, and there
// ShouldRemove turns true.
Tick(600);
Console.WriteLine(", after the duration " + mech.health.hediffSet.hediffs.Count(h => h.def == rage));
