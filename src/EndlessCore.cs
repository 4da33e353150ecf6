using System;
using System.Collections.Generic;
using System.Text.Json;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;
using form;

namespace UngodlyEndless
{
    /// <summary>
    /// The core loop: an endless console market.
    ///
    /// The console tables are enlarged to the configured capacity. Every N years a fresh wave of
    /// machines is injected into free slots ahead of its release day, with an optional
    /// "new hardware approaches" announcement. Stats follow an escalating curve per generation
    /// (shipments, licence income, development fees, monthly cost coefficient, market interest).
    /// Every Nth generation is lifespan-free (evergreen).
    /// The score block pins GameEndYear according to CfgScoreLockMode.
    ///
    /// Every generation a save has seen is kept in the sidecar state (Persistence.State), and the
    /// injection schedule resumes from its NextReleaseDay.
    /// </summary>
    internal static class EndlessCore
    {
        // ------------------------------------------------------------------ lifecycle state

        /// <summary>Vanilla slot capacity (HardEnabled length), captured before any enlargement.</summary>
        internal static int VanillaCap { get; private set; } = -1;

        internal static int VanillaGameEndYear { get; private set; } = 20;

        /// <summary>Highest TPoint any vanilla machine uses (25). Mod injections live above it.</summary>
        internal static int VanillaMaxPoint { get; private set; } = 25;

        /// <summary>True once the tables have been grown beyond the vanilla capacity.</summary>
        internal static bool Enlarged { get; private set; }

        /// <summary>True once the master records are ready (MasterReady).</summary>
        internal static bool MasterSeen { get; private set; }

        /// <summary>True once the console tables are full (no free slot);
        /// cleared on the next table growth.</summary>
        internal static bool Halted { get; private set; }
        private static bool _haltMessageShown;

        /// <summary>Read the pristine table capacity and GameEndYear.</summary>
        internal static void CapturePristineCapacity()
        {
            try
            {
                var arr = GameRefs.HardEnabled;
                // A missing table falls back to the expected vanilla size of 30.
                VanillaCap = arr != null ? arr.Length : 30;
                VanillaGameEndYear = GameRefs.GameEndYear;
                if (VanillaCap != 30)
                    Plugin.Logger.LogWarning("[EndlessCore] Pristine console capacity is " + VanillaCap +
                                             " (expected 30). A game update may have changed the tables - the mod adapts automatically, but please report this.");
                if (VanillaGameEndYear != 20)
                    Plugin.Logger.LogWarning("[EndlessCore] Pristine GameEndYear is " + VanillaGameEndYear +
                                             " (expected 20).");
            }
            catch (Exception ex)
            {
                // GameEndYear keeps its earlier value (20 by default) when reading fails.
                VanillaCap = 30;
                Plugin.Logger.LogError("[EndlessCore] Could not read pristine capacity (" + ex.Message + ") - assuming 30.");
            }
        }

        // ------------------------------------------------------------------ enlargement

