/*
 * The mod's settings. The defaults are the values the code falls back to before settings load.
 */
using Verse;

namespace TaldeRia
{
    public class LANDALIOSettings : ModSettings
    {
        public int ripscannerWorkAmount = 60000;
        public float nociosphereChargeRadius = 8f;
        /// <summary>
        /// A multiplier of 1 leaves the value it scales unchanged.
        /// </summary>
        public float nociosphereChargeMultiplier = 1f;
        public float nociosphereWasteMultiplier = 1f;
        public int devourerAtomizeTicks = 20000;
        public int bioferritePerWastepack = 1;
        public float fleshChargerWasteMultiplier = 1f;
        public float fleshChargerChargeMultiplier = 1f;
        public float horrorclawDamageFactor = 0.5f;

        /// <summary>
        /// Each label is the key a value is saved under, so renaming one loses the saved value. The
        /// default given to Look is what loading sets when a label is absent, so it must equal the
        /// field's initializer.
        /// </summary>
        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref ripscannerWorkAmount, "ripscannerWorkAmount", 60000);
            Scribe_Values.Look(ref nociosphereChargeRadius, "nociosphereChargeRadius", 8f);
            Scribe_Values.Look(ref nociosphereChargeMultiplier, "nociosphereChargeMultiplier", 1f);
            Scribe_Values.Look(ref nociosphereWasteMultiplier, "nociosphereWasteMultiplier", 1f);
            Scribe_Values.Look(ref devourerAtomizeTicks, "devourerAtomizeTicks", 20000);
            Scribe_Values.Look(ref bioferritePerWastepack, "bioferritePerWastepack", 1);
            Scribe_Values.Look(ref fleshChargerWasteMultiplier, "fleshChargerWasteMultiplier", 1f);
            Scribe_Values.Look(ref fleshChargerChargeMultiplier, "fleshChargerChargeMultiplier", 1f);
            Scribe_Values.Look(ref horrorclawDamageFactor, "horrorclawDamageFactor", 0.5f);
        }
    }
}
