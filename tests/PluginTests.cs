/*
 * Checks the plugin's host integration. It covers config creation and read-back, the Harmony
 * patches on the save, load, init, week, score and ending methods, the hotkey-driven GUI window,
 * and removal of the patches on Unload. Tests drive the GUI through Host key presses, clicks and
 * typing, and read the rendered screen text.
 */
using System.Text.RegularExpressions;
using form;
using HarmonyLib;
using UngodlyEndless;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PluginTests
    {
        /// <summary>
        /// These are the game methods the plugin patches. Each name is looked up on GameManager
        /// first, then on GameForm.
        /// </summary>
        private static readonly string[] Hooked = { "SaveGameData", "LoadGameData", "MasterInit", "WeekProc", "HiScoreSave", "EndingEnd" };

        private static IEnumerable<System.Reflection.MethodBase> HookedMethods()
        {
            return Hooked.Select(n => (System.Reflection.MethodBase)(typeof(GameManager).GetMethod(n) ?? typeof(GameForm).GetMethod(n)));
        }

        [Fact]
        public void Load_writes_every_option_creates_the_root_and_patches_at_pristine_capacity()
        {
            using var w = new World(boot: false);
            string cfg = File.ReadAllText(w.CfgFile);
            // Counting "# Setting type" headers confirms that all 48 options were written to the
            // config file on the first load.
            Assert.Equal(48, Regex.Matches(cfg, "^# Setting type", RegexOptions.Multiline).Count);
            Assert.Contains("MaxTotalConsoles = 96", cfg);
            Assert.True(Directory.Exists(w.Root));
            Assert.Contains("pristine console capacity 30, endless capacity 96, score-lock mode Never", w.Log.ToString());
            // Loading alone does not enlarge the tables; enlargement waits for MasterInit.
            Assert.Equal(30, GameForm.HardEnabled.Length);
            Assert.All(HookedMethods(), m => Assert.Contains(Plugin.Guid, Harmony.GetPatchInfo(m).Owners));
            Host.Press(KeyCode.F7);
            Assert.Contains("[Save Config]  [Close]", w.Show());
        }

        [Fact]
        public void Saved_values_are_read_back_and_a_bad_hotkey_falls_back_to_F7()
        {
            using var w = new World("[4. Endless Consoles]\nIntervalYears = 7\n\n[8. GUI]\nHotkey = NoSuchKey\n");
            Assert.Equal(7, Plugin.CfgEndlessIntervalYears.Value);
            // An unknown key name falls back to F7 and logs a warning instead of failing the load.
            Assert.Equal(KeyCode.F7, Plugin.GuiKey);
            Assert.Contains("[Warning:UngodlyEndless] [Config] Could not parse GuiHotkey 'NoSuchKey', falling back to F7.", w.Log.ToString());
            // A setting changed at runtime is picked up by GuiKey, and the lowercase "home" still
            // resolves to KeyCode.Home.
            Plugin.CfgGuiHotkey.Value = "home";
            Assert.Equal(KeyCode.Home, Plugin.GuiKey);
        }

        [Fact]
        public void Steppers_pushed_past_their_range_are_clamped()
        {
            using var w = new World();
            w.OpenTab("Endless");
            // The nth argument picks the second "++" on the Endless tab. Five presses stop at the
            // interval's upper bound of 20.
            for (int i = 0; i < 5; i++) w.Click("++", 2);
            Assert.Equal(20, Plugin.CfgEndlessIntervalYears.Value);
            // Three presses of the first "--" stop the start year at its lower bound of 1.
            for (int i = 0; i < 3; i++) w.Click("--", 1);
            Assert.Equal(1, Plugin.CfgEndlessStartYear.Value);
        }

        [Fact]
        public void Raising_MaxTotalConsoles_grows_enlarged_tables_only()
        {
            using var w = new World();
            w.OpenTab("Endless");
            // The seventh "++" raises MaxTotalConsoles, and the enlarged tables grow to 160 at
            // once without a restart.
            w.Click("++", 7);
            Assert.Equal(160, GameForm.HardEnabled.Length);
            Assert.Equal(160, GameForm.HardName.Length);

            using var off = new World("[4. Endless Consoles]\nEnable = false\n");
            // With endless mode disabled, raising the capacity leaves the pristine 30-slot tables
            // unchanged.
            Plugin.CfgEndlessMaxCapacity.Value = 128;
            Assert.Equal(30, GameForm.HardEnabled.Length);
        }

        [Fact]
        public void Hotkey_toggles_the_window_whose_tabs_and_rows_act_as_labelled()
        {
            using var w = new World();
            Assert.Equal("", w.Show());
            Host.Press(KeyCode.F7);
            Assert.Contains("[Status]  [Score Lock]  [Endless]  [Stats Curve]  [Prestige]  [Data + Help]", w.Show());
            Assert.Contains("No game loaded yet.", w.Show());
            Assert.Contains("Custom year  (1 - 999, used by CustomYear mode)", w.Click("Score Lock"));
            // One "change" click moves the score-lock mode from the default Never to Vanilla.
            w.Click("change");
            Assert.Equal("Vanilla", Plugin.CfgScoreLockMode.Value);
            Assert.Contains("[[X]  Enable endless console generations (the heart of this mod)]", w.Click("Endless"));
            w.Click("[X]  Enable endless console generations (the heart of this mod)");
            Assert.False(Plugin.CfgEndlessEnable.Value);
            // Typed text goes into the open text field, here the graph pool, and is applied on the
            // next frame.
            Host.Type("3, 5");
            w.Show();
            Assert.Equal("3, 5", Plugin.CfgEndlessGraphPool.Value);
            Assert.Contains("Install base (units shipped = your sales ceiling)", w.Click("Stats Curve"));
            Assert.Contains("No package armed.", w.Click("Prestige"));
            Assert.Contains("GUI scale: 1.00", w.Click("Data + Help"));
            w.Click("+");
            Assert.Contains("GUI scale: 1.05", w.Show());

            File.Delete(w.CfgFile);
            // Saving from the GUI writes the file again after it was deleted, including the
            // Vanilla mode set above.
            Assert.Contains("Config saved to BepInEx/config/jalvarix.gds.ungodlyendless.cfg.", w.Click("Save Config"));
            Assert.Contains("Mode = Vanilla", File.ReadAllText(w.CfgFile));
            w.Click("Close");
            Assert.Equal("", w.Show());
            Host.Press(KeyCode.F7);
            Assert.NotEqual("", w.Show());
            w.Click("X");
            Assert.Equal("", w.Show());
        }

        [Fact]
        public void Unload_removes_every_patch()
        {
            using var w = new World();
            GameManager.NewGame(1);
            w.Plugin.Unload();
            // GetPatchInfo can return null once no patch remains, so a null result counts as an
            // empty owner list.
            Assert.All(HookedMethods(), m => Assert.DoesNotContain(Plugin.Guid, (IEnumerable<string>)Harmony.GetPatchInfo(m)?.Owners ?? new string[0]));
            GameForm.GameEndYear = 20;
            w.Weeks(1);
            // With the patches gone, WeekProc leaves GameEndYear at 20 instead of pinning it.
            Assert.Equal(20, GameForm.GameEndYear);
        }
    }
}
