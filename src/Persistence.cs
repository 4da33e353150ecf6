/*
 * Keeps the game's console tables at stock length while the game reads or writes a save, and
 * stores mod-added consoles in a per-slot JSON file next to it. Each save or load hook group
 * shares static state: a snapshot of the enlarged table references (_saveSnap or _loadSnap), the
 * clamped GameHard originals and the InSaveLoadWindow flag. A Prefix therefore has to be closed by
 * its Postfix or Finalizer before another Prefix can take a snapshot. State is the working model
 * between saves: harvesting copies live table values into its records, WriteSidecar serializes it,
 * and a load either rebuilds it from the file and re-injects it or replaces it with a fresh model.
 * Other code asks for writes between saves through MarkDirty and FlushIfDirty, and those writes go
 * to CurrentSaveId.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using BepInEx.Logging;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UngodlyEndless
{
    /// <summary>
    /// Owns all save/load plumbing:
    ///
    ///   SAVE path (Prefix/Postfix/Finalizer of GameManager.SaveGameData):
    ///     - Prefix: harvest the dynamic state of mod consoles into the in-memory sidecar model,
    ///       record which game entries point at mod consoles, then install a vanilla-length
    ///       view (tables cut to VanillaCap, orphan HardPointIndex cleared, HardList filtered
    ///       to vanilla). The game serializes that view, so the save stream stays stock-shaped.
    ///     - Postfix: restore the enlarged tables and write slot&lt;id&gt;.json.
    ///     - Finalizer: on a game exception, restore the enlarged tables.
    ///
    ///   LOAD path (Prefix/Postfix/Finalizer of GameManager.LoadGameData):
    ///     - Prefix: install the same vanilla-length view so the slot's stream aligns.
    ///     - Postfix: re-enlarge the tables and read slot&lt;id&gt;.json:
    ///         * existing run -> re-inject mod consoles in generation order, then restore the
    ///           game entries that pointed at them and recompute HardMax.
    ///         * fresh run -> start an empty sidecar model and apply prestige grants.
    ///     - Finalizer: on a game exception, drop the load snapshot.
    /// </summary>
    internal static class Persistence
    {
        /// <summary>
        /// Directory that holds the slot&lt;id&gt;.json files. It is set outside this class, and
        /// EnsureRoot creates it when it is first needed.
        /// </summary>
        internal static string RootPath;

        /// <summary>
        /// -1 means no slot is known yet, and FlushIfDirty refuses to write while it stays
        /// negative. OnLoadPostfix and OnSavePostfix set it, so a later flush goes to the slot that
        /// was last loaded or saved.
        /// </summary>
        internal static int CurrentSaveId = -1;
        /// <summary>
        /// Working sidecar model for the current run. It is null until the first load, and a load
        /// either replaces it with the file's contents or with a fresh model.
        /// </summary>
        internal static SidecarState State;
        /// <summary>True while a loaded run's data is active (false at the title screen).</summary>
        internal static bool SessionActive;
        /// <summary>
        /// True from a save/load Prefix until the matching Postfix or Finalizer has run.
        /// </summary>
        internal static bool InSaveLoadWindow;

        /// <summary>
        /// Lenient on read, since it accepts any key casing, comments and trailing commas, so a
        /// slot file that was edited by hand still parses. Writes are indented.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOpts = new JsonSerializerOptions
        {
            WriteIndented = true,
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        };

        /// <summary>
        /// Set by MarkDirty and cleared only after a write succeeds or when writing is turned off.
        /// A failed write leaves it set, so the next FlushIfDirty tries again.
        /// </summary>
        private static bool _dirty;

        /// <summary>
        /// Non-null only between a save Prefix that found enlarged tables and the matching
        /// RestoreAfterSave. The Prefix treats a non-null value as an open save and does nothing.
        /// </summary>
        private static BigSnapshot _saveSnap;
        /// <summary>
        /// Load counterpart of _saveSnap. OnLoadPostfix and OnLoadFinalizer discard it without
        /// reassigning, because the Postfix enlarges the tables again itself.
        /// </summary>
        private static BigSnapshot _loadSnap;

        // ------------------------------------------------------------------ paths

        internal static void EnsureRoot()
        {
            // A failure is only logged; the write that follows then fails on its own and is caught
            // in WriteSidecar.
            try
            {
                if (!Directory.Exists(RootPath)) Directory.CreateDirectory(RootPath);
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("[Persistence] Cannot create " + RootPath + ": " + ex.Message);
            }
        }

        private static string SlotPath(int id) { return Path.Combine(RootPath, "slot" + id + ".json"); }

        internal static void MarkDirty() { _dirty = true; }

        /// <summary>Write the sidecar now if anything changed since the last write.
        /// Cheap when clean (one bool check).</summary>
        internal static void FlushIfDirty(bool force)
        {
            // force bypasses only the dirty check; the enable and slot checks below still apply.
            if (!_dirty && !force) return;
            // Clearing the flag here keeps later calls to the one-bool fast path while writing is
            // turned off or no slot is known.
            if (!Plugin.CfgSidecarEnable.Value) { _dirty = false; return; }
            if (State == null || CurrentSaveId < 0) { _dirty = false; return; }
            WriteSidecar(CurrentSaveId);
        }

        private static void WriteSidecar(int id)
        {
            try
            {
                // These stamps are written into every file. LastSavedTimeDay is what OnLoadPostfix
                // compares against the current day to tell a stale file from a continuing run.
                State.SaveId = id;
                State.VanillaCap = EndlessCore.VanillaCap;
                State.LastSavedTimeDay = GameRefs.TimeDay;
                EnsureRoot();
                string path = SlotPath(id);
                File.WriteAllText(path, JsonSerializer.Serialize(State, JsonOpts));
                // Reached only after the file write returns, so an exception keeps the model
                // marked dirty.
                _dirty = false;
                if (Plugin.CfgVerboseLog.Value)
                    Plugin.Logger.LogInfo("[Persistence] slot" + id + ".json written (" + State.Consoles.Count +
                              " console(s), gen " + State.GenCounter + ", prestige L" + State.PrestigeLevel + ")");
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("[Persistence] Sidecar write failed for slot " + id + ": " + ex.Message);
            }
        }

        private static SidecarState ReadSidecar(int id)
        {
            try
            {
                string path = SlotPath(id);
                // A missing file is not an error: the caller treats null as having no sidecar for
                // this slot.
                if (!File.Exists(path)) return null;
                SidecarState s = JsonSerializer.Deserialize<SidecarState>(File.ReadAllText(path), JsonOpts);
                if (s != null)
                {
                    // Replaces lists left out of the JSON with empty ones, so callers such as
                    // ReinjectConsoles and the fresh-run check can use Count without null tests.
                    if (s.Consoles == null) s.Consoles = new List<ConsoleRecord>();
                    if (s.GameHardRemaps == null) s.GameHardRemaps = new List<GameHardRemap>();
                }
                return s;
            }
            catch (Exception ex)
            {
                // A corrupt or unreadable file is reported as a warning and handled like a missing
                // one. The file itself is left on disk until the next write overwrites it.
                Plugin.Logger.LogWarning("[Persistence] Sidecar read failed for slot " + id + " (" + ex.Message +
                         ") - starting clean for this slot.");
                return null;
            }
        }

        // ------------------------------------------------------------------ shim

        /// <summary>Are the pinned tables enlarged at all?</summary>
        private static bool TablesEnlarged()
        {
            // HardEnabled's length stands in for all the tables. Example: VanillaCap 30 and a
            // length of 60 give true; a length of 30, or VanillaCap 0, gives false.
            Il2CppStructArray<int> en = GameRefs.HardEnabled;
            return en != null && EndlessCore.VanillaCap > 0
                   && en.Length > EndlessCore.VanillaCap;
        }

        // ------------------------------------------------------------------ view building

        private static BigSnapshot Snapshot()
        {
            // Stores references to the current arrays, not copies. InstallVanillaView assigns new
            // cut arrays instead of editing these in place, so the snapshot still holds the full
            // enlarged data. GameHard is not part of the snapshot because it is edited in place.
            return new BigSnapshot
            {
                Point = GameRefs.HardPoint, PointIndex = GameRefs.HardPointIndex,
                Enabled = GameRefs.HardEnabled, Name = GameRefs.HardName, Company = GameRefs.HardCompany,
                Graph = GameRefs.HardGraph, Maker = GameRefs.HardMaker, Kaihatuhi = GameRefs.HardKaihatuhi,
                HiyouKeisu = GameRefs.HardHiyouKeisu, LicenseHave = GameRefs.HardLicenseHave,
                LicenseNedan = GameRefs.HardLicenseNedan, Syukka = GameRefs.HardSyukka, Sigoto = GameRefs.HardSigoto,
                Ninki = GameRefs.HardNinki, UpNinki = GameRefs.HardUpNinki, Develop = GameRefs.HardDevelop,
                Day = GameRefs.HardDay, YoteiDay = GameRefs.HardYoteiDay, EndDay = GameRefs.HardEndDay,
                LiceSaiko = GameRefs.HardLiceSaiko, LiceHatubai = GameRefs.HardLiceHatubai,
                LiceShikin = GameRefs.HardLiceShikin, List = GameRefs.HardList,
                HardMax = GameRefs.HardMax, HardIndex = GameRefs.HardIndex, HardListMax = GameRefs.HardListMax,
            };
        }

        /// <summary>
        /// Puts back every field that Snapshot captured. A table added to BigSnapshot has to be
        /// added here, in Snapshot and in InstallVanillaView, or it is either left cut after a save
        /// or never cut at all.
        /// </summary>
        private static void Reassign(BigSnapshot s)
        {
            GameRefs.HardPoint = s.Point; GameRefs.HardPointIndex = s.PointIndex; GameRefs.HardEnabled = s.Enabled;
            GameRefs.HardName = s.Name; GameRefs.HardCompany = s.Company; GameRefs.HardGraph = s.Graph;
            GameRefs.HardMaker = s.Maker; GameRefs.HardKaihatuhi = s.Kaihatuhi; GameRefs.HardHiyouKeisu = s.HiyouKeisu;
            GameRefs.HardLicenseHave = s.LicenseHave; GameRefs.HardLicenseNedan = s.LicenseNedan;
            GameRefs.HardSyukka = s.Syukka; GameRefs.HardSigoto = s.Sigoto; GameRefs.HardNinki = s.Ninki;
            GameRefs.HardUpNinki = s.UpNinki; GameRefs.HardDevelop = s.Develop; GameRefs.HardDay = s.Day;
            GameRefs.HardYoteiDay = s.YoteiDay; GameRefs.HardEndDay = s.EndDay; GameRefs.HardLiceSaiko = s.LiceSaiko;
            GameRefs.HardLiceHatubai = s.LiceHatubai; GameRefs.HardLiceShikin = s.LiceShikin; GameRefs.HardList = s.List;
            GameRefs.HardMax = s.HardMax; GameRefs.HardIndex = s.HardIndex; GameRefs.HardListMax = s.HardListMax;
        }

        /// <summary>
        /// Always returns a new array of exactly cap entries. Example: a source of 60 with cap 30
        /// copies entries 0 to 29; a source of 20 copies 20 entries; a null source copies none.
        /// </summary>
        private static Il2CppStructArray<int> CutInt(Il2CppStructArray<int> src, int cap)
        {
            var dst = new Il2CppStructArray<int>(cap);
            int n = src == null ? 0 : Math.Min(src.Length, cap);
            for (int i = 0; i < n; i++) dst[i] = src[i];
            return dst;
        }

        /// <summary>
        /// Same as CutInt, except that slots past the copied part are filled with "" so the cut
        /// view holds no null strings in those slots.
        /// </summary>
        private static Il2CppStringArray CutStr(Il2CppStringArray src, int cap)
        {
            var dst = new Il2CppStringArray(cap);
            int n = src == null ? 0 : Math.Min(src.Length, cap);
            for (int i = 0; i < n; i++) dst[i] = src[i];
            for (int i = n; i < cap; i++) dst[i] = "";
            return dst;
        }

        /// <summary>Vanilla-length view: tables cut to cap, orphan pointer indices cleared,
        /// HardMax/HardListMax recomputed so the game's loops stay inside the view.</summary>
        private static void InstallVanillaView(int cap)
        {
            // HardPointIndex is indexed by point id and holds slot numbers; HardPoint holds the
            // point id for each slot. Both are cut first so the loops below can edit them.
            Il2CppStructArray<int> hp = CutInt(GameRefs.HardPoint, cap);
            Il2CppStructArray<int> hpi = CutInt(GameRefs.HardPointIndex, cap);
            // A point whose slot lies past the view would otherwise point outside the cut tables,
            // so its entry becomes -1.
            for (int i = 0; i < cap; i++)
                if (hpi[i] >= cap) hpi[i] = -1;
            // Mod consoles placed in free slots below cap are left out of the view as well; the
            // sidecar carries them.
            Il2CppStructArray<int> he = CutInt(GameRefs.HardEnabled, cap);
            // For a mod console that sits below cap, its slot is turned off in the view and the
            // point index entry that pointed back at it is cleared.
            for (int i = 0; i < cap; i++)
                if (EndlessCore.IsModConsoleSlot(i)) { he[i] = 0; if (hp[i] < cap) hpi[hp[i]] = -1; }

            // The full list and its count are read before HardList is replaced.
            Il2CppStructArray<int> fullList = GameRefs.HardList;
            int fullListMax = GameRefs.HardListMax;
            var hl = new Il2CppStructArray<int>(cap);
            int hlMax = 0;
            if (fullList != null)
            {
                // Bounded by both the recorded count and the real array length, and stops once the
                // view list is full.
                int total = Math.Min(fullListMax, fullList.Length);
                for (int i = 0; i < total && hlMax < cap; i++)
                {
                    int s = fullList[i];
                    // Mod slots (>= cap) are dropped and the rest are packed to the front, keeping
                    // their order. Example: list [2, 40, 5] with cap 30 becomes [2, 5] with
                    // HardListMax 2. Slots below cap that hold a mod console are dropped too.
                    if (s >= 0 && s < cap && !EndlessCore.IsModConsoleSlot(s)) hl[hlMax++] = s;
                }
            }

            // Every table is swapped for a new cut array. The enlarged originals survive only
            // through the snapshot the caller has taken, so a caller has to take that snapshot
            // before calling this.
            GameRefs.HardPoint = hp; GameRefs.HardPointIndex = hpi;
            GameRefs.HardEnabled = he;
            GameRefs.HardName = CutStr(GameRefs.HardName, cap);
            GameRefs.HardCompany = CutStr(GameRefs.HardCompany, cap);
            GameRefs.HardGraph = CutInt(GameRefs.HardGraph, cap);
            GameRefs.HardMaker = CutInt(GameRefs.HardMaker, cap);
            GameRefs.HardKaihatuhi = CutInt(GameRefs.HardKaihatuhi, cap);
            GameRefs.HardHiyouKeisu = CutInt(GameRefs.HardHiyouKeisu, cap);
            GameRefs.HardLicenseHave = CutInt(GameRefs.HardLicenseHave, cap);
            GameRefs.HardLicenseNedan = CutInt(GameRefs.HardLicenseNedan, cap);
            GameRefs.HardSyukka = CutInt(GameRefs.HardSyukka, cap);
            GameRefs.HardSigoto = CutInt(GameRefs.HardSigoto, cap);
            GameRefs.HardNinki = CutInt(GameRefs.HardNinki, cap);
            GameRefs.HardUpNinki = CutInt(GameRefs.HardUpNinki, cap);
            GameRefs.HardDevelop = CutInt(GameRefs.HardDevelop, cap);
            GameRefs.HardDay = CutInt(GameRefs.HardDay, cap);
            GameRefs.HardYoteiDay = CutInt(GameRefs.HardYoteiDay, cap);
            GameRefs.HardEndDay = CutInt(GameRefs.HardEndDay, cap);
            GameRefs.HardLiceSaiko = CutInt(GameRefs.HardLiceSaiko, cap);
            GameRefs.HardLiceHatubai = CutInt(GameRefs.HardLiceHatubai, cap);
            GameRefs.HardLiceShikin = CutInt(GameRefs.HardLiceShikin, cap);
            GameRefs.HardList = hl; GameRefs.HardListMax = hlMax;
            // HardMax becomes the highest enabled slot plus one. Example: enabled [1, 0, 1, 0]
            // gives 3, and an all-zero table gives 0.
            int max = 0;
            Il2CppStructArray<int> en = GameRefs.HardEnabled;
            for (int i = 0; i < en.Length; i++) if (en[i] != 0) max = i + 1;
            GameRefs.HardMax = max;
            if (GameRefs.HardIndex >= cap) GameRefs.HardIndex = -1; // selection happens after load; clear stale high index
        }

        // ------------------------------------------------------------------ remap-aware rewrite

        // original slot for each clamped GameHard index; captured at save time
        private static readonly Dictionary<int, int> _gameHardOriginals = new Dictionary<int, int>();

        // ------------------------------------------------------------------ SAVE hooks

        internal static void OnSavePrefix(int id)
        {
            // Anything thrown below is logged and swallowed, so the game's save still runs. If the
            // snapshot was already taken, the Postfix or Finalizer still restores the tables.
            try
            {
                // Never nest snapshots: a second Prefix within the same save would capture
                // the already-cut view instead of the enlarged tables.
                if (_saveSnap != null) return;
                // The flag is raised even on the pass-through path, and OnSavePostfix lowers it
                // again.
                InSaveLoadWindow = true;
                if (!TablesEnlarged()) return; // no mod expansion present: pure pass-through
                int cap = EndlessCore.VanillaCap;
                // Harvest runs while the tables are still enlarged and before the clamp pass. It
                // fills in each record's LiveSlot, which FindRecordBySlot uses just below.
                HarvestConsoleState();
                _saveSnap = Snapshot();
                _gameHardOriginals.Clear();
                // Remaps are rebuilt from scratch on every save, so the file describes only the
                // references that exist at this save.
                if (State != null) State.GameHardRemaps.Clear();
                // Fallback slot is the one GameRefs.SlotOfPoint gives for point 0. If that slot
                // lies outside the view, slot 0 is used.
                int safeGame = GameRefs.SlotOfPoint(0);
                if (safeGame < 0 || safeGame >= cap) safeGame = 0;
                try
                {
                    Il2CppStructArray<int> ge = GameRefs.GameEnabled, gh = GameRefs.GameHard;
                    if (ge != null && gh != null)
                    {
                        int n = Math.Min(ge.Length, gh.Length);
                        for (int i = 0; i < n; i++)
                        {
                            // Only enabled game entries with a non-negative console slot are
                            // looked at.
                            if (ge[i] == 0) continue;
                            int hard = gh[i];
                            if (hard < 0) continue;
                            // A reference is written to the sidecar only when a record can be
                            // found; it stores the console's Uid, not its slot, because slots can
                            // differ after re-injection.
                            if (EndlessCore.IsModConsoleSlot(hard))
                            {
                                ConsoleRecord rec = FindRecordBySlot(hard);
                                if (rec != null && State != null)
                                    State.GameHardRemaps.Add(new GameHardRemap { GameIndex = i, ConsoleUid = rec.Uid });
                            }
                            // Every reference at or past cap or on a mod console is clamped,
                            // including ones with no sidecar record; those are restored after the
                            // save from _gameHardOriginals but are not rebuilt on a later load.
                            if (hard >= cap || EndlessCore.IsModConsoleSlot(hard))
                            {
                                // Remembered so RestoreAfterSave can put the real slot back; only
                                // the stream the game writes sees safeGame.
                                _gameHardOriginals[i] = hard;
                                gh[i] = safeGame; // vanilla stand-in while the view is installed
                            }
                        }
                    }
                }
                catch (Exception ex) { Plugin.Logger.LogWarning("[Persistence] GameHard clamp pass failed: " + ex.Message); }
                // Called only after the snapshot and the clamp pass, because it replaces the live
                // tables with cut copies.
                InstallVanillaView(cap);
                if (Plugin.CfgVerboseLog.Value)
                    Plugin.Logger.LogInfo("[Persistence] SAVE slot " + id + ": vanilla view installed (" + cap +
                              " slots, " + _gameHardOriginals.Count + " GameHard ref(s) clamped)");
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("[Persistence] OnSavePrefix failed: " + ex);
            }
        }

        internal static void OnSavePostfix(int id)
        {
            // Tables are restored before the sidecar is written; this runs even when the sidecar
            // is turned off.
            RestoreAfterSave();
            try
            {
                if (State != null && Plugin.CfgSidecarEnable.Value)
                {
                    // Saving into a different slot moves later flushes to that slot.
                    CurrentSaveId = id;
                    // Written on every save when the sidecar is on, whether or not anything is
                    // dirty.
                    WriteSidecar(id);
                }
            }
            catch (Exception ex) { Plugin.Logger.LogError("[Persistence] Sidecar write after save failed: " + ex.Message); }
            InSaveLoadWindow = false;
        }

        internal static void OnSaveFinalizer(Exception __exception)
        {
            // Harmony passes the game's exception here. On a normal finish the Postfix has already
            // restored everything, so there is nothing to do.
            if (__exception != null)
            {
                Plugin.Logger.LogError("[Persistence] Game threw during SaveGameData: " + __exception.Message);
                RestoreAfterSave();
                InSaveLoadWindow = false;
            }
        }

        private static void RestoreAfterSave()
        {
            // No snapshot means the Prefix passed through or has already been undone, so this is a
            // no-op.
            if (_saveSnap == null) return;
            try
            {
                // Snapshot first, then the in-place GameHard edits are undone, and HardMax is
                // recomputed last against the enlarged tables.
                Reassign(_saveSnap);
                foreach (KeyValuePair<int, int> kv in _gameHardOriginals)
                {
                    Il2CppStructArray<int> gh = GameRefs.GameHard;
                    if (gh != null && kv.Key >= 0 && kv.Key < gh.Length)
                        gh[kv.Key] = kv.Value;
                }
                // Cleared so a later save does not restore stale entries.
                _gameHardOriginals.Clear();
                GameRefs.RecomputeHardMax();
            }
            catch (Exception ex) { Plugin.Logger.LogError("[Persistence] Restore-after-save failed: " + ex); }
            finally { _saveSnap = null; }
        }

        /// <summary>Find the sidecar record for a live slot (by recorded LiveSlot or original
        /// Point id).</summary>
        private static ConsoleRecord FindRecordBySlot(int slot)
        {
            // Two lookups in order: the LiveSlot recorded by the last harvest or injection, then
            // the point id currently stored at that slot. The first record that matches wins.
            if (State == null) return null;
            for (int i = 0; i < State.Consoles.Count; i++)
                if (State.Consoles[i].LiveSlot == slot) return State.Consoles[i];
            try
            {
                Il2CppStructArray<int> hp = GameRefs.HardPoint;
                // A slot outside HardPoint, or any exception during the lookup, gives null, so the
                // caller skips the entry.
                if (hp != null && slot >= 0 && slot < hp.Length)
                {
                    int pt = hp[slot];
                    for (int i = 0; i < State.Consoles.Count; i++)
                        if (State.Consoles[i].Point == pt) return State.Consoles[i];
                }
            }
            catch { }
            return null;
        }

        // ------------------------------------------------------------------ harvest (live -> sidecar model)

        private static void HarvestConsoleState()
        {
            // No model means there are no records to fill, so the live values are not kept.
            if (State == null) return;
            try
            {
                Il2CppStructArray<int> enabled = GameRefs.HardEnabled;
                Il2CppStructArray<int> pts = GameRefs.HardPoint;
                Il2CppStructArray<int> lic = GameRefs.HardLicenseHave;
                Il2CppStructArray<int> dev = GameRefs.HardDevelop;
                Il2CppStructArray<int> day = GameRefs.HardDay;
                Il2CppStructArray<int> ninki = GameRefs.HardNinki;
                Il2CppStructArray<int> upn = GameRefs.HardUpNinki;
                Il2CppStructArray<int> syu = GameRefs.HardSyukka;
                // Only HardEnabled and HardPoint are checked for null; the other tables are read
                // at the same index.
                if (enabled == null || pts == null) return;
                int n = enabled.Length;
                for (int i = 0; i < n; i++)
                {
                    if (enabled[i] == 0) continue;
                    // Only slots whose point GameRefs classes as a mod point are harvested; stock
                    // consoles stay in the game's own save.
                    if (!EndlessCore.IsModPoint(pts[i])) continue;
                    ConsoleRecord rec = FindRecordBySlot(i);
                    if (rec == null) continue; // no sidecar record - nothing to persist
                    // LiveSlot is refreshed here so the clamp pass in OnSavePrefix can find the
                    // record by slot.
                    rec.LiveSlot = i;
                    rec.DynEnabled = enabled[i];
                    rec.DynLicenseHave = lic[i];
                    rec.DynDevelop = dev[i];
                    rec.DynDay = day[i];
                    rec.DynNinki = ninki[i];
                    rec.DynUpNinki = upn[i];
                    rec.DynSyukka = syu[i];
                }
            }
            catch (Exception ex) { Plugin.Logger.LogWarning("[Persistence] Harvest failed: " + ex.Message); }
        }

        // ------------------------------------------------------------------ LOAD hooks

        internal static void OnLoadPrefix(int id)
        {
            try
            {
                // As with saves, the flag and SessionActive are set on every path that gets past
                // this guard; a Prefix that returns here changes nothing.
                if (_loadSnap != null) return; // never nest snapshots (same idea as save)
                InSaveLoadWindow = true;
                // The session counts as inactive until OnLoadPostfix has rebuilt State.
                SessionActive = false;
                if (!TablesEnlarged()) return;
                // The snapshot is only the guard that marks an open load; neither the Postfix nor
                // the Finalizer reassigns it.
                _loadSnap = Snapshot();
                // Vanilla length so the slot's stream lines up with the tables it is read into.
                InstallVanillaView(EndlessCore.VanillaCap);
                if (Plugin.CfgVerboseLog.Value)
                    Plugin.Logger.LogInfo("[Persistence] LOAD slot " + id + ": vanilla view installed for stream alignment");
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("[Persistence] OnLoadPrefix failed: " + ex);
            }
        }

        internal static void OnLoadPostfix(int id)
        {
            try
            {
                _loadSnap = null; // Prefix's snapshot is spent; everything below starts from a clean view
                // The tables are enlarged again only when both the master and endless switches are
                // on; otherwise they stay at the vanilla view the Prefix installed.
                if (Plugin.CfgMasterEnable.Value && Plugin.CfgEndlessEnable.Value) EndlessCore.EnsureEnlarged();
                EndlessCore.CaptureSessionBaseline();

                CurrentSaveId = id;
                SidecarState loaded = Plugin.CfgSidecarEnable.Value ? ReadSidecar(id) : null;
                int day = GameRefs.TimeDay;
                // A run is fresh only while the day is within the window value. In that case it
                // also has to have no sidecar, an empty one, or one saved later than day plus the
                // window. Example: window 4 and day 2 with a file saved on day 100 gives 100 > 6,
                // so it is fresh. The same day with a file from day 3 that holds consoles is not
                // fresh.
                bool fresh = day <= Plugin.CfgPrestigeFreshWindowWeeks.Value && (loaded == null
                             || loaded.Consoles.Count == 0
                             || loaded.LastSavedTimeDay > day + Plugin.CfgPrestigeFreshWindowWeeks.Value);
                if (fresh)
                {
                    // The old file's consoles and remaps are dropped, and they are overwritten on
                    // the next flush.
                    State = new SidecarState { SaveId = id };
                    if (loaded != null)
                    {
                        // The old run is being overwritten by this new one: its data resets.
                        State.PrestigeLevel = 0;
                    }
                    if (Plugin.CfgVerboseLog.Value)
                        Plugin.Logger.LogInfo("[Persistence] slot " + id + " day " + day + ": FRESH RUN detected" +
                                  (loaded != null ? " (stale sidecar discarded)" : ""));
                    // Prestige grants are applied to the new model before it is marked dirty, so
                    // the flush below writes them.
                    if (Plugin.CfgMasterEnable.Value) Prestige.TryApplyToFreshRun(State);
                    MarkDirty();
                }
                else
                {
                    // A missing file on a run that is not fresh gets an empty model, so nothing is
                    // re-injected.
                    State = loaded ?? new SidecarState { SaveId = id };
                    // Re-injection needs enlarged tables as well as both switches. Otherwise the
                    // records stay in State and are written back unchanged.
                    if (Plugin.CfgMasterEnable.Value && Plugin.CfgEndlessEnable.Value && EndlessCore.Enlarged)
                        ReinjectConsoles();
                }
                SessionActive = true;
                FlushIfDirty(false); // persist day-0 state for a fresh run
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("[Persistence] OnLoadPostfix failed: " + ex);
                // A failed load still leaves a model and an active session, so code that reads
                // State has something to work with.
                State = State ?? new SidecarState { SaveId = id };
                SessionActive = true;
            }
            finally
            {
                // The window is always closed here, whether the load succeeded or failed.
                InSaveLoadWindow = false;
            }
        }

        internal static void OnLoadFinalizer(Exception __exception)
        {
            if (__exception != null)
            {
                Plugin.Logger.LogError("[Persistence] Game threw during LoadGameData: " + __exception.Message);
                // The tables are not reassigned, so they keep whatever the failed load left in
                // place.
                _loadSnap = null;
                InSaveLoadWindow = false;
            }
        }

        private static void ReinjectConsoles()
        {
            if (State == null || State.Consoles.Count == 0) return;
            // Injection runs in generation order and then by Uid. Example: (Gen 1, Uid 7), (Gen 0,
            // Uid 9) and (Gen 1, Uid 3) inject as (0,9), (1,3), (1,7). The sorted order stays in
            // State and in the next file.
            State.Consoles.Sort(delegate(ConsoleRecord a, ConsoleRecord b)
            {
                return a.Gen == b.Gen ? a.Uid.CompareTo(b.Uid) : a.Gen.CompareTo(b.Gen);
            });
            int injected = 0;
            for (int i = 0; i < State.Consoles.Count; i++)
            {
                ConsoleRecord rec = State.Consoles[i];
                // Reset before the injection attempt, so a record that fails to inject keeps -1.
                rec.LiveSlot = -1;
                if (EndlessCore.InjectRecord(rec)) injected++;
                else
                {
                    Plugin.Logger.LogWarning("[Persistence] Could not re-inject '" + rec.Name +
                             "' (tables full?). It stays in the sidecar and will retry next load.");
                    // The first failure stops the loop; the records after it are kept in State and
                    // written again.
                    break; // no point continuing; remaining records stay for the next attempt
                }
            }
            // Resolve GameHard remaps for injected consoles (records whose LiveSlot is set now).
            int remaps = 0;
            try
            {
                Il2CppStructArray<int> ge = GameRefs.GameEnabled, gh = GameRefs.GameHard;
                if (ge != null && gh != null && State.GameHardRemaps.Count > 0)
                {
                    // Maps each console's Uid to the slot it now holds, because the remaps saved
                    // by OnSavePrefix refer to consoles by Uid.
                    var uid2Live = new Dictionary<int, int>();
                    for (int i = 0; i < State.Consoles.Count; i++)
                        if (State.Consoles[i].LiveSlot >= 0) uid2Live[State.Consoles[i].Uid] = State.Consoles[i].LiveSlot;
                    for (int i = 0; i < State.GameHardRemaps.Count; i++)
                    {
                        GameHardRemap rm = State.GameHardRemaps[i];
                        int liveSlot;
                        // Remaps whose console did not come back, whose game index is out of
                        // range, or whose game entry is turned off are skipped, and they stay in
                        // the list.
                        if (!uid2Live.TryGetValue(rm.ConsoleUid, out liveSlot)) continue;
                        if (rm.GameIndex < 0 || rm.GameIndex >= gh.Length) continue;
                        if (rm.GameIndex < ge.Length && ge[rm.GameIndex] == 0) continue;
                        gh[rm.GameIndex] = liveSlot;
                        remaps++;
                    }
                }
            }
            catch (Exception ex) { Plugin.Logger.LogWarning("[Persistence] GameHard remap resolve failed: " + ex.Message); }
            // Runs even if no remaps were applied, since the injected consoles may have changed
            // the enabled tables.
            GameRefs.RecomputeHardMax();
            if (Plugin.CfgVerboseLog.Value)
                Plugin.Logger.LogInfo("[Persistence] slot " + CurrentSaveId + ": re-injected " + injected + "/" +
                          State.Consoles.Count + " console(s), restored " + remaps + " game ref(s)");
        }

        // ------------------------------------------------------------------ Ending state

        /// <summary>Records that the ending was reached in this slot and persists it once.</summary>
        internal static void OnEndingSeen()
        {
            // Without a model there is nowhere to record the flag, and nothing is written.
            if (State == null) return;      // session not active
            if (!State.EndingSeen)
            {
                State.EndingSeen = true;
                MarkDirty();
                // Forced so the flag reaches disk at once instead of waiting for the next save. It
                // is still skipped when the sidecar is turned off or no slot is known.
                FlushIfDirty(force: true);
                if (Plugin.CfgVerboseLog.Value)
                    Plugin.Logger.LogInfo("[Persistence] Ending marked as seen for slot " + CurrentSaveId);
            }
        }

        /// <summary>True if the ending was recorded for this slot or the game's own ending
        /// flag is set.</summary>
        internal static bool EndingSeenThisSlot => (State != null && State.EndingSeen) || GameRefs.EndingFlagSet;

        /// <summary>
        /// References to every per-slot console table plus the three counters. RestoreAfterSave
        /// uses it to put the enlarged state back once the game has finished with the vanilla view.
        /// </summary>
        private class BigSnapshot
        {
            public Il2CppStructArray<int> Point;
            public Il2CppStructArray<int> PointIndex;
            public Il2CppStructArray<int> Enabled;
            public Il2CppStructArray<int> Graph;
            public Il2CppStructArray<int> Maker;
            public Il2CppStructArray<int> Kaihatuhi;
            public Il2CppStructArray<int> HiyouKeisu;
            public Il2CppStructArray<int> LicenseHave;
            public Il2CppStructArray<int> LicenseNedan;
            public Il2CppStructArray<int> Syukka;
            public Il2CppStructArray<int> Sigoto;
            public Il2CppStructArray<int> Ninki;
            public Il2CppStructArray<int> UpNinki;
            public Il2CppStructArray<int> Develop;
            public Il2CppStructArray<int> Day;
            public Il2CppStructArray<int> YoteiDay;
            public Il2CppStructArray<int> EndDay;
            public Il2CppStructArray<int> LiceSaiko;
            public Il2CppStructArray<int> LiceHatubai;
            public Il2CppStructArray<int> LiceShikin;
            public Il2CppStructArray<int> List;
            public Il2CppStringArray Name;
            public Il2CppStringArray Company;
            public int HardMax;
            public int HardIndex;
            public int HardListMax;
        }
    }
}