        /// <summary>
        /// Grow the console tables to the configured capacity, preserving every existing
        /// entry. Idempotent.
        /// </summary>
        internal static void EnsureEnlarged()
        {
            // The capacity is captured lazily, so growing the tables never uses the unset -1 value
            // as the vanilla size.
            if (VanillaCap <= 0) CapturePristineCapacity();
            int cap = Plugin.CfgEndlessMaxCapacity.Value;
            // The tables are never shrunk below the vanilla size, whatever the configured value.
            if (cap < VanillaCap) cap = VanillaCap;
            try
            {
                var cur = GameRefs.HardEnabled;
                if (cur == null) return;
                // Already large enough. Enlarged is true only if the tables really are larger than
                // vanilla, so a configured cap equal to the vanilla size never counts as enlarged.
                if (cur.Length >= cap) { Enlarged = cur.Length > VanillaCap; return; }

                // Every parallel table is grown to the same length, so any slot index is valid in
                // all of them.
                GameRefs.HardPoint = GrowInt(GameRefs.HardPoint, cap, 0);
                // An empty point index is filled with -1 and an empty maker with -1, while the
                // other tables use 0.
                GameRefs.HardPointIndex = GrowInt(GameRefs.HardPointIndex, cap, -1);
                GameRefs.HardEnabled = GrowInt(GameRefs.HardEnabled, cap, 0);
                GameRefs.HardName = GrowStr(GameRefs.HardName, cap);
                GameRefs.HardCompany = GrowStr(GameRefs.HardCompany, cap);
                GameRefs.HardGraph = GrowInt(GameRefs.HardGraph, cap, 0);
                GameRefs.HardMaker = GrowInt(GameRefs.HardMaker, cap, -1);
                GameRefs.HardKaihatuhi = GrowInt(GameRefs.HardKaihatuhi, cap, 0);
                GameRefs.HardHiyouKeisu = GrowInt(GameRefs.HardHiyouKeisu, cap, 0);
                GameRefs.HardLicenseHave = GrowInt(GameRefs.HardLicenseHave, cap, 0);
                GameRefs.HardLicenseNedan = GrowInt(GameRefs.HardLicenseNedan, cap, 0);
                GameRefs.HardSyukka = GrowInt(GameRefs.HardSyukka, cap, 0);
                GameRefs.HardSigoto = GrowInt(GameRefs.HardSigoto, cap, 0);
                GameRefs.HardNinki = GrowInt(GameRefs.HardNinki, cap, 0);
                GameRefs.HardUpNinki = GrowInt(GameRefs.HardUpNinki, cap, 0);
                GameRefs.HardDevelop = GrowInt(GameRefs.HardDevelop, cap, 0);
                GameRefs.HardDay = GrowInt(GameRefs.HardDay, cap, 0);
                GameRefs.HardYoteiDay = GrowInt(GameRefs.HardYoteiDay, cap, 0);
                GameRefs.HardEndDay = GrowInt(GameRefs.HardEndDay, cap, 0);
                GameRefs.HardLiceSaiko = GrowInt(GameRefs.HardLiceSaiko, cap, 0);
                GameRefs.HardLiceHatubai = GrowInt(GameRefs.HardLiceHatubai, cap, 0);
                GameRefs.HardLiceShikin = GrowInt(GameRefs.HardLiceShikin, cap, 0);
                GameRefs.HardList = GrowInt(GameRefs.HardList, cap, 0);

                Enlarged = true;
                // New space clears a halt, so the next tick resumes any waves that were due while
                // the tables were full.
                if (Halted) { Halted = false; _haltMessageShown = false; } // fresh table space: feed any backlog
                if (Plugin.CfgVerboseLog.Value)
                    Plugin.Logger.LogInfo("[EndlessCore] Console tables enlarged " + cur.Length + " -> " + cap + " slots.");
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("[EndlessCore] Table enlargement failed: " + ex);
            }
        }

        private static Il2CppStructArray<int> GrowInt(Il2CppStructArray<int> src, int cap, int fill)
        {
            var dst = new Il2CppStructArray<int>(cap);
            // Existing entries are copied up to the new length. A null source gives a table made
            // entirely of fill values.
            int n = src != null ? Math.Min(src.Length, cap) : 0;
            for (int i = 0; i < n; i++) dst[i] = src[i];
            for (int i = n; i < cap; i++) dst[i] = fill; // HardPointIndex needs -1 here; HardPoint "0"
            return dst;
        }

        private static Il2CppStringArray GrowStr(Il2CppStringArray src, int cap)
        {
            var dst = new Il2CppStringArray(cap);
            int n = src != null ? Math.Min(src.Length, cap) : 0;
            for (int i = 0; i < n; i++) dst[i] = src[i];
            // New name slots get empty strings, not null.
            for (int i = n; i < cap; i++) dst[i] = "";
            return dst;
        }

        // ------------------------------------------------------------------ session lifecycle

