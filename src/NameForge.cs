using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UngodlyEndless
{
    /// <summary>
    /// Names for injected consoles: the player's custom names first (in file order), then the
    /// configured theme's bank. Mixed, or any unknown theme, rotates the four banks by generation.
    /// A name already in use is never handed out; a used-up bank continues with numbered names.
    /// </summary>
    internal static class NameForge
    {
        private static readonly string[] TechEras = { "Nexus", "Vertex", "Quantum", "Apex", "Helix", "Vector", "Matrix", "Prism", "Fusion", "Zenith", "Axis", "Titan" };
        private static readonly string[] Mythic = { "Gryphon", "Valkyrie", "Phoenix", "Hydra", "Chimera", "Kraken", "Pegasus", "Minotaur", "Fenrir", "Basilisk", "Leviathan", "Sphinx" };
        private static readonly string[] Cosmic = { "Pulsar", "Nebula", "Quasar", "Nova", "Orbit", "Comet", "Eclipse", "Galaxy", "Meteor", "Aurora", "Stardust", "Cosmos" };
        private static readonly string[] Retro = { "MegaBit", "TurboKid", "PixelBoy", "BitBlaster", "ChipTune", "Joypad", "SuperByte", "GigaWave", "Cartridge", "HyperStick", "RetroStar", "PowerPak" };
        private static readonly string[][] Rotation = { TechEras, Mythic, Cosmic, Retro };

        private static readonly List<string> _custom = new List<string>();
        private static readonly HashSet<string> _customUsed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        internal static int CustomNamesLoaded => _custom.Count;

        internal static int CustomNamesRemaining
        {
            get { int n = 0; foreach (var c in _custom) if (!_customUsed.Contains(c)) n++; return n; }
        }

        /// <summary>A JSON array of strings. A missing file means none; a bad file logs a warning
        /// and means none. Blanks and repeats are dropped.</summary>
        internal static void LoadCustomNames(string path)
        {
            _custom.Clear();
            _customUsed.Clear();
            if (!File.Exists(path)) return;
            try
            {
                var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var raw in JsonSerializer.Deserialize<string[]>(File.ReadAllText(path)) ?? new string[0])
                {
                    string name = raw == null ? "" : raw.Trim();
                    if (name.Length > 0 && seen.Add(name)) _custom.Add(name);
                }
                if (Plugin.CfgVerboseLog.Value) Plugin.Logger.LogInfo("[NameForge] " + _custom.Count + " custom name(s) loaded from " + path);
            }
            catch (Exception ex)
            {
                _custom.Clear();
                Plugin.Logger.LogWarning("[NameForge] Custom names file " + path + " could not be read (" + ex.Message + ") - using the themes only.");
            }
        }

        internal static string Generate(string theme, int gen, int waveIdx, HashSet<string> existing)
        {
            var taken = new HashSet<string>(existing ?? new HashSet<string>(), StringComparer.OrdinalIgnoreCase);
            foreach (var c in _custom)
            {
                _customUsed.Add(c);
                if (!taken.Contains(c)) return c;
            }

            string[] bank;
            switch (theme)
            {
                case "TechEras": bank = TechEras; break;
                case "Mythic": bank = Mythic; break;
                case "Cosmic": bank = Cosmic; break;
                case "Retro": bank = Retro; break;
                default: bank = Rotation[Math.Abs(gen) % Rotation.Length]; break;
            }
            // Up to four consoles share a generation, so each generation starts four names further on.
            int start = Math.Abs(gen * 4 + waveIdx) % bank.Length;
            for (int i = 0; i < bank.Length; i++)
            {
                string name = bank[(start + i) % bank.Length];
                if (!taken.Contains(name)) return name;
            }
            for (int n = 2; ; n++)
            {
                string name = bank[start] + " " + n;
                if (!taken.Contains(name)) return name;
            }
        }
    }
}
