/*
 * Checks how the plugin splits save data between the game's own save stream and a per-slot sidecar
 * JSON. Each test drives GameManager's save, load and new-game calls and then compares the live
 * tables with what the sidecar records. The tests also cover the finale flag, which the Status tab
 * can re-arm or mark as seen.
 */
using System.Text.Json;
using form;
using UngodlyEndless;
using Xunit;

namespace Tests
{
    public class PersistenceTests
    {
        private static int Day(int year, int month) { return (year - 1) * 48 + (month - 1) * 4; }

        /// <summary>
        /// Deserializes the sidecar written for a save slot id.
        /// </summary>
        private static SidecarState Read(World w, int id) { return JsonSerializer.Deserialize<SidecarState>(w.Sidecar(id)); }

        [Fact]
        public void Save_writes_a_vanilla_stream_and_a_sidecar_with_live_state_and_game_remaps()
        {
            using var w = new World();
            GameManager.NewGame(1);
            // Ten days past generation 0's release, so one modded console exists and is live.
            w.ToDay(Day(21, 4) + 10);
            int slot = Assert.Single(w.ModSlots());
            int game = w.Game.ReleaseGame("Launch Title", slot, 2, 800000);
            GameManager.SaveGameData(1);

            Assert.Equal(96, GameForm.HardEnabled.Length);
            // Saving leaves the live tables enlarged and the console released, so play goes on
            // unchanged after a save.
            Assert.Equal(2, GameForm.HardEnabled[slot]);
            Assert.Equal(slot, GameForm.GameHard[game]);
            var st = Read(w, 1);
            var rec = Assert.Single(st.Consoles);
            // The sidecar keeps the console's name, live state 2, day value 10 and the slot it
            // occupied, so a load can put it back in place.
            Assert.Equal((GameForm.HardName[slot], 2, 10, slot), (rec.Name, rec.DynEnabled, rec.DynDay, rec.LiveSlot));
            var remap = Assert.Single(st.GameHardRemaps);
            // A game on a modded console is recorded as a remap from game index to console uid,
            // not as a raw slot number.
            Assert.Equal((game, rec.Uid), (remap.GameIndex, remap.ConsoleUid));

            // The stream is what the game without the plugin reads back into its 30-slot tables.
            w.Plugin.Unload();
            GameForm.Reset();
            GameManager.LoadGameData(1);
            Assert.Equal((Day(21, 4) + 10, 1300000L, "New Studio"), (GameForm.TimeDay, GameForm.Shikin, GameForm.KaishaName));
            Assert.Empty(w.ModSlots());
            Assert.Equal(26, GameForm.HardMax);
            // Read without the plugin, the game's hardware reads 0, because the stream carries
            // only the vanilla 30-slot data.
            Assert.Equal(0, GameForm.GameHard[game]);
        }

        [Fact]
        public void Load_reinjects_consoles_in_order_with_live_state_and_a_new_game_drops_the_stale_sidecar()
        {
            using var w = new World("[4. Endless Consoles]\nIntervalYears = 1\nMaxTotalConsoles = 32\n");
            GameManager.NewGame(1);
            w.ToDay(Day(26, 4));
            var slots = w.ModSlots();
            // A 1-year interval from year 21 gives releases in years 21–26, which fill the six
            // free slots under a cap of 32.
            Assert.Equal(6, slots.Count);
            var names = w.ModNames();
            var days = slots.Select(s => GameForm.HardDay[s]).ToList();
            int game = w.Game.ReleaseGame("Port", slots[4], 1, 1000);
            GameManager.SaveGameData(1);

            GameManager.NewGame(2);
            Assert.Empty(w.ModSlots());
            // Starting game 2 clears the modded consoles, so the load has to re-inject them from
            // the sidecar rather than find them still present.
            GameManager.LoadGameData(1);
            Assert.Equal(slots, w.ModSlots());
            Assert.Equal(names, w.ModNames());
            Assert.Equal(days, slots.Select(s => GameForm.HardDay[s]));
            // The remap sends the game back to the same console slot it was released on.
            Assert.Equal(slots[4], GameForm.GameHard[game]);
            Assert.Equal(Day(26, 4), GameForm.TimeDay);

            // A new game on slot 1 overwrites that slot's sidecar with an empty state, so a stale
            // sidecar is not re-applied on the next load.
            GameManager.NewGame(1);
            Assert.Empty(w.ModSlots());
            var fresh = Read(w, 1);
            Assert.Empty(fresh.Consoles);
            Assert.Equal(0, fresh.GenCounter);
        }

        [Fact]
        public void The_finale_is_recorded_Replay_Ending_rearms_it_and_Mark_Ending_Seen_runs_it()
        {
            using var w = new World();
            w.OpenTab("Status");
            w.Click("Replay Ending (re-arm finale)");
            Assert.Contains("Could not touch the flag - load a game first.", w.Click("YES - REPLAY"));
            GameManager.NewGame(1);
            // Day 960 is Day(21,1). By then the finale has run, the flag is set, and the sidecar
            // records it as seen.
            w.ToDay(20 * 48);
            Assert.Equal(1, GameForm.EndingFlag);
            Assert.True(Read(w, 1).EndingSeen);

            w.Click("Replay Ending (re-arm finale)");
            w.Click("YES - REPLAY");
            // Re-arming clears the game's flag but keeps EndingSeen. The next week sets the flag
            // again, so the finale runs once more.
            Assert.Equal(0, GameForm.EndingFlag);
            Assert.Contains("finale flag clear  /  seen on this save: YES", w.Show());
            w.Weeks(1);
            Assert.Equal(1, GameForm.EndingFlag);

            GameManager.NewGame(2);
            Assert.False(Read(w, 2).EndingSeen);
            // "Mark Ending Seen" sets both the game flag and the sidecar flag for a save that
            // never reached the finale.
            Assert.Contains("Ending marked as seen", w.Click("Mark Ending Seen"));
            Assert.Equal(1, GameForm.EndingFlag);
            Assert.True(Read(w, 2).EndingSeen);
        }
    }
}
