/*
 * Drives the endless-console feature through a full host boot. Each test builds a World, starts a
 * game and advances time with Weeks or ToDay, then reads GameForm's static tables and the sidecar
 * JSON. Tests share those statics, so each fresh World resets them before the plugin loads. The
 * scenarios cover table enlargement at MasterInit, the score-lock modes, and wave scheduling with
 * stats growth. They also cover catch-up and halting at the capacity limit, name generation, and
 * manual wave injection from the GUI.
 */
using System.Text.Json;
using form;
using UngodlyEndless;
using Xunit;

namespace Tests
{
    public class EndlessTests
    {
        /// <summary>
        /// Converts a calendar date to the game's day counter, at 48 days per year and 4 per month.
        /// For example, Day(21, 4) = 20*48 + 3*4 = 972, which is the default first release day
        /// asserted below.
        /// </summary>
        private static int Day(int year, int month) { return (year - 1) * 48 + (month - 1) * 4; }

        [Fact]
        public void Master_ready_enlarges_every_console_table_keeping_the_vanilla_consoles()
        {
            using var w = new World(boot: false);
            // Before MasterInit the tables still have the pristine length of 30, so the
            // enlargement must happen inside the MasterInit hook.
            Assert.Equal(30, GameForm.HardEnabled.Length);
            w.Game.MasterInit();
            Assert.True(EndlessCore.Enlarged);
            Assert.All(new[] { GameForm.HardPoint.Length, GameForm.HardPointIndex.Length, GameForm.HardSyukka.Length, GameForm.HardList.Length,
                               GameForm.HardEndDay.Length, GameForm.HardName.Length, GameForm.HardCompany.Length }, n => Assert.Equal(96, n));
            // HardMax stays at 26, and every slot past the vanilla entries is filled with -1 or ""
            // rather than left as default zeros.
            Assert.Equal(26, GameForm.HardMax);
            Assert.Equal(25, GameForm.HardPointIndex[25]);
            Assert.Equal(-1, GameForm.HardPointIndex[60]);
            Assert.Equal(-1, GameForm.HardMaker[60]);
            Assert.Equal("", GameForm.HardName[60]);
        }

        [Fact]
        public void Score_lock_pins_GameEndYear_and_the_records_follow_it()
        {
            using var w = new World();
            GameManager.NewGame(1);
            // Under the default "Never" mode, GameEndYear is pinned to 9999 once the game runs.
            // That lets a release in year 21 still enter the high-score table.
            w.ToDay(Day(21, 1));
            Assert.Equal(9999, GameForm.GameEndYear);
            w.Game.ReleaseGame("Late Hit", 0, 1, 3000000);
            w.Weeks(1);
            Assert.Equal("Late Hit", GameForm.HiScoreName[0]);

            // Switching to Vanilla puts GameEndYear back to 20 within a week. A later, bigger hit
            // is then kept out of the records because year 21 is past the end year.
            Plugin.CfgScoreLockMode.Value = "Vanilla";
            w.Game.ReleaseGame("Frozen Hit", 0, 1, 5000000);
            w.Weeks(1);
            Assert.Equal(20, GameForm.GameEndYear);
            Assert.Equal("Late Hit", GameForm.HiScoreName[0]);

            // Under CustomYear 30 the records are recomputed on the next week, so the
            // earlier-blocked 5,000,000 hit now takes first place.
            Plugin.CfgScoreLockMode.Value = "CustomYear";
            Plugin.CfgScoreLockYear.Value = 30;
            w.Weeks(1);
            Assert.Equal(30, GameForm.GameEndYear);
            Assert.Equal("Frozen Hit", GameForm.HiScoreName[0]);

            // Turning the master switch off overrides the Never mode, and GameEndYear falls back
            // to the vanilla 20.
            Plugin.CfgScoreLockMode.Value = "Never";
            Plugin.CfgMasterEnable.Value = false;
            w.Weeks(1);
            Assert.Equal(20, GameForm.GameEndYear);
        }

