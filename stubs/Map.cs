// Stand-in for the game: cells, maps, the grid of things on them, and the world's tick.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Verse.AI;

namespace Verse
{
    public struct IntVec3 : IEquatable<IntVec3>
    {
        public int x;
        public int y;
        public int z;

        public static readonly IntVec3 Invalid = new IntVec3(-1000, -1000, -1000);

        public IntVec3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public bool IsValid => y >= 0;

        public int LengthSquared => x * x + y * y + z * z;

        public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static IntVec3 operator -(IntVec3 a, IntVec3 b) => new IntVec3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static bool operator ==(IntVec3 a, IntVec3 b) => a.Equals(b);
        public static bool operator !=(IntVec3 a, IntVec3 b) => !a.Equals(b);

        /// <summary>Reads the "(x, y, z)" form that ToString writes.</summary>
        public static IntVec3 FromString(string text)
        {
            int[] parts = text.Trim('(', ')', ' ').Split(',').Select(p => int.Parse(p, CultureInfo.InvariantCulture)).ToArray();
            return new IntVec3(parts[0], parts[1], parts[2]);
        }

        public bool InBounds(Map map) => x >= 0 && z >= 0 && x < map.Size.x && z < map.Size.z;

        public List<Thing> GetThingList(Map map) => map.thingGrid.ThingsListAt(this);

        /// <summary>
        /// Only impassable things block a cell in this stub. The game reads its path grid, where
        /// impassable terrain also blocks.
        /// </summary>
        public bool Walkable(Map map) => InBounds(map) && !GetThingList(map).Any(t => t.def.impassable);

        /// <summary>Walkable and free of buildings, so an item can be put down here.</summary>
        public bool Standable(Map map) => Walkable(map) && !GetThingList(map).Any(t => t is Building);

        public bool Equals(IntVec3 other) => x == other.x && y == other.y && z == other.z;
        public override bool Equals(object obj) => obj is IntVec3 other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => "(" + x + ", " + y + ", " + z + ")";
    }

    public struct TargetInfo
    {
        public readonly IntVec3 Cell;
        public readonly Map Map;

        public TargetInfo(IntVec3 cell, Map map)
        {
            Cell = cell;
            Map = map;
        }
    }

    public class Map
    {
        public readonly IntVec3 Size;
        public readonly ThingGrid thingGrid = new ThingGrid();
        public readonly ListerBuildings listerBuildings = new ListerBuildings();
        public readonly ReservationManager reservationManager = new ReservationManager();
        /// <summary>The cells of the colony's stockpiles; the stand-in has no zones of its own.</summary>
        public readonly List<IntVec3> storageCells = new List<IntVec3>();
        private readonly List<Thing> spawnedThings = new List<Thing>();

        /// <summary>A new map joins the world's maps at once.</summary>
        public Map(int sizeX, int sizeZ)
        {
            Size = new IntVec3(sizeX, 1, sizeZ);
            Find.Maps.Add(this);
        }

        public IEnumerable<Thing> AllThings => spawnedThings;

        internal void Register(Thing thing)
        {
            spawnedThings.Add(thing);
            thingGrid.Register(thing);
            if (thing is Building building && building.Faction == Faction.OfPlayer)
            {
                listerBuildings.allBuildingsColonist.Add(building);
            }
        }

        internal void Deregister(Thing thing)
        {
            spawnedThings.Remove(thing);
            thingGrid.Deregister(thing);
            listerBuildings.allBuildingsColonist.Remove(thing as Building);
        }

        internal void TickThings()
        {
            foreach (Thing thing in spawnedThings.ToArray())
            {
                if (thing.Map == this)
                {
                    thing.DoTick();
                }
            }
        }
    }

    public class ThingGrid
    {
        private readonly Dictionary<IntVec3, List<Thing>> cells = new Dictionary<IntVec3, List<Thing>>();

        public List<Thing> ThingsListAt(IntVec3 cell)
        {
            if (!cells.TryGetValue(cell, out List<Thing> list))
            {
                list = new List<Thing>();
                cells[cell] = list;
            }

            return list;
        }

        internal void Register(Thing thing) => ThingsListAt(thing.Position).Add(thing);

        internal void Deregister(Thing thing) => ThingsListAt(thing.Position).Remove(thing);
    }

    public class ListerBuildings
    {
        public readonly List<Building> allBuildingsColonist = new List<Building>();

        public IEnumerable<Building> AllBuildingsColonistOfDef(ThingDef def) => allBuildingsColonist.Where(b => b.def == def);
    }

    public static class GenRadial
    {
        /// <summary>The cells within radius of center, nearest first.</summary>
        public static IEnumerable<IntVec3> RadialCellsAround(IntVec3 center, float radius, bool useCenter)
        {
            int reach = (int)Math.Ceiling(radius);
            List<IntVec3> cells = new List<IntVec3>();
            for (int dx = -reach; dx <= reach; dx++)
            {
                for (int dz = -reach; dz <= reach; dz++)
                {
                    int distanceSquared = dx * dx + dz * dz;
                    if (distanceSquared <= radius * radius && (useCenter || distanceSquared > 0))
                    {
                        cells.Add(center + new IntVec3(dx, 0, dz));
                    }
                }
            }

            return cells.OrderBy(c => (c - center).LengthSquared);
        }
    }

    public static class GenAdj
    {
        /// <summary>
        /// Only the thing's own position is used, so a building larger than one cell gets the ring
        /// around that one cell. The game takes the ring around every cell the thing covers.
        /// </summary>
        public static IEnumerable<IntVec3> CellsAdjacent8Way(Thing thing)
        {
            return GenRadial.RadialCellsAround(thing.Position, 1.5f, false);
        }
    }

    public static class Find
    {
        public static readonly List<Map> Maps = new List<Map>();
        public static readonly TickManager TickManager = new TickManager();
    }

    public class TickManager
    {
        public int TicksGame { get; private set; }

        /// <summary>
        /// Every spawned thing is ticked on every tick here, while the game ticks each thing only
        /// as often as its def's ticker type asks.
        /// </summary>
        public void DoSingleTick()
        {
            TicksGame++;
            foreach (Map map in Find.Maps.ToArray())
            {
                map.TickThings();
            }
        }
    }

    public static class GenDate
    {
        public const int TicksPerDay = 60000;
    }

    public static class Gen
    {
        public static bool IsHashIntervalTick(this Thing thing, int interval) => thing.IsHashIntervalTick(interval, 1);

        /// <summary>True when a multiple of interval, offset by the thing's id, fell within the last delta ticks.</summary>
        public static bool IsHashIntervalTick(this Thing thing, int interval, int delta)
        {
            // The raw id is added here; the game adds a hashed offset of the id instead.
            return (Find.TickManager.TicksGame + thing.thingIDNumber) % interval < delta;
        }
    }
}
