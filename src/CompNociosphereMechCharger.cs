/*
 * Declares tuning fields for a mech-charging comp (radius 8, 250-tick interval, 50 charge per day,
 * a logging flag) and binds them to CompNociosphereMechCharger through compClass.
 */
using RimWorld;
using Verse;

namespace TaldeRia
{
    public class CompProperties_NociosphereMechCharger : CompProperties
    {
        public float radius = 8f;
        public int intervalTicks = 250;
        public float baseChargePerDay = 50f;
        public bool debugLogging = false;

        public CompProperties_NociosphereMechCharger()
        {
            this.compClass = typeof(CompNociosphereMechCharger);
        }
    }

    public class CompNociosphereMechCharger : ThingComp
    {
    }
}
