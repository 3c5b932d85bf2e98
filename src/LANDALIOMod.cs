/*
 * The mod's entry point, which the game creates with the mod's content pack when it loads the mod.
 * It loads the settings into the static Settings that every job reads and applies all the Harmony
 * patch classes of this assembly.
 */
using System.Reflection;
using HarmonyLib;
using Verse;

namespace TaldeRia
{
    public class LANDALIOMod : Mod
    {
        public static LANDALIOSettings Settings;

        public LANDALIOMod(ModContentPack content) : base(content)
        {
            Settings = GetSettings<LANDALIOSettings>();
            new Harmony("TaldeRia.LANDALIO").PatchAll(Assembly.GetExecutingAssembly());
        }
    }
}