        /// <summary>Master records exist in memory.</summary>
        internal static void MasterReady()
        {
            MasterSeen = true;
            _makerCycle = null;
            // The tables are grown only when both the master switch and endless consoles are on.
            if (Plugin.CfgMasterEnable.Value && Plugin.CfgEndlessEnable.Value) EnsureEnlarged();
        }

        /// <summary>Start-of-session bookkeeping: captures the vanilla point ceiling and resets the
        /// halt state and the daily tick guard.</summary>
        internal static void CaptureSessionBaseline()
        {
            // Points above this ceiling mark mod consoles. A negative result from MaxUsedPoint
            // falls back to 25.
            VanillaMaxPoint = GameRefs.MaxUsedPoint();
            if (VanillaMaxPoint < 0) VanillaMaxPoint = 25;
            Halted = false;
            _haltMessageShown = false;
            _lastTickDay = int.MinValue;
            if (Plugin.CfgVerboseLog.Value)
                Plugin.Logger.LogInfo("[EndlessCore] Session baseline: vanilla max TPoint = " + VanillaMaxPoint +
                                      ", active slots = " + GameRefs.CountActiveSlots());
        }

        internal static bool IsModPoint(int point)
        {
            // Strictly greater than the ceiling: the ceiling point itself is vanilla.
            return point > VanillaMaxPoint;
        }

        internal static bool IsModConsoleSlot(int slot)
        {
            try
            {
                var pt = GameRefs.HardPoint;
                var ena = GameRefs.HardEnabled;
                if (pt == null || ena == null || slot < 0 || slot >= pt.Length) return false;
                // A slot counts as a mod slot only when it is enabled and holds a point above the
                // vanilla ceiling.
                return ena[slot] != 0 && IsModPoint(pt[slot]);
            }
            catch { return false; }
        }

        // ------------------------------------------------------------------ the shared tick
        // May be called from several places; the _lastTickDay guard makes the injection
        // schedule run at most once per in-game day.

        internal static void Tick(GameForm instance)
        {
            if (instance != null) GameRefs.Form = instance; // keep accessor fresh

            // The score lock runs before the enable checks so that turning the master switch off
            // puts back the vanilla GameEndYear instead of leaving a custom value in place.
            if (!Plugin.CfgMasterEnable.Value) { EnforceScoreLock(true); return; }
            EnforceScoreLock(false);
            if (!Plugin.CfgEndlessEnable.Value) return;
            if (!MasterSeen || !Persistence.SessionActive) return;
            // Injection is skipped while a load may still replace the tables. Otherwise slots
            // written now could be overwritten, or the records could end up in the wrong table.
            if (Persistence.InSaveLoadWindow) return;     // a load may still rewrite tables
            int day = GameRefs.TimeDay;
            // The guard compares against the last processed day, so several call sites on the same
            // day do nothing after the first. CaptureSessionBaseline resets it so a newly loaded
            // save is processed even if its day number matches.
            if (day == _lastTickDay) return;              // once per day, regardless of call site
            _lastTickDay = day;

            if (!Enlarged) EnsureEnlarged();
            if (!Enlarged || Halted) return;

            var st = Persistence.State;
            if (st == null) return;
            int lead = Plugin.CfgEndlessLeadWeeks.Value;
            bool advanced = false;
            int lastGen = -1;
            // Catch-up loop: when several waves are overdue (for example after a long skip, or a
            // lead time longer than the interval), every due wave is injected on this one tick.
            // The 4096 bound stops it spinning if the schedule ever fails to move forward.
            for (int safety = 0; safety++ < 4096; )
            {
                EnsureScheduleInit(st);
                // A wave fires LeadWeeks before its release day, so the machines are in the tables
                // ahead of launch. With NextReleaseDay 200 and lead 8, it fires on day 192 or
                // later.
                if (day < st.NextReleaseDay - lead) break;
                if (!InjectWave(st, st.NextReleaseDay, true)) break;
                // Only the newest generation injected on this tick is announced, even when the
                // catch-up loop added several.
                lastGen = st.GenCounter - 1;
                advanced = true;
            }
            if (advanced)
            {
                Persistence.MarkDirty();
                if (Plugin.CfgEndlessNews.Value && lastGen >= 0) AnnounceGeneration(st, lastGen);
            }
            Persistence.FlushIfDirty(false);
        }

