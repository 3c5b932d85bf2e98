/*
 * Checks that loading the mod folder creates one mod instance holding the loaded settings with
 * their defaults. It also checks that every Harmony patch class found by reflection is attached to
 * its target method.
 */
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Xunit;

namespace TaldeRia.Tests
{
    public class ModStartTests
    {
        [Fact]
        public void LoadingTheModSetsDefaultSettingsAndAppliesEveryPatch()
        {
            World.NewMap();
            LANDALIOMod mod = Assert.Single(World.Mods.OfType<LANDALIOMod>());
            // Compares against LoadedSettings, not LANDALIOMod.Settings, because NewMap has just
            // replaced the latter with a new instance.
            Assert.Same(World.LoadedSettings, mod.GetSettings<LANDALIOSettings>());
            Assert.Equal(60000, World.LoadedSettings.ripscannerWorkAmount);
            Assert.Equal(20000, World.LoadedSettings.devourerAtomizeTicks);
            Assert.Equal(0.5f, World.LoadedSettings.horrorclawDamageFactor);

            var patchClasses = typeof(LANDALIOMod).Assembly.GetTypes().Where(t => t.GetCustomAttribute<HarmonyPatch>() != null).ToList();
            // Seven classes carry HarmonyPatch. Each one must appear among the prefixes or
            // postfixes on the method its attribute names.
            Assert.Equal(7, patchClasses.Count);
            foreach (var patchClass in patchClasses)
            {
                HarmonyPatch target = patchClass.GetCustomAttribute<HarmonyPatch>();
                MethodInfo method = AccessTools.Method(target.info.declaringType, target.info.methodName);
                Patches info = Harmony.GetPatchInfo(method);
                Assert.Contains(info.Prefixes.Concat(info.Postfixes), p => p.PatchMethod.DeclaringType == patchClass);
            }
        }
    }
}
