/*
 * Harmony hooks that tie the plugin to the game's save, load, start-up, weekly and high-score
 * calls. Save and load report to Persistence before the call, after it and from a finalizer, which
 * Harmony runs whether or not the call threw. MasterInit hands its form to GameRefs before
 * EndlessCore.MasterReady. WeekProc, after running, and HiScoreSave, before running, both drive
 * EndlessCore.Tick. EndingEnd tells Persistence that the finale was seen.
 */
using System;
using HarmonyLib;
using form;

namespace UngodlyEndless
{
    // The host game's hooks, applied by PatchAll in Plugin.Load and removed by UnpatchSelf.

    [HarmonyPatch(typeof(GameManager), nameof(GameManager.SaveGameData))]
    internal static class SaveGameDataPatch
    {
        static void Prefix(int id) { Persistence.OnSavePrefix(id); }
        static void Postfix(int id) { Persistence.OnSavePostfix(id); }
        static void Finalizer(Exception __exception) { Persistence.OnSaveFinalizer(__exception); }
    }

    [HarmonyPatch(typeof(GameManager), nameof(GameManager.LoadGameData))]
    internal static class LoadGameDataPatch
    {
        static void Prefix(int id) { Persistence.OnLoadPrefix(id); }
        static void Postfix(int id) { Persistence.OnLoadPostfix(id); }
        static void Finalizer(Exception __exception) { Persistence.OnLoadFinalizer(__exception); }
    }

    [HarmonyPatch(typeof(GameForm), nameof(GameForm.MasterInit))]
    internal static class MasterInitPatch
    {
        /// <summary>
        /// Form is set first, so MasterReady can already use GameRefs' form calls.
        /// </summary>
        static void Postfix(GameForm __instance) { GameRefs.Form = __instance; EndlessCore.MasterReady(); }
    }

    [HarmonyPatch(typeof(GameForm), nameof(GameForm.WeekProc))]
    internal static class WeekProcPatch
    {
        static void Postfix(GameForm __instance) { EndlessCore.Tick(__instance); }
    }

    // A prefix, so the score lock is in place before the game's own year gate runs.
    [HarmonyPatch(typeof(GameForm), nameof(GameForm.HiScoreSave))]
    internal static class HiScoreSavePatch
    {
        static void Prefix(GameForm __instance) { EndlessCore.Tick(__instance); }
    }

    [HarmonyPatch(typeof(GameForm), nameof(GameForm.EndingEnd))]
    internal static class EndingEndPatch
    {
        static void Postfix() { Persistence.OnEndingSeen(); }
    }
}