        // ------------------------------------------------------------------ score-block lock

        /// <summary>Pin GameEndYear according to the score-lock mode: the vanilla value when forced
        /// or by default, a custom year, or 9999 for "Never".</summary>
        private static void EnforceScoreLock(bool forceVanilla)
        {
            int want;
            // Forced mode ignores the configuration. Any unrecognised mode string also falls back
            // to the vanilla year.
            if (forceVanilla) want = VanillaGameEndYear;
            else switch (Plugin.CfgScoreLockMode.Value)
            {
                case "CustomYear": want = Plugin.CfgScoreLockYear.Value; break;
                case "Never":      want = 9999; break;
                default:           want = VanillaGameEndYear; break;
            }
            if (GameRefs.GameEndYear != want)
            {
                GameRefs.GameEndYear = want;
                // Each new target year is logged once, even though it may be written again
                // whenever the game changes it back.
                if (Plugin.CfgVerboseLog.Value && _scoreLockLogged != want)
                {
                    _scoreLockLogged = want;
                    Plugin.Logger.LogInfo("[ScoreLock] GameEndYear -> " + want);
                }
            }
        }

        // ------------------------------------------------------------------ scheduling / injection

        /// <summary>First-ever injection: anchored to CfgEndlessStartYear/ReleaseMonth (never "now"),
        /// so the very first release is deterministic regardless of when the save was created.</summary>
        private static void EnsureScheduleInit(SidecarState st)
        {
            if (st.NextReleaseDay > 0) return;
            st.NextReleaseDay = GameRefs.ToDay(Plugin.CfgEndlessStartYear.Value, Plugin.CfgEndlessReleaseMonth.Value);
            // The first release day is never set below 4. Because NextReleaseDay of 0 or less
            // means "not initialised", the result must stay positive.
            if (st.NextReleaseDay < 4) st.NextReleaseDay = 4;
        }

        private static bool InjectWave(SidecarState st, int releaseDay, bool silent)
        {
            int gen = st.GenCounter;
            int perWave = Plugin.CfgEndlessPerWave.Value;
            int evN = Plugin.CfgEndlessEvergreenEveryN.Value;
            // every Nth generation is lifespan-free (evergreen)
            bool evergreen = evN > 0 && ((gen + 1) % evN == 0);

            for (int w = 0; w < perWave; w++)
            {
                // A wave cut short by full tables keeps the slots it already placed, so it resumes
                // at the first missing one once there is room.
                if (st.Consoles.Exists(c => c.Uid == WaveUid(gen, w))) continue;
                var rec = BuildRecord(gen, w, releaseDay, evergreen);
                // A null record means no free mod point is left. Both that case and a failed
                // AddHard are treated as full tables and halt the schedule.
                if (rec == null || !InjectRecord(rec))
                {
                    HaltCapacityFull();
                    return false;
                }
                st.Consoles.Add(rec);
                if (Plugin.CfgVerboseLog.Value)
                    Plugin.Logger.LogInfo("[Endless] gen " + gen + " wave-slot " + w + " '" + rec.Name + "' point=" + rec.Point +
                        " rel d" + rec.ReleaseDay + (rec.Evergreen ? " EVERGREEN" : " end d" + rec.EndDayPlanned) +
                        " ship=" + rec.Syukka + " lic=" + rec.LicenseNedan + " fee=" + rec.Kaihatuhi +
                        " coef=" + rec.HiyouKeisu + " pop=" + rec.Ninki + " work=" + rec.Sigoto);
            }
            st.GenCounter = gen + 1;
            // The next release is always counted from this wave's nominal day, not from today, so
            // catch-up keeps the original spacing. Day 192 with a 2-year interval gives 192 + 96 =
            // 288.
            st.NextReleaseDay = releaseDay + Plugin.CfgEndlessIntervalYears.Value * 48;
            return true;
        }

