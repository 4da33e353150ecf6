// Stand-in for the one HarmonyX call that Lib.Harmony lacks: UnpatchSelf.
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        /// <summary>Removes every patch that this instance's own Id applied.</summary>
        public static void UnpatchSelf(this Harmony harmony) { harmony.UnpatchAll(harmony.Id); }
    }
}