        [Fact]
        public void Waves_arrive_ahead_of_release_on_the_stats_curve_with_lifespans_and_news()
        {
            using var w = new World("[4. Endless Consoles]\nConsolesPerWave = 2\nEvergreenEveryN = 2\n");
            GameManager.NewGame(1);
            int release = Day(21, 4);
            // The wave is announced exactly 48 days (one year) before release. One day earlier the
            // tables hold no modded console, and the next week adds both of them.
            w.ToDay(release - 48 - 1);
            Assert.Empty(w.ModSlots());
            w.Weeks(1);
            var gen0 = w.ModSlots();
            Assert.Equal(new[] { 26, 27 }, gen0);
            foreach (int s in gen0)
            {
                Assert.Equal(1, GameForm.HardEnabled[s]);
                Assert.Equal(release, GameForm.HardYoteiDay[s]);
                // A lifespan of 6 years gives an end day of 972 + 288 = 1260 for generation 0.
                Assert.Equal(release + 6 * 48, GameForm.HardEndDay[s]);
                Assert.Equal(20000000, GameForm.HardSyukka[s]);
                Assert.Equal(640000, GameForm.HardLicenseNedan[s]);
            }
            Assert.NotEqual(GameForm.HardMaker[26], GameForm.HardMaker[27]);
            // The graph values are taken in order from the graph pool, one per console in the
            // wave.
            Assert.Equal(new[] { 1, 2 }, new[] { GameForm.HardGraph[26], GameForm.HardGraph[27] });
            Assert.Equal("Industry buzz: " + GameForm.HardName[26] + " and " + GameForm.HardName[27] +
                         " are in the works! A new hardware generation approaches.", GameForm.Messages.Last());

            w.ToDay(release);
            Assert.Equal(2, GameForm.HardEnabled[26]);
            // Generation 1 releases 2*48 days after generation 0, so it is announced at release +
            // 48. With EvergreenEveryN = 2 it gets end day -1, meaning it never retires.
            w.ToDay(release + 2 * 48 - 48);
            var gen1 = w.ModSlots().Skip(2).ToList();
            Assert.Equal(2, gen1.Count);
            Assert.All(gen1, s => Assert.Equal(-1, GameForm.HardEndDay[s]));
            // The stats grow per generation. Units shipped rise 20,000,000 × 1.12 = 22,400,000,
            // and the license fee rises 640,000 × 1.1 = 704,000.
            Assert.Equal(22400000, GameForm.HardSyukka[gen1[0]]);
            Assert.Equal(704000, GameForm.HardLicenseNedan[gen1[0]]);
            Assert.Equal(15900, GameForm.HardKaihatuhi[gen1[0]]);
            Assert.Equal(13, GameForm.HardNinki[gen1[0]]);
            w.ToDay(release + 6 * 48);
            // HardEnabled moves from 1 (announced) to 2 at release, then to 3 on the end day.
            Assert.Equal(3, GameForm.HardEnabled[26]);
        }

        [Fact]
        public void Overdue_waves_catch_up_and_full_tables_halt_until_capacity_is_raised()
        {
            using var w = new World("[4. Endless Consoles]\nEnable = false\nMaxTotalConsoles = 32\n");
            GameManager.NewGame(1);
            w.ToDay(Day(26, 1));
            Plugin.CfgEndlessEnable.Value = true;
            int before = GameForm.Messages.Count;
            w.Weeks(1);
            // When endless mode is enabled late, at Day(26,1), one week creates every overdue wave
            // at once. These are the 2-year releases at years 21, 23 and 25, with a single news
            // message for all of them.
            Assert.Equal(3, w.ModSlots().Count);
            Assert.Equal(new[] { Day(21, 4), Day(23, 4), Day(25, 4) }, w.ModSlots().Select(s => GameForm.HardYoteiDay[s]));
            Assert.Single(GameForm.Messages.Skip(before));

            // With MaxTotalConsoles 32, only slots 26–31 are free, so six waves fill the tables.
            // The scheduler then halts and posts the saturation message.
            w.ToDay(Day(33, 1));
            Assert.Equal(6, w.ModSlots().Count);
            Assert.True(EndlessCore.Halted);
            Assert.Contains("The console market is saturated! (UngodlyEndless: raise MaxTotalConsoles in the F7 menu)", GameForm.Messages);

            Plugin.CfgEndlessMaxCapacity.Value = 48;
            // After capacity is raised, one week clears the halt and adds the seventh wave at its
            // scheduled Day(33,4). The skipped weeks are not counted from the raise.
            w.Weeks(1);
            Assert.False(EndlessCore.Halted);
            Assert.Equal(7, w.ModSlots().Count);
            Assert.Equal(Day(33, 4), GameForm.HardYoteiDay[w.ModSlots().Last()]);
        }

