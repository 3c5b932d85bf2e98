// Stand-in for the game: things, comps, containers, making, spawning and placing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public enum DestroyMode { Vanish, KillFinalize }

    public enum ThingPlaceMode { Direct, Near }

    public interface IExposable
    {
        void ExposeData();
    }

    public interface IThingHolder
    {
        ThingOwner GetDirectlyHeldThings();
    }

    public class Faction
    {
        public static readonly Faction OfPlayer = new Faction();
    }

    public struct DamageInfo
    {
        private float amount;

        public DamageInfo(float amount)
        {
            this.amount = amount;
        }

        public float Amount => amount;

        public void SetAmount(float newAmount) => amount = newAmount;
    }

    public abstract class Gizmo
    {
    }

    public class Thing : IExposable
    {
        public ThingDef def;
        public int thingIDNumber;
        public int stackCount = 1;
        public int HitPoints;
        public ThingOwner holdingOwner;

        private Map map;
        private IntVec3 position;
        private bool destroyed;

        public Map Map => map;
        public bool Spawned => map != null;
        public bool Destroyed => destroyed;
        public Faction Faction { get; private set; }
        /// <summary>
        /// The game capitalises the first letter of the label; here it comes back as written.
        /// </summary>
        public string LabelCap => LabelShortCap;
        public string LabelShortCap => def.label ?? def.defName;

        public IntVec3 Position
        {
            get => position;
            set
            {
                map?.thingGrid.Deregister(this);
                position = value;
                map?.thingGrid.Register(this);
            }
        }

        public IntVec3 InteractionCell => def.hasInteractionCell ? position + def.interactionCellOffset : IntVec3.Invalid;

        public void SetFaction(Faction newFaction) => Faction = newFaction;

        public virtual void PostMake()
        {
            HitPoints = Mathf.RoundToInt(this.GetStatValue(StatDefOf.MaxHitPoints));
        }

        public virtual void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            this.map = map;
            map.Register(this);
        }

        public virtual void DeSpawn()
        {
            map.Deregister(this);
            map = null;
        }

        public virtual void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            if (Spawned)
            {
                DeSpawn();
            }

            holdingOwner?.Remove(this);
            destroyed = true;
        }

        public virtual void Kill() => Destroy(DestroyMode.KillFinalize);

        protected virtual void Tick()
        {
        }

        /// <summary>What the tick manager calls once a tick for each spawned thing.</summary>
        public void DoTick() => Tick();

        public virtual void ExposeData()
        {
            // Only the stack count is saved here; the game's Thing also saves its def, id,
            // position and hit points, among more.
            Scribe_Values.Look(ref stackCount, "stackCount", 1);
        }

        public virtual string GetInspectString() => string.Empty;

        public virtual IEnumerable<Gizmo> GetGizmos()
        {
            yield break;
        }

        public virtual void DrawExtraSelectionOverlays()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TakeDamage(DamageInfo dinfo)
        {
            if (destroyed)
            {
                return;
            }

            // Armour and damage workers play no part here: hit points fall straight by the rounded
            // amount.
            HitPoints -= Mathf.RoundToInt(dinfo.Amount);
            if (HitPoints <= 0)
            {
                Kill();
            }
        }

        /// <summary>Takes count units off this stack as a new thing, or this thing itself when count covers it.</summary>
        public Thing SplitOff(int count)
        {
            if (count >= stackCount)
            {
                holdingOwner?.Remove(this);
                if (Spawned)
                {
                    DeSpawn();
                }

                return this;
            }

            Thing piece = ThingMaker.MakeThing(def);
            piece.stackCount = count;
            stackCount -= count;
            return piece;
        }

        /// <summary>Moves what fits of other into this stack; true when other is used up.</summary>
        public bool TryAbsorbStack(Thing other)
        {
            if (other.def != def || other == this)
            {
                return false;
            }

            int moved = Math.Min(other.stackCount, def.stackLimit - stackCount);
            stackCount += moved;
            other.stackCount -= moved;
            if (other.stackCount > 0)
            {
                return false;
            }

            other.Destroy();
            return true;
        }
    }

    public class ThingWithComps : Thing
    {
        private readonly List<ThingComp> comps = new List<ThingComp>();

        public List<ThingComp> AllComps => comps;

        public T GetComp<T>() where T : ThingComp
        {
            foreach (ThingComp comp in comps)
            {
                if (comp is T found)
                {
                    return found;
                }
            }

            return null;
        }

        public override void PostMake()
        {
            base.PostMake();
            foreach (CompProperties props in def.comps)
            {
                ThingComp comp = (ThingComp)Activator.CreateInstance(props.compClass);
                comp.parent = this;
                comps.Add(comp);
                comp.Initialize(props);
            }
        }

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            foreach (ThingComp comp in comps)
            {
                comp.PostSpawnSetup(respawningAfterLoad);
            }
        }

        protected override void Tick()
        {
            foreach (ThingComp comp in comps)
            {
                comp.CompTick();
            }
        }

        public override string GetInspectString()
        {
            List<string> lines = new List<string>();
            foreach (ThingComp comp in comps)
            {
                string extra = comp.CompInspectStringExtra();
                if (!extra.NullOrEmpty())
                {
                    lines.Add(extra);
                }
            }

            return string.Join("\n", lines);
        }
    }

    public class ThingComp
    {
        public ThingWithComps parent;
        public CompProperties props;

        public virtual void Initialize(CompProperties props) => this.props = props;

        public virtual void PostSpawnSetup(bool respawningAfterLoad)
        {
        }

        public virtual void CompTick()
        {
        }

        public virtual string CompInspectStringExtra() => null;
    }

    public class ThingOwner : IEnumerable<Thing>
    {
        private readonly List<Thing> things = new List<Thing>();

        public int Count => things.Count;

        public Thing this[int index] => things[index];

        public bool TryAdd(Thing thing, bool canMergeWithExistingStacks = true)
        {
            thing.holdingOwner?.Remove(thing);
            if (canMergeWithExistingStacks)
            {
                foreach (Thing existing in things)
                {
                    if (existing.TryAbsorbStack(thing))
                    {
                        return true;
                    }
                }
            }

            things.Add(thing);
            thing.holdingOwner = this;
            // This stub always returns true; the game's containers can refuse a thing they have no
            // room for and then return false.
            return true;
        }

        public void Remove(Thing thing)
        {
            if (things.Remove(thing))
            {
                thing.holdingOwner = null;
            }
        }

        public IEnumerator<Thing> GetEnumerator() => things.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class ThingMaker
    {
        private static int nextId;

        public static Thing MakeThing(ThingDef def)
        {
            Thing thing = (Thing)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            thing.thingIDNumber = ++nextId;
            thing.PostMake();
            return thing;
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing thing, IntVec3 cell, Map map)
        {
            // No bounds check here; the game reports an error and spawns nothing when the cell is
            // out of bounds.
            thing.Position = cell;
            thing.SpawnSetup(map, false);
            return thing;
        }
    }

    public static class GenPlace
    {
        /// <summary>
        /// Direct puts the thing on the cell; Near tries the standable cells outward from it. Either
        /// way it first tops up a stack of the same def there.
        /// </summary>
        public static bool TryPlaceThing(Thing thing, IntVec3 center, Map map, ThingPlaceMode mode)
        {
            IEnumerable<IntVec3> cells = mode == ThingPlaceMode.Direct ? new[] { center } : GenRadial.RadialCellsAround(center, 10f, true);
            foreach (IntVec3 cell in cells)
            {
                if (!cell.InBounds(map) || (mode == ThingPlaceMode.Near && !cell.Standable(map)))
                {
                    continue;
                }

                bool hasOtherItem = false;
                foreach (Thing item in cell.GetThingList(map).ToArray())
                {
                    if (item.def.category != ThingCategory.Item)
                    {
                        continue;
                    }

                    if (item.TryAbsorbStack(thing))
                    {
                        return true;
                    }

                    hasOtherItem = true;
                }

                if (!hasOtherItem || mode == ThingPlaceMode.Direct)
                {
                    GenSpawn.Spawn(thing, cell, map);
                    return true;
                }
            }

            return false;
        }
    }

    public static class ThingCompUtility
    {
        public static T TryGetComp<T>(this Thing thing) where T : ThingComp
        {
            return (thing as ThingWithComps)?.GetComp<T>();
        }
    }
}