        private static int WaveUid(int gen, int waveIdx) { return gen * 8 + waveIdx + 1; }

        private static ConsoleRecord BuildRecord(int gen, int waveIdx, int releaseDay, bool evergreen)
        {
            int point = NextFreePoint();
            if (point < 0) return null; // table full

            var rec = new ConsoleRecord
            {
                Uid = WaveUid(gen, waveIdx),               // never reused; stable across sessions
                Point = point,
                Gen = gen,
                ReleaseDay = releaseDay,
                Evergreen = evergreen,
                Name = NameForge.Generate(Plugin.CfgEndlessNameTheme.Value, gen, waveIdx, ExistingNames())
            };

            // maker from the live-world maker pool (console slots only), cycled for variety
            var makers = MakerCycle();
            // Makers rotate by 3 per generation and by 1 per wave slot, so consecutive generations
            // tend to get different makers. An empty pool gives maker 0.
            rec.Maker = makers.Count > 0 ? makers[(gen * 3 + waveIdx) % makers.Count] : 0;
            // graph cycled from the configured pool
            var graphs = GraphPool();
            // Graphs rotate by 1 per generation and per wave slot through the configured pool.
            rec.Graph = graphs[(gen + waveIdx) % graphs.Count];

            rec.Syukka = CurveInt(Plugin.CfgStatSyukkaBase.Value, Plugin.CfgStatSyukkaGrowthPct.Value, gen,
                                  Plugin.CfgStatSyukkaCapMillions.Value * 1000000L);
            rec.LicenseNedan = CurveInt(Plugin.CfgStatLicenseBase.Value, Plugin.CfgStatLicenseGrowthPct.Value, gen,
                                        Plugin.CfgStatLicenseCap.Value);
            rec.Kaihatuhi = CurveInt(Plugin.CfgStatDevFeeBase.Value, Plugin.CfgStatDevFeeGrowthPct.Value, gen,
                                     Plugin.CfgStatDevFeeCap.Value);
            rec.HiyouKeisu = CurveInt(Plugin.CfgStatCostCoefBase.Value, Plugin.CfgStatCostCoefGrowthPct.Value, gen,
                                      Plugin.CfgStatCostCoefCap.Value);
            // Popularity and workload grow linearly and are clamped to their caps, unlike the
            // compounding stats above.
            rec.Ninki = Math.Min(Plugin.CfgStatNinkiCap.Value, Plugin.CfgStatNinkiBase.Value + gen * Plugin.CfgStatNinkiGrowth.Value);
            rec.Sigoto = Math.Min(Plugin.CfgStatSigotoCap.Value, Plugin.CfgStatSigotoBase.Value + gen * Plugin.CfgStatSigotoGrowth.Value);

            rec.LiceSaiko = 0;
            rec.LiceHatubai = 0;
            rec.LiceShikin = Plugin.CfgStatFundsGate.Value;

            // lifespan: the configured number of years after release; evergreen models get
            // the -1 sentinel (no end date)
            int lifeDays = Plugin.CfgEndlessLifespanYears.Value * 48;
            // The lifespan is measured from the release day: release day 288 with 5 years gives an
            // end on day 288 + 240 = 528.
            rec.EndDayPlanned = evergreen ? -1 : (releaseDay + lifeDays);

            rec.DynEnabled = 1;
            rec.DynLicenseHave = 0;
            rec.DynDevelop = 0;
            // A new record's dynamic state is seeded from its base stats. InjectRecord then copies
            // it into the slot.
            rec.DynDay = 0;           // a fresh model starts its market curve at week 0
            rec.DynNinki = rec.Ninki;
            rec.DynUpNinki = 0;
            rec.DynSyukka = rec.Syukka;
            return rec;
        }

