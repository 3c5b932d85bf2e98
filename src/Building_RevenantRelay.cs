/*
 * Declares an empty building class that adds nothing to the base building.
 */
using RimWorld;
using Verse;

namespace TaldeRia
{
    public class Building_RevenantRelay : Building
    {
    }
}
