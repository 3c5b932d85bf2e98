/*
 * Hooks the standard atomizer so that only the devourer atomizer def gives bioferrite on each
 * atomize and uses its configured cycle length. Atomizers of every other def keep their normal
 * output and timing.
 */
using HarmonyLib;
using RimWorld;

namespace TaldeRia
{
    [HarmonyPatch(typeof(CompAtomizer), "DoAtomize")]
    public static class Patch_CompAtomizer_DoAtomize
    {
        public static void Postfix(CompAtomizer __instance)
        {
            if (!DevourerAtomizerUtility.IsDevourerAtomizer(__instance))
            {
                return;
            }

            // Runs after the normal atomize, so the bioferrite comes in addition to whatever the
            // original method does.
            DevourerAtomizerUtility.ProduceBioferrite(__instance.parent);
        }
    }

    [HarmonyPatch(typeof(CompAtomizer), "get_TicksPerAtomize")]
    public static class Patch_CompAtomizer_TicksPerAtomize
    {
        public static void Postfix(CompAtomizer __instance, ref int __result)
        {
            if (!DevourerAtomizerUtility.IsDevourerAtomizer(__instance))
            {
                return;
            }

            // The getter result is replaced, so the devourer atomizer's speed comes only from
            // settings, at least 1 tick.
            __result = DevourerAtomizerUtility.AtomizeTicksRequired;
        }
    }
}