        /// <summary>Place the record in a free live slot (reassigning its point to the next free
        /// mod point if the current one is in use or not a mod point) and recompute HardMax.</summary>
        internal static bool InjectRecord(ConsoleRecord rec)
        {
            // A stored point is reused only if it is free and still above the vanilla ceiling. A
            // restored record can otherwise collide with a point taken since it was saved.
            if (GameRefs.PointInUse(rec.Point) || !IsModPoint(rec.Point))
            {
                int p = NextFreePoint();
                if (p < 0) return false;
                if (Plugin.CfgVerboseLog.Value && p != rec.Point)
                    Plugin.Logger.LogInfo("[Endless] point " + rec.Point + " unavailable for '" + rec.Name + "', reassigned to " + p);
                rec.Point = p;
            }

            // One year is 48 days and one month is 4 days, and both year and month are 1-based.
            // Day 100 gives year 100/48+1 = 3 and month (100%48)/4+1 = 2.
            int relM = rec.ReleaseDay / 48 + 1, relMo = (rec.ReleaseDay % 48) / 4 + 1;
            int endM, endMo;
            // AddHard gets -1/-1 as the end date for evergreen records and for any record carrying
            // the -1 end sentinel.
            if (rec.Evergreen || rec.EndDayPlanned < 0) { endM = -1; endMo = -1; }
            else { endM = rec.EndDayPlanned / 48 + 1; endMo = (rec.EndDayPlanned % 48) / 4 + 1; }

            int slot = GameRefs.AddHard(
                rec.Point, 1, rec.Name, rec.Maker, rec.Graph,
                relM, relMo, endM, endMo,
                rec.Ninki, rec.Sigoto, rec.Syukka, rec.LicenseNedan, rec.Kaihatuhi, rec.HiyouKeisu,
                rec.LiceSaiko, rec.LiceHatubai, rec.LiceShikin);
            if (slot < 0) return false;
            rec.LiveSlot = slot;

            // dynamic-state continuation (a model restored mid-cycle must not reset its evolution)
            try
            {
                var ena = GameRefs.HardEnabled;
                if (slot < ena.Length)
                {
                    // These writes overwrite the defaults AddHard set for the slot, so a restored
                    // model keeps its market progress. Enabled falls back to 1 when the stored
                    // value is 0.
                    ena[slot] = rec.DynEnabled != 0 ? rec.DynEnabled : 1;
                    GameRefs.HardLicenseHave[slot] = rec.DynLicenseHave;
                    GameRefs.HardDevelop[slot] = rec.DynDevelop;
                    GameRefs.HardDay[slot] = rec.DynDay;
                    GameRefs.HardNinki[slot] = rec.DynNinki;
                    GameRefs.HardUpNinki[slot] = rec.DynUpNinki;
                    // A stored shipment of 0 or less leaves the value AddHard wrote in place.
                    if (rec.DynSyukka > 0) GameRefs.HardSyukka[slot] = rec.DynSyukka;
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogWarning("[Endless] dynamic-state apply failed for '" + rec.Name + "': " + ex.Message);
            }

            // HardMax is recomputed only after a successful placement. The early false returns
            // leave the tables as they were.
            GameRefs.RecomputeHardMax();
            return true;
        }

        private static void HaltCapacityFull()
        {
            Halted = true;
            if (_haltMessageShown) return;
            _haltMessageShown = true;
            Plugin.Logger.LogWarning("[Endless] Console tables are FULL (" +
                (GameRefs.HardEnabled != null ? GameRefs.HardEnabled.Length : 0) +
                " slots). Raise '4. Endless Consoles / MaxTotalConsoles' to continue the timeline.");
            GameRefs.AddMessage("The console market is saturated! (UngodlyEndless: raise MaxTotalConsoles in the F7 menu)");
        }

        private static void AnnounceGeneration(SidecarState st, int gen)
        {
            var names = new List<string>();
            for (int i = 0; i < st.Consoles.Count; i++)
                if (st.Consoles[i].Gen == gen) names.Add(st.Consoles[i].Name);
            if (names.Count == 0) return;
            string joined = string.Join(" and ", names);
            GameRefs.AddMessage("Industry buzz: " + joined + (names.Count > 1 ? " are" : " is") +
                                " in the works! A new hardware generation approaches.");
        }

        // ------------------------------------------------------------------ dev commands

        /// <summary>F7 "Inject a console generation NOW": injects a wave releasing 8 weeks from
        /// today and pushes the next scheduled wave back by at least the configured interval.</summary>
        internal static bool InjectNow(out string message)
        {
            message = "";
            if (!Plugin.CfgMasterEnable.Value || !Plugin.CfgEndlessEnable.Value) { message = "Endless consoles are disabled."; return false; }
            if (!Persistence.SessionActive || !MasterSeen) { message = "Load a game first."; return false; }
            EnsureEnlarged();
            if (!Enlarged) { message = "Table enlargement failed - see log."; return false; }
            var st = Persistence.State;
            if (st == null) { message = "No session state."; return false; }
            EnsureScheduleInit(st);

            // Days here are weeks, so +8 means 8 weeks, which the announcement calls 2 months.
            int releaseDay = GameRefs.TimeDay + 8; // 8 weeks from today
            // InjectWave moves the schedule to this wave's day plus the interval, so the regular
            // schedule is put back before the push below.
            int scheduled = st.NextReleaseDay;
            if (!InjectWave(st, releaseDay, false)) { message = "Console tables are full - raise MaxTotalConsoles."; return false; }
            st.NextReleaseDay = scheduled;
            int interval = Plugin.CfgEndlessIntervalYears.Value * 48;
            // The scheduled wave is only ever pushed later, never earlier, so a manual injection
            // cannot pull the next regular wave forward.
            if (st.NextReleaseDay < releaseDay + interval) st.NextReleaseDay = releaseDay + interval;
            Persistence.MarkDirty();
            // Flushed immediately with force, because a manual injection does not wait for the
            // next tick.
            Persistence.FlushIfDirty(true);
            var last = st.Consoles.Count > 0 ? st.Consoles[st.Consoles.Count - 1] : null;
            if (Plugin.CfgEndlessNews.Value && last != null)
                GameRefs.AddMessage("Surprise reveal! " + last.Name + " launches in 2 months!");
            message = "Generation " + (st.GenCounter - 1) + " injected - releasing in 8 weeks.";
            return true;
        }

        // ------------------------------------------------------------------ helpers

        /// <summary>Lowest point above the vanilla ceiling that is not in use (bounded by the
        /// table size); -1 if there is none.</summary>
        internal static int NextFreePoint()
        {
            var idx = GameRefs.HardPointIndex;
            int len = idx != null ? idx.Length : 0;
            // Points are bounded by the length of the point index, since a point is used as an
            // index into that table.
            for (int p = VanillaMaxPoint + 1; p < len; p++)
                if (!GameRefs.PointInUse(p)) return p;
            return -1;
        }

        private static HashSet<string> ExistingNames()
        {
            // Names are compared case-insensitively, so a generated name never differs from an
            // existing one only by case.
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                var names = GameRefs.HardName;
                var ena = GameRefs.HardEnabled;
                if (names != null && ena != null)
                {
                    int n = Math.Min(names.Length, ena.Length);
                    for (int i = 0; i < n; i++)
                        if (ena[i] != 0 && !string.IsNullOrEmpty(names[i])) set.Add(names[i]);
                }
                var st = Persistence.State;
                if (st != null)
                    for (int i = 0; i < st.Consoles.Count; i++)
                        if (!string.IsNullOrEmpty(st.Consoles[i].Name)) set.Add(st.Consoles[i].Name);
            }
            catch { }
            return set;
        }

