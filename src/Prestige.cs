/*
 * Carries part of one run into the next. BankNow passes CanBank's gates, then snapshots a share of
 * funds and fans, plus records, genre mastery and the endless generation as configured, and writes
 * the package to prestige.json. LoadBank reads the package back; a missing or unreadable file
 * leaves an empty, unarmed bank. TryApplyToFreshRun pays an armed package into the current game
 * with the level bonus, copies the kept tables back, sets the sidecar's level and generation, then
 * disarms and saves, so the package is collected once. CancelBank only disarms it.
 */
using System;
using System.IO;
using System.Text.Json;

namespace UngodlyEndless
{
    /// <summary>A banked prestige package (prestige.json): what the next fresh run receives.</summary>
    public class PrestigeBank
    {
        /// <summary>
        /// Armed marks a package waiting to be collected. Payout and CancelBank both clear it.
        /// </summary>
        public bool Armed { get; set; }
        /// <summary>
        /// Set by BankNow to one above the current sidecar's PrestigeLevel, or to 1 without a
        /// sidecar.
        /// </summary>
        public int Level { get; set; }
        public long Money { get; set; }
        public int Fans { get; set; }
        public string FromCompany { get; set; }
        /// <summary>Null when records were not kept.</summary>
        public string[] RecordNames { get; set; }
        /// <summary>
        /// Filled together with RecordNames. On payout, each array is copied back only up to the
        /// length of the game's own table.
        /// </summary>
        public int[] RecordValues { get; set; }
        public long RecordShikin { get; set; }
        /// <summary>Null when mastery was not kept.</summary>
        public int[] MasteryGenre { get; set; }
        /// <summary>-1 when the endless generation was not kept.</summary>
        public int GenCounter { get; set; } = -1;
    }

    /// <summary>
    /// Prestige: bank a share of this run, then apply it to the next fresh run with a bonus per
    /// prestige level. The bank lives in prestige.json under Persistence.RootPath.
    /// </summary>
    internal static class Prestige
    {
        internal static PrestigeBank Bank = new PrestigeBank();

        private static readonly JsonSerializerOptions JsonOpts = new JsonSerializerOptions { WriteIndented = true };

        private static string BankPath => Path.Combine(Persistence.RootPath, "prestige.json");

        internal static void LoadBank()
        {
            // The reset comes first, so a failed read, or a file holding JSON null, leaves a fresh
            // unarmed bank rather than the earlier one.
            Bank = new PrestigeBank();
            try
            {
                if (File.Exists(BankPath)) Bank = JsonSerializer.Deserialize<PrestigeBank>(File.ReadAllText(BankPath), JsonOpts) ?? new PrestigeBank();
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogWarning("[Prestige] prestige.json could not be read (" + ex.Message + ") - no package armed.");
            }
        }

        private static void SaveBank()
        {
            try
            {
                // Write errors are logged and not thrown, so the in-memory Bank keeps its new
                // state either way.
                Persistence.EnsureRoot();
                File.WriteAllText(BankPath, JsonSerializer.Serialize(Bank, JsonOpts));
            }
            catch (Exception ex) { Plugin.Logger.LogError("[Prestige] prestige.json write failed: " + ex.Message); }
        }

        internal static bool CanBank(out string why)
        {
            why = "";
            // The checks run in this order and the first one that fails supplies the reason.
            if (!Plugin.CfgMasterEnable.Value) { why = "MasterEnable is OFF."; return false; }
            if (!Plugin.CfgPrestigeEnable.Value) { why = "Prestige is disabled."; return false; }
            if (!Persistence.SessionActive) { why = "Load a game first."; return false; }
            if (Plugin.CfgRequireEndingForPrestige.Value && !Persistence.EndingSeenThisSlot)
            { why = "See the Year 20 finale on this save first (or turn off RequireEndingForPrestige)."; return false; }
            return true;
        }

