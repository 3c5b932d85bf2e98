// Starts the game once through the stand-in with the mod folder, as the game does, and gives each
// test a fresh map and fresh default settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TaldeRia;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TaldeRia.Tests
{
    /// <summary>
    /// Holds state shared by every test: the mods loaded once and the settings they produced.
    /// NewMap clears Find.Maps and replaces LANDALIOMod.Settings, so the tests run one at a time.
    /// </summary>
    public static class World
    {
        public static readonly List<Mod> Mods;
        public static readonly LANDALIOSettings LoadedSettings;

        static World()
        {
            string folder = AppContext.BaseDirectory;
            // Walks up from the test binaries until it finds a folder holding About/About.xml,
            // then loads the game from there.
            while (!File.Exists(Path.Combine(folder, "About", "About.xml")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }

            Mods = ModLoader.LoadGame(folder);
            LoadedSettings = LANDALIOMod.Settings;
        }

        public static Map NewMap()
        {
            Find.Maps.Clear();
            // A new settings object gives each test the defaults, so tests must change settings
            // after this call.
            LANDALIOMod.Settings = new LANDALIOSettings();
            return new Map(40, 40);
        }

        public static T Spawn<T>(Map map, string defName, int x, int z) where T : Thing
        {
            Thing thing = ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed(defName));
            // Everything spawned belongs to the player, so mechs count as colony mechs and humans
            // can haul.
            thing.SetFaction(Faction.OfPlayer);
            return (T)GenSpawn.Spawn(thing, new IntVec3(x, 0, z), map);
        }

        public static void Tick(int ticks)
        {
            for (int i = 0; i < ticks; i++)
            {
                Find.TickManager.DoSingleTick();
            }
        }

        /// <summary>
        /// Sums stack counts rather than things, so one stack of 80 counts as 80.
        /// </summary>
        public static int Count(Map map, string defName) => map.AllThings.Where(t => t.def.defName == defName).Sum(t => t.stackCount);
    }
}