        [Fact]
        public void A_wave_cut_short_by_full_tables_resumes_at_its_missing_slots()
        {
            using var w = new World("[4. Endless Consoles]\nConsolesPerWave = 4\nMaxTotalConsoles = 32\n");
            GameManager.NewGame(1);
            // Generation 0 takes four slots, but generation 1 only fits two of its four before
            // capacity 32 runs out.
            w.ToDay(Day(23, 4));
            Assert.Equal(6, w.ModSlots().Count);
            Assert.True(EndlessCore.Halted);

            Plugin.CfgEndlessMaxCapacity.Value = 48;
            w.Weeks(1);
            Assert.Equal(8, w.ModSlots().Count);
            // The resumed wave fills only its two missing consoles, with no duplicate uid.
            // GenCounter stays at 2, so the partial wave was not counted twice.
            Assert.Equal(8, Persistence.State.Consoles.Select(c => c.Uid).Distinct().Count());
            Assert.Equal(2, Persistence.State.GenCounter);
        }

        [Fact]
        public void Custom_names_come_first_then_the_theme_with_no_two_alike()
        {
            using var w = new World("[4. Endless Consoles]\nNameTheme = Mythic\nConsolesPerWave = 4\nIntervalYears = 1\n",
                files: ("UngodlyEndless.CustomNames.json", "[\"Dreamcube\", \" \", \"DREAMCUBE\", \"Hypercore\", \"Mk Zero\"]"));
            GameManager.NewGame(1);
            // With a 1-year interval, generation 1 (release Day(22,4)) is announced at Day(21,4),
            // giving 2 × 4 = 8 consoles.
            w.ToDay(Day(22, 4) - 48);
            var names = w.ModNames();
            Assert.Equal(8, names.Count);
            // The blank entry and the case-insensitive duplicate "DREAMCUBE" are dropped. The
            // three remaining custom names are used first, in file order.
            Assert.Equal(new[] { "Dreamcube", "Hypercore", "Mk Zero" }, names.Take(3));
            Assert.Contains("Hydra", names);
            Assert.Equal(8, names.Distinct(StringComparer.OrdinalIgnoreCase).Count());
            w.OpenTab("Endless");
            // All three loaded names were used, so none remain unused.
            Assert.Contains("3 loaded, 0 unused.", w.Show());
        }

        [Fact]
        public void A_used_up_bank_still_gives_fresh_names_and_a_bad_names_file_gives_none()
        {
            using var w = new World(boot: false, files: ("UngodlyEndless.CustomNames.json", "{ not a list"));
            // A names file that is not a JSON list logs a NameForge warning and loads zero names
            // instead of throwing.
            Assert.Contains("[Warning:UngodlyEndless] [NameForge]", w.Log.ToString());
            Assert.Equal(0, NameForge.CustomNamesLoaded);
            var taken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < 30; i++)
            {
                string name = NameForge.Generate("Retro", 0, 0, taken);
                Assert.DoesNotContain(name, taken);
                // Names are stored upper-cased, so the case-insensitive set still matches. This
                // checks that 30 calls never repeat a name despite the empty custom bank.
                taken.Add(name.ToUpperInvariant());
            }
        }

        [Fact]
        public void Inject_Console_Wave_NOW_adds_a_generation_releasing_in_8_weeks()
        {
            using var w = new World();
            w.OpenTab("Status");
            Assert.Contains("Load a game first.", w.Click("Inject Console Wave NOW"));
            GameManager.NewGame(1);
            w.Weeks(10);
            // Injecting creates one console and releases it at Day(1,5), with a matching news
            // line.
            Assert.Contains("Generation 0 injected - releasing in 8 weeks.", w.Click("Inject Console Wave NOW"));
            int slot = Assert.Single(w.ModSlots());
            Assert.Equal(Day(1, 5), GameForm.HardYoteiDay[slot]);
            Assert.Equal("Surprise reveal! " + GameForm.HardName[slot] + " launches in 2 months!", GameForm.Messages.Last());
            var st = JsonSerializer.Deserialize<SidecarState>(w.Sidecar(1));
            Assert.Equal(1, st.GenCounter);
            // The saved NextReleaseDay is still Day(21,4), so an injected wave raises GenCounter
            // without moving the regular schedule.
            Assert.Equal(Day(21, 4), st.NextReleaseDay);
        }
    }
}
