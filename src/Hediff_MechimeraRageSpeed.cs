/*
 * The mechimera's rage speed. Its move speed comes from the HediffDef's stage; this class only
 * keeps the time. It lasts DurationTicks after it is added, a new hit starts that time again
 * through ResetDuration, and it asks to be removed once the time runs out.
 */
using Verse;

namespace TaldeRia
{
    public class Hediff_MechimeraRageSpeed : Hediff
    {
        private const int DurationTicks = 600;

        private int ticksLeft = DurationTicks;

        public override bool ShouldRemove => ticksLeft <= 0;

        public void ResetDuration()
        {
            ticksLeft = DurationTicks;
        }

        public override void PostTickInterval(int delta)
        {
            base.PostTickInterval(delta);
            ticksLeft -= delta;
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref ticksLeft, "ticksLeft", DurationTicks);
        }
    }
}
