using HarmonyLib;

namespace ValheimAnno
{
    public static class Patches
    {
        /// <summary>Applies every Harmony patch class of this assembly.</summary>
        public static void Apply(Harmony harmony) => harmony.PatchAll(typeof(Patches).Assembly);
    }
}