        internal static bool BankNow(out string msg)
        {
            if (!CanBank(out msg)) return false;
            var b = new PrestigeBank
            {
                Armed = true,
                Level = (Persistence.State != null ? Persistence.State.PrestigeLevel : 0) + 1,
                Money = GameRefs.Shikin * Plugin.CfgPrestigeCarryMoneyPct.Value / 100,
                Fans = (int)((long)GameRefs.KaishaFanMax * Plugin.CfgPrestigeCarryFansPct.Value / 100),
                FromCompany = GameRefs.KaishaName,
            };
            if (Plugin.CfgPrestigeKeepRecords.Value)
            {
                // Sized from the live game tables, so the package holds exactly what this run has.
                b.RecordNames = new string[GameRefs.HiScoreName.Length];
                b.RecordValues = new int[GameRefs.HiScoreValue.Length];
                for (int i = 0; i < b.RecordNames.Length; i++) b.RecordNames[i] = GameRefs.HiScoreName[i];
                for (int i = 0; i < b.RecordValues.Length; i++) b.RecordValues[i] = GameRefs.HiScoreValue[i];
                b.RecordShikin = GameRefs.HiScoreShikin;
            }
            if (Plugin.CfgPrestigeKeepMastery.Value)
            {
                b.MasteryGenre = new int[GameRefs.GenreLevel.Length];
                for (int i = 0; i < b.MasteryGenre.Length; i++) b.MasteryGenre[i] = GameRefs.GenreLevel[i];
            }
            // Without a sidecar state, GenCounter stays -1, meaning the generation is not kept.
            if (Plugin.CfgPrestigeKeepEndlessGen.Value && Persistence.State != null) b.GenCounter = Persistence.State.GenCounter;
            // The new package replaces any earlier armed one outright.
            Bank = b;
            SaveBank();
            msg = "Prestige L" + b.Level + " banked: " + b.Money + " funds + " + b.Fans + " fans. Start a NEW GAME to collect.";
            Plugin.Logger.LogInfo("[Prestige] " + msg);
            return true;
        }

        internal static void CancelBank()
        {
            Bank.Armed = false;
            SaveBank();
        }

        /// <summary>The banked money with the level bonus: Money * (100 + BonusPerLevelPct * Level) / 100.</summary>
        internal static long PayoutPreview()
        {
            // Example: Money 1,000,000, bonus 10 and Level 3 give 1,000,000 * 130 / 100 =
            // 1,300,000. The cast makes the whole product long, so large banks do not overflow
            // int.
            return Bank.Money * (100 + (long)Plugin.CfgPrestigeBonusPct.Value * Bank.Level) / 100;
        }

        internal static void TryApplyToFreshRun(SidecarState state)
        {
            // Nothing happens unless prestige is on, a package is armed and a sidecar state is
            // given.
            if (!Plugin.CfgPrestigeEnable.Value || !Bank.Armed || state == null) return;
            long payout = PayoutPreview();
            GameRefs.Shikin += payout;
            GameRefs.KaishaFanMax += Bank.Fans;
            if (Bank.RecordNames != null)
            {
                // Each copy stops at the shorter of the banked and live arrays, so a table of
                // another size is neither overrun nor padded.
                for (int i = 0; i < Math.Min(Bank.RecordNames.Length, GameRefs.HiScoreName.Length); i++) GameRefs.HiScoreName[i] = Bank.RecordNames[i];
                if (Bank.RecordValues != null)
                    for (int i = 0; i < Math.Min(Bank.RecordValues.Length, GameRefs.HiScoreValue.Length); i++) GameRefs.HiScoreValue[i] = Bank.RecordValues[i];
                // RecordShikin is restored whenever names were kept, even if the values were null.
                GameRefs.HiScoreShikin = Bank.RecordShikin;
            }
            if (Bank.MasteryGenre != null)
                for (int i = 0; i < Math.Min(Bank.MasteryGenre.Length, GameRefs.GenreLevel.Length); i++) GameRefs.GenreLevel[i] = Bank.MasteryGenre[i];
            state.PrestigeLevel = Bank.Level;
            // A banked -1 leaves the sidecar's own generation counter untouched.
            if (Bank.GenCounter >= 0) state.GenCounter = Bank.GenCounter;
            // Disarming and saving make this a one-time payout; a later fresh run finds Armed
            // false. Only Armed is cleared, so Bank.Fans below still shows the collected amount.
            Bank.Armed = false;
            SaveBank();
            GameRefs.AddMessage("Prestige level " + state.PrestigeLevel + "! Your legacy pays out " + EndlessGUI.Fmt(payout) +
                                " in funds and " + EndlessGUI.Fmt(Bank.Fans) + " fans for the new studio.");
            Plugin.Logger.LogInfo("[Prestige] Applied L" + state.PrestigeLevel + " package: +" + payout + " funds, +" + Bank.Fans + " fans.");
        }
    }
}