        private static List<int> _makerCycle;

        /// <summary>Live-world console maker ids: distinct, sorted HardMaker values over enabled
        /// vanilla console slots (0 if none). Cached until MasterReady resets it.</summary>
        private static List<int> MakerCycle()
        {
            // The cache is rebuilt only when it is missing or empty. Clearing it in MasterReady
            // makes a newly loaded world rescan its makers.
            if (_makerCycle != null && _makerCycle.Count > 0) return _makerCycle;
            var ids = new List<int>();
            try
            {
                var mk = GameRefs.HardMaker;
                var ena = GameRefs.HardEnabled;
                var pt = GameRefs.HardPoint;
                if (mk != null && ena != null && pt != null)
                {
                    int n = Math.Min(mk.Length, Math.Min(ena.Length, pt.Length));
                    for (int i = 0; i < n; i++)
                        if (ena[i] != 0 && !IsModPoint(pt[i]) && mk[i] >= 0 && !ids.Contains(mk[i])) ids.Add(mk[i]);
                }
            }
            catch { }
            // The list is never empty, so the modulo in BuildRecord cannot divide by zero.
            if (ids.Count == 0) ids.Add(0);
            ids.Sort();
            _makerCycle = ids;
            return ids;
        }

        private static List<int> GraphPool()
        {
            var list = new List<int>();
            try
            {
                string[] parts = (Plugin.CfgEndlessGraphPool.Value ?? "").Split(',');
                foreach (var s in parts)
                {
                    int v;
                    // Only graph ids 0 to 7 are accepted, and duplicates are dropped. If nothing
                    // valid is configured, the pool falls back to 1 to 6.
                    if (int.TryParse(s.Trim(), out v) && v >= 0 && v <= 7 && !list.Contains(v)) list.Add(v);
                }
            }
            catch { }
            if (list.Count == 0) { list.Add(1); list.Add(2); list.Add(3); list.Add(4); list.Add(5); list.Add(6); }
            return list;
        }

