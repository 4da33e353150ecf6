/*
 * Covers the prestige bank, which stores funds and fans from a finished save and pays them into
 * the next new game. A test banks through the Status tab buttons. It then starts a new game and
 * checks the funds, fans, records and sidecar, and confirms that prestige.json is disarmed.
 * Banking needs a loaded game and, by default, the finale seen on that save.
 */
using System.Text.Json;
using form;
using UngodlyEndless;
using Xunit;

namespace Tests
{
    public class PrestigeTests
    {
        [Fact]
        public void A_banked_package_pays_the_next_new_game_with_the_level_bonus_and_disarms()
        {
            using var w = new World("[7. Prestige]\nKeepEndlessGeneration = true\n");
            GameManager.NewGame(1);
            w.Game.ReleaseGame("Legend", 0, 3, 9500000);
            GameForm.KaishaFanMax = 40000;
            // Reaching day 960 runs the finale, which banking requires by default.
            w.ToDay(20 * 48);
            w.OpenTab("Status");
            w.Click("Bank Prestige...");
            // Banking takes 10,000 of the 40,000 fans. The level bonus raises the 1,000,000 banked
            // funds by 5%, to 1,050,000, for level 1.
            Assert.Contains("Prestige L1 banked: 1000000 funds + 10000 fans.", w.Click("YES - BANK IT"));
            Assert.Contains("ARMED - L1, 1,050,000 funds + 10,000 fans from 'New Studio'", w.Show());

            GameManager.NewGame(2);
            // The payout is added on top of the new game's 500,000 starting funds.
            Assert.Equal(500000 + 1050000, GameForm.Shikin);
            Assert.Equal(10000, GameForm.KaishaFanMax);
            Assert.Equal(("Legend", 9500000), (GameForm.HiScoreName[0], GameForm.HiScoreValue[0]));
            Assert.Equal(10000000, GameForm.HiScoreShikin);
            Assert.Equal(1, GameForm.GenreLevel[3]);
            var st = JsonSerializer.Deserialize<SidecarState>(w.Sidecar(2));
            // KeepEndlessGeneration carries GenCounter 1 into the new save along with the prestige
            // level.
            Assert.Equal((1, 1), (st.PrestigeLevel, st.GenCounter));
            Assert.False(Prestige.Bank.Armed);
            Assert.Contains("\"Armed\": false", File.ReadAllText(Path.Combine(w.Root, "prestige.json")));
            Assert.Contains("Prestige level 1!", GameForm.Messages.Last());
        }

        [Fact]
        public void Banking_is_refused_without_a_game_or_the_finale_and_a_cancelled_package_pays_nothing()
        {
            using var w = new World();
            w.OpenTab("Status");
            Assert.Contains("Load a game first.", w.Click("Bank Prestige..."));
            GameManager.NewGame(1);
            Assert.Contains("See the Year 20 finale on this save first", w.Click("Bank Prestige..."));

            // With the finale requirement turned off, a package can be banked without seeing the
            // finale.
            Plugin.CfgRequireEndingForPrestige.Value = false;
            w.Click("Bank Prestige...");
            w.Click("YES - BANK IT");
            Assert.True(Prestige.Bank.Armed);
            w.Click("Cancel Banked Package");
            Assert.False(Prestige.Bank.Armed);
            GameManager.NewGame(2);
            // The cancelled package pays nothing, so the new game starts with the base 500,000
            // only.
            Assert.Equal(500000, GameForm.Shikin);
        }
    }
}
