using System.Reflection;
using BepInEx;
using form;
using UngodlyEndless;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One boot of the host as the example runs it: a fresh process's statics, the chainloader's
    /// Plugin.Load, the game's MasterInit, then the player's weeks, frames and save slots.
    /// </summary>
    internal sealed class World : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "endless-" + Guid.NewGuid().ToString("N"));
        public readonly Plugin Plugin;
        public readonly GameForm Game = new GameForm();
        public readonly StringWriter Log = new StringWriter();
        private readonly TextWriter _console = Console.Out;

        public string ConfigDir => Path.Combine(Dir, "BepInEx", "config");
        public string Root => Path.Combine(ConfigDir, "UngodlyEndless");
        public string CfgFile => Path.Combine(ConfigDir, Plugin.Guid + ".cfg");

        /// <summary>cfg: lines of the .cfg file written before the plugin loads; files: name to
        /// text, written under the plugin's folder before it loads.</summary>
        public World(string cfg = null, bool boot = true, params (string, string)[] files)
        {
            foreach (var t in new[] { typeof(Plugin), typeof(EndlessCore), typeof(Persistence), typeof(Prestige), typeof(NameForge), typeof(GameRefs) })
                ResetStatics(t);
            GameForm.Reset();
            Host.Reset();
            Paths.ConfigPath = ConfigDir;
            GameManager.SaveDir = Path.Combine(Dir, "saves");
            Directory.CreateDirectory(Root);
            if (cfg != null) File.WriteAllText(CfgFile, cfg);
            foreach (var (name, text) in files) File.WriteAllText(Path.Combine(Root, name), text);
            Console.SetOut(Log);
            Plugin = new Plugin();
            Plugin.Load();
            if (boot) Game.MasterInit();
        }

        /// <summary>A process starts with every static at its initial value.</summary>
        private static void ResetStatics(Type t)
        {
            foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.IsInitOnly && !f.IsLiteral) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
            t.TypeInitializer?.Invoke(null, null);
        }

        public void Weeks(int n)
        {
            for (int i = 0; i < n; i++) { Game.WeekProc(); Host.Frame(); }
        }

        /// <summary>Runs weeks until TimeDay reaches the day.</summary>
        public void ToDay(int day) { Weeks(day - GameForm.TimeDay); }

        public string Show() { Host.Frame(); return Host.Screen; }

        public string Click(string text, int nth = 1) { Host.Click(text, nth); return Show(); }

        public void OpenTab(string tab)
        {
            if (Show() == "") { Host.Press(KeyCode.F7); Show(); }
            Click(tab);
        }

        /// <summary>Slots holding a modded console (point above 25), in slot order.</summary>
        public List<int> ModSlots()
        {
            var slots = new List<int>();
            for (int i = 0; i < GameForm.HardEnabled.Length; i++)
                if (GameForm.HardEnabled[i] != 0 && GameForm.HardPoint[i] > 25) slots.Add(i);
            return slots;
        }

        public List<string> ModNames() { return ModSlots().Select(s => GameForm.HardName[s]).ToList(); }

        public string Sidecar(int id) { return File.ReadAllText(Path.Combine(Root, "slot" + id + ".json")); }

        public void Dispose()
        {
            Plugin.Unload();
            Console.SetOut(_console);
            Host.Reset();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