        /// <summary>base*(1+growthPct/100)^gen, clamped to [0,cap]; NaN/Inf-safe.</summary>
        private static int CurveInt(int baseVal, int growthPct, double gen, long cap)
        {
            // Growth compounds per generation: base 100 at 10% for gen 2 gives 100 * 1.1^2 = 121.
            double v = baseVal * Math.Pow(1.0 + growthPct / 100.0, gen);
            // NaN, infinity or anything above the cap becomes the cap; the result is then clamped
            // to int range and to zero or above.
            if (double.IsNaN(v) || double.IsInfinity(v) || v > cap) v = cap;
            long r = (long)v;
            if (r > int.MaxValue) r = int.MaxValue;
            if (r < 0) r = 0;
            return (int)r;
        }

        internal static int CapacityTotal
        {
            get { var a = GameRefs.HardEnabled; return a == null ? 0 : a.Length; }
        }

        internal static int CapacityUsed
        {
            get { return GameRefs.CountActiveSlots(); }
        }

        /// <summary>Weeks until the next scheduled injection (wave fires at
        /// NextReleaseDay - LeadWeeks); -1 without an active session.</summary>
        internal static int NextInjectionEtaWeeks()
        {
            var st = Persistence.State;
            if (st == null || !Persistence.SessionActive) return -1;
            // Before the schedule is set up, the estimate uses the configured start anchor that
            // EnsureScheduleInit will use. The result is never below 0.
            if (st.NextReleaseDay <= 0) // not yet initialized: first wave's nominal week
                return System.Math.Max(0, GameRefs.ToDay(
                    Plugin.CfgEndlessStartYear.Value, Plugin.CfgEndlessReleaseMonth.Value)
                    - Plugin.CfgEndlessLeadWeeks.Value - GameRefs.TimeDay);
            return System.Math.Max(0, st.NextReleaseDay - Plugin.CfgEndlessLeadWeeks.Value - GameRefs.TimeDay);
        }

        private static int _lastTickDay = int.MinValue;
        private static int _scoreLockLogged = int.MinValue;
    }
}
