/*
 * Holds the settings-driven values and the output logic for the devourer atomizer. Before the mod
 * settings load, the cycle time falls back to 20000 ticks and the output to 1 bioferrite. Once
 * loaded, both come from settings, clamped to at least 1 tick and 0 items. Output is placed near
 * the interaction cell if it can be stood on; otherwise it goes to the first standable adjacent
 * cell; failing both, it goes to the building's own position.
 */
using RimWorld;
using Verse;

namespace TaldeRia
{
    public static class DevourerAtomizerUtility
    {
        private const string DevourerAtomizerDefName = "LANDALIO_DevourerAtomizer";
        private const string BioferriteDefName = "Bioferrite";

        public static int AtomizeTicksRequired
        {
            get
            {
                if (LANDALIOMod.Settings == null)
                {
                    return 20000;
                }

                return UnityEngine.Mathf.Max(1, LANDALIOMod.Settings.devourerAtomizeTicks);
            }
        }

        public static int BioferritePerWastepack
        {
            get
            {
                if (LANDALIOMod.Settings == null)
                {
                    return 1;
                }

                // A setting of 0 turns bioferrite output off entirely; negative values are treated
                // the same way.
                return UnityEngine.Mathf.Max(0, LANDALIOMod.Settings.bioferritePerWastepack);
            }
        }

        public static bool IsDevourerAtomizer(CompAtomizer atomizer)
        {
            // The atomizer is recognised by def name only, so other defs that use the same comp
            // are left alone.
            return atomizer != null
                && atomizer.parent != null
                && atomizer.parent.def != null
                && atomizer.parent.def.defName == DevourerAtomizerDefName;
        }

        public static void ProduceBioferrite(Thing parent)
        {
            if (parent == null || !parent.Spawned || parent.Map == null)
            {
                return;
            }

            int amount = BioferritePerWastepack;
            if (amount <= 0)
            {
                return;
            }

            ThingDef bioferrite = DefDatabase<ThingDef>.GetNamedSilentFail(BioferriteDefName);
            if (bioferrite == null)
            {
                // The fixed key makes this warning appear at most once, however many atomize
                // cycles follow.
                Log.WarningOnce("[LANDALIO] Could not find Bioferrite ThingDef for Devourer Atomizer output.", 91324771);
                return;
            }

            IntVec3 dropCell = FindOutputCell(parent);

            // Splits the amount into stacks no larger than the def's limit. Example: 120 with a
            // limit of 75 places 75, then 45.
            int remaining = amount;
            while (remaining > 0)
            {
                Thing product = ThingMaker.MakeThing(bioferrite);
                product.stackCount = UnityEngine.Mathf.Min(remaining, bioferrite.stackLimit);
                remaining -= product.stackCount;
                // Near mode lets each stack spill into nearby free cells when the drop cell is
                // taken.
                GenPlace.TryPlaceThing(product, dropCell, parent.Map, ThingPlaceMode.Near);
            }
        }

        private static IntVec3 FindOutputCell(Thing parent)
        {
            IntVec3 interaction = parent.InteractionCell;
            if (interaction.IsValid && interaction.InBounds(parent.Map) && interaction.Standable(parent.Map))
            {
                return interaction;
            }

            // Cells are tried in the order the adjacency helper gives them, and the first one in
            // bounds and standable is used.
            foreach (IntVec3 cell in GenAdj.CellsAdjacent8Way(parent))
            {
                if (!cell.InBounds(parent.Map))
                {
                    continue;
                }

                if (cell.Standable(parent.Map))
                {
                    return cell;
                }
            }

            return parent.Position;
        }
    }
}
