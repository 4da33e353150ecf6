// The example host: does the chainloader's and the host game's part, and no more. It loads the
// plugin, boots the game, then plays the player's commands from stdin, one a line.
using System.Globalization;
using BepInEx;
using form;
using UnityEngine;
using UngodlyEndless;

// The run folder is the first argument, or run under the working directory. Config and saves both
// go beneath it, and both paths must be set before the plugin is built, because BasePlugin's
// constructor opens the config file under Paths.ConfigPath.
string dir = Path.GetFullPath(args.Length > 0 ? args[0] : "run");
Paths.ConfigPath = Path.Combine(dir, "BepInEx", "config");
GameManager.SaveDir = Path.Combine(dir, "saves");

// Load runs before MasterInit, so the hooks applied in Load are already in place when MasterInit
// runs and its postfix hands the form to GameRefs.
var plugin = new Plugin();
plugin.Load();
var game = new GameForm();
game.MasterInit();

// Counts the feed messages already printed, so after each command only the new tail of
// GameForm.Messages is echoed.
int shown = 0;
string line;
while ((line = Console.ReadLine()) != null)
{
    string text = line.Trim();
    string[] w = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (w.Length == 0) continue;
    if (w[0] == "quit") break;
    // A failing command, such as a missing word, a bad number or an unknown key name, prints its
    // message and the loop goes on. The feed is still flushed after it.
    try
    {
        Run(text, w);
    }
    catch (Exception ex) { Console.WriteLine("error: " + ex.Message); }
    while (shown < GameForm.Messages.Count) Console.WriteLine("[feed] " + GameForm.Messages[shown++]);
}
// Reached on quit or at the end of input.
plugin.Unload();

void Run(string text, string[] w)
{
    // The text after the command's leading words, exactly as typed (a drawn button keeps its spacing).
    string rest(int from)
    {
        // Each pass cuts one leading word and the spaces after it. For "click 2  Start  Game" with
        // from 2, the passes give "2  Start  Game" and then "Start  Game", keeping the inner
        // spacing. The captured text is overwritten, so each command calls rest once.
        for (int i = 0; i < from; i++) text = text.Substring(w[i].Length).TrimStart(' ');
        return text;
    }
    switch (w[0])
    {
        case "new": GameManager.NewGame(int.Parse(w[1])); break;
        case "load": GameManager.LoadGameData(int.Parse(w[1])); break;
        case "save": GameManager.SaveGameData(int.Parse(w[1])); break;
        case "weeks":
            // Each week runs the game's WeekProc, whose postfix ticks the plugin, then advances
            // the host one frame.
            for (int i = int.Parse(w[1]); i > 0; i--) { game.WeekProc(); Host.Frame(); }
            break;
        case "release":
            // Three numbers come first and the rest of the line becomes the title. A negative
            // index is read as no free game entry.
            int index = game.ReleaseGame(rest(4), int.Parse(w[1]), int.Parse(w[2]), int.Parse(w[3]));
            Console.WriteLine(index < 0 ? "no free game entry" : "released as game #" + index);
            break;
        case "key": Host.Press(Enum.Parse<KeyCode>(w[1], true)); Host.Frame(); break;
        case "click":
            // With a number and more words, the number picks which match of the label to click. A
            // lone word is always a label, even a number: "click 5" clicks "5".
            if (w.Length > 2 && int.TryParse(w[1], out int nth)) Host.Click(rest(2), nth); else Host.Click(rest(1));
            Host.Frame();
            break;
        case "type": Host.Type(rest(1)); Host.Frame(); break;
        // A frame runs first, so the printed screen matches the latest state.
        case "show": Host.Frame(); Console.WriteLine(Host.Screen); break;
        case "state": State(); break;
        default: Console.WriteLine("unknown command: " + string.Join(' ', w)); break;
    }
}

void State()
{
    string n(long v) => v.ToString("N0", CultureInfo.InvariantCulture);
    int day = GameForm.TimeDay;
    // Example: TimeDay 100 gives Year 3 (100/48 = 2), Month 2 (100 % 48 = 4, then 4/4 = 1) and
    // Week 1 (100 % 4 = 0).
    Console.WriteLine("Year " + (day / 48 + 1) + " Month " + (day % 48 / 4 + 1) + " Week " + (day % 4 + 1) + " (TimeDay " + day + ")");
    Console.WriteLine("Company '" + GameForm.KaishaName + "'  funds " + n(GameForm.Shikin) + "  fans " + n(GameForm.KaishaFanMax));
    Console.WriteLine("GameEndYear " + GameForm.GameEndYear + "  ending flag " + GameForm.EndingFlag);
    var records = new List<string>();
    // Entries with an empty name are skipped as unused record slots.
    for (int i = 0; i < GameForm.HiScoreName.Length; i++)
        if (GameForm.HiScoreName[i] != "") records.Add(GameForm.HiScoreName[i] + " " + n(GameForm.HiScoreValue[i]));
    Console.WriteLine("Records: highest funds " + n(GameForm.HiScoreShikin) + "; best sellers: " + (records.Count > 0 ? string.Join(", ", records) : "none"));
    var mastery = new List<string>();
    for (int i = 0; i < GameForm.GenreLevel.Length; i++) mastery.Add(GameForm.GenreLevel[i].ToString());
    Console.WriteLine("Mastery: " + string.Join(" ", mastery));
    // Names for HardEnabled values 0 to 3. Slots with 0 are skipped in the loop below.
    string[] status = { "empty", "announced", "on sale", "discontinued" };
    Console.WriteLine("Consoles (" + GameForm.HardEnabled.Length + " slots, HardMax " + GameForm.HardMax + "):");
    for (int s = 0; s < GameForm.HardEnabled.Length; s++)
    {
        if (GameForm.HardEnabled[s] == 0) continue;
        Console.WriteLine("  slot " + s + " point " + GameForm.HardPoint[s] + " " + status[GameForm.HardEnabled[s]] + " '" + GameForm.HardName[s] +
            "' by " + GameForm.HardCompany[s] + "  release d" + GameForm.HardYoteiDay[s] + " end " + (GameForm.HardEndDay[s] < 0 ? "never" : "d" + GameForm.HardEndDay[s]) +
            " weeks on sale " + GameForm.HardDay[s] + "  ship " + n(GameForm.HardSyukka[s]) + " license " + n(GameForm.HardLicenseNedan[s]) +
            " fee " + n(GameForm.HardKaihatuhi[s]) + " coef " + GameForm.HardHiyouKeisu[s] + " pop " + GameForm.HardNinki[s] + " work " + GameForm.HardSigoto[s] +
            " graph " + GameForm.HardGraph[s] + (GameForm.HardLiceShikin[s] > 0 ? " funds gate " + n(GameForm.HardLiceShikin[s]) : ""));
    }
    for (int g = 0; g < GameForm.GameEnabled.Length; g++)
    {
        if (GameForm.GameEnabled[g] == 0) continue;
        int hard = GameForm.GameHard[g];
        // A console index outside the name table prints "?" instead of throwing.
        string console = hard >= 0 && hard < GameForm.HardName.Length ? GameForm.HardName[hard] : "?";
        Console.WriteLine("  game #" + g + " '" + GameForm.GameName[g] + "' on '" + console + "' (slot " + hard + ") sales " + n(GameForm.GameSales[g]));
    }
}
