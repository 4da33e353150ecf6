/*
 * Boots the mod under BepInEx's IL2CPP host and holds every user setting as a static ConfigEntry
 * that other types read directly. Load sets up in a fixed order: logger and instance, config
 * binding, hotkey parsing, the config subfolder and its files, Harmony patches, and then the
 * injected GUI component. Config entries are null until BindConfig runs, so anything that reads
 * them must run after Load has passed that point. Automatic saving is off, so the config file is
 * written once at the end of Load and afterwards only through SaveConfigFile. OnSettingChanged
 * reacts to just two settings at runtime; every other setting is read live wherever it is used.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;
using UnityEngine;
using System;
using System.Reflection;
using System.IO;

namespace UngodlyEndless
{
    /// <summary>
    /// The three constants feed the BepInPlugin attribute, and Guid also names the Harmony
    /// instance, so changing it changes which patches UnpatchSelf removes.
    /// </summary>
    [BepInPlugin(Guid, Name, Version)]
    public class Plugin : BasePlugin
    {
        /// <summary>
        /// Used both as the plugin identity and as the Harmony id in Load, which ties Unload's
        /// UnpatchSelf to exactly the patches made under this string.
        /// </summary>
        public const string Guid = "jalvarix.gds.ungodlyendless";
        /// <summary>
        /// Also names the subfolder under BepInEx's config path and prefixes the custom-names file,
        /// so renaming it moves where those files are looked for.
        /// </summary>
        public const string Name = "UngodlyEndless";
        public const string Version = "1.0.0";
        /// <summary>
        /// Static so patches and helpers can log without holding the plugin instance; it stays null
        /// until Load assigns it from base.Log.
        /// </summary>
        internal static new ManualLogSource Logger;
        /// <summary>
        /// Set first thing in Load; SaveConfigFile reaches the config through it, so that method
        /// only works after Load has started.
        /// </summary>
        internal static Plugin Instance;

        /// <summary>
        /// Each of these entries stays null until BindConfig binds it, so readers must not touch
        /// them before Load has run that step.
        /// </summary>
        internal static ConfigEntry<bool> CfgMasterEnable;
        internal static ConfigEntry<bool> CfgVerboseLog;
        /// <summary>
        /// Kept as a string and checked against a fixed list when bound, so readers compare it
        /// against the exact texts Vanilla, CustomYear and Never.
        /// </summary>
        internal static ConfigEntry<string> CfgScoreLockMode;
        internal static ConfigEntry<int> CfgScoreLockYear;
        internal static ConfigEntry<bool> CfgRequireEndingForPrestige;
        internal static ConfigEntry<bool> CfgEndlessEnable;
        internal static ConfigEntry<int> CfgEndlessStartYear;
        internal static ConfigEntry<int> CfgEndlessIntervalYears;
        internal static ConfigEntry<int> CfgEndlessReleaseMonth;
        internal static ConfigEntry<int> CfgEndlessLeadWeeks;
        internal static ConfigEntry<int> CfgEndlessLifespanYears;
        internal static ConfigEntry<int> CfgEndlessEvergreenEveryN;
        internal static ConfigEntry<int> CfgEndlessPerWave;
        internal static ConfigEntry<int> CfgEndlessMaxCapacity;
        /// <summary>
        /// A free string limited by an AcceptableValueList to five theme names.
        /// </summary>
        internal static ConfigEntry<string> CfgEndlessNameTheme;
        /// <summary>
        /// Bound with a plain description and no acceptable-value check, so any text the user types
        /// is stored as-is.
        /// </summary>
        internal static ConfigEntry<string> CfgEndlessGraphPool;
        internal static ConfigEntry<bool> CfgEndlessNews;
        internal static ConfigEntry<int> CfgStatSyukkaBase;
        internal static ConfigEntry<int> CfgStatSyukkaGrowthPct;
        internal static ConfigEntry<int> CfgStatSyukkaCapMillions;
        internal static ConfigEntry<int> CfgStatLicenseBase;
        internal static ConfigEntry<int> CfgStatLicenseGrowthPct;
        internal static ConfigEntry<int> CfgStatLicenseCap;
        internal static ConfigEntry<int> CfgStatDevFeeBase;
        internal static ConfigEntry<int> CfgStatDevFeeGrowthPct;
        internal static ConfigEntry<int> CfgStatDevFeeCap;
        internal static ConfigEntry<int> CfgStatCostCoefBase;
        internal static ConfigEntry<int> CfgStatCostCoefGrowthPct;
        internal static ConfigEntry<int> CfgStatCostCoefCap;
        internal static ConfigEntry<int> CfgStatNinkiBase;
        internal static ConfigEntry<int> CfgStatNinkiGrowth;
        internal static ConfigEntry<int> CfgStatNinkiCap;
        internal static ConfigEntry<int> CfgStatSigotoBase;
        internal static ConfigEntry<int> CfgStatSigotoGrowth;
        internal static ConfigEntry<int> CfgStatSigotoCap;
        internal static ConfigEntry<int> CfgStatFundsGate;
        internal static ConfigEntry<bool> CfgSidecarEnable;
        internal static ConfigEntry<bool> CfgPrestigeEnable;
        internal static ConfigEntry<int> CfgPrestigeCarryMoneyPct;
        internal static ConfigEntry<int> CfgPrestigeCarryFansPct;
        internal static ConfigEntry<bool> CfgPrestigeKeepRecords;
        internal static ConfigEntry<bool> CfgPrestigeKeepMastery;
        internal static ConfigEntry<bool> CfgPrestigeKeepEndlessGen;
        internal static ConfigEntry<int> CfgPrestigeBonusPct;
        internal static ConfigEntry<int> CfgPrestigeFreshWindowWeeks;
        /// <summary>
        /// Stored as text and turned into a KeyCode by ParseHotkey, which fills GuiKey.
        /// </summary>
        internal static ConfigEntry<string> CfgGuiHotkey;
        internal static ConfigEntry<float> CfgGuiScale;
        internal static ConfigEntry<bool> CfgGuiStartsVisible;
        /// <summary>
        /// Starts at F7 and is overwritten by ParseHotkey; it also falls back to F7 whenever the
        /// hotkey text fails to parse.
        /// </summary>
        internal static KeyCode GuiKey = KeyCode.F7;

        /// <summary>
        /// Kept so Unload can remove the patches applied in Load.
        /// </summary>
        private Harmony _harmony;

        /// <summary>
        /// Order matters: the config must be bound before anything reads it, the root path must be
        /// set before files under it are opened, and the GUI type must be registered with IL2CPP
        /// before the component is added.
        /// </summary>
        public override void Load()
        {
            Instance = this;
            Logger = base.Log;
            // With this off, assigning a ConfigEntry value no longer writes the file each time;
            // writes happen only through the Save calls at the end of Load and in SaveConfigFile.
            base.Config.SaveOnConfigSet = false;

            // Must come before ParseHotkey, which reads CfgGuiHotkey, and before every later step
            // that reads a config value.
            BindConfig();
            ParseHotkey();

            // For example, a config path ending in BepInEx/config gives a root of
            // BepInEx/config/UngodlyEndless; it is assigned before EnsureRoot and before the
            // custom-names path below is built from it.
            Persistence.RootPath = Path.Combine(Paths.ConfigPath, Name);
            Persistence.EnsureRoot();
            // The file is UngodlyEndless.CustomNames.json inside the root folder just set up.
            NameForge.LoadCustomNames(Path.Combine(Persistence.RootPath, Name + ".CustomNames.json"));
            Prestige.LoadBank();
            // Runs before PatchAll, so the capacity is read while none of this assembly's Harmony
            // patches are active yet; the startup log line reads EndlessCore.VanillaCap
            // afterwards.
            EndlessCore.CapturePristineCapacity();

            _harmony = new Harmony(Guid);
            // PatchAll scans this assembly for Harmony patch classes and applies them under the
            // Guid-named instance.
            _harmony.PatchAll(Assembly.GetExecutingAssembly());

            // An injected type has to be registered with the IL2CPP runtime before Unity can
            // create it as a component, so this must stay ahead of AddComponent.
            ClassInjector.RegisterTypeInIl2Cpp<EndlessGUI>();
            base.AddComponent<EndlessGUI>();

            // Subscribed only after BindConfig, so the handler's reference comparisons always see
            // non-null entries.
            base.Config.SettingChanged += OnSettingChanged;
            // Writes the file once after all Bind calls, so entries that were missing from an
            // older or absent file appear with their defaults and descriptions.
            base.Config.Save();
            Logger.LogInfo(Name + " v" + Version + " loaded - pristine console capacity " + EndlessCore.VanillaCap
                           + ", endless capacity " + CfgEndlessMaxCapacity.Value + ", score-lock mode " + CfgScoreLockMode.Value
                           + ". Press " + CfgGuiHotkey.Value + " in-game for the config window. by JalvaRix (MelvaTec)");
        }

        /// <summary>
        /// The null check covers a Load that failed before the Harmony instance was created; it
        /// also drops the settings handler and reports success.
        /// </summary>
        public override bool Unload()
        {
            if (_harmony != null) _harmony.UnpatchSelf();
            base.Config.SettingChanged -= OnSettingChanged;
            return true;
        }

        /// <summary>
        /// Fires for every setting, and ChangedSetting is compared by reference against the two
        /// entries that need immediate work; all other changes are picked up wherever their values
        /// are next read.
        /// </summary>
        private void OnSettingChanged(object sender, SettingChangedEventArgs e)
        {
            // Re-parses right away so a hotkey edited in the file or the GUI takes effect without
            // a restart.
            if (e.ChangedSetting == CfgGuiHotkey) ParseHotkey();
            // Only acts once the tables have already been enlarged; before that, the new capacity
            // value is simply read whenever enlargement first happens.
            if (e.ChangedSetting == CfgEndlessMaxCapacity && EndlessCore.Enlarged) EndlessCore.EnsureEnlarged();
        }

        /// <summary>
        /// Needed because automatic saving is off in Load; any exception from the write is logged
        /// and swallowed, so callers never see a failed save except in the log.
        /// </summary>
        internal static void SaveConfigFile()
        {
            try { Instance.Config.Save(); } catch (Exception ex) { Logger.LogError("[Config] Save failed: " + ex.Message); }
        }

        /// <summary>
        /// Enum.Parse with ignoreCase true means "f8" and "F8" both give KeyCode.F8; empty or
        /// misspelled text throws and falls back to F7 with a warning.
        /// </summary>
        internal static void ParseHotkey()
        {
            // Enum.Parse also accepts a numeric string, which gives that integer as a KeyCode even
            // when no key is defined with that value.
            try { GuiKey = (KeyCode)Enum.Parse(typeof(KeyCode), CfgGuiHotkey.Value, true); }
            catch { GuiKey = KeyCode.F7; Logger.LogWarning("[Config] Could not parse GuiHotkey '" + CfgGuiHotkey.Value + "', falling back to F7."); }
        }

        /// <summary>
        /// Each Bind call takes a section, key, default and description; the number prefixes on
        /// section names keep related entries grouped and ordered in the config file.
        /// AcceptableValueRange clamps out-of-range values into its bounds, and AcceptableValueList
        /// replaces an unlisted value with the first listed one.
        /// </summary>
        private void BindConfig()
        {
            // Every other system is expected to check this switch itself; nothing in this class
            // reads it.
            CfgMasterEnable = base.Config.Bind("1. General", "MasterEnable", true,
                "Master switch for the whole mod. OFF = every system below goes fully dormant: the score lock returns to the vanilla Year 20, no new consoles are ever injected, saves are written exactly as an unmodded game would, and prestige packages can't be banked or applied. Your sidecar files are kept on disk untouched so flipping this back ON restores everything.");
            // Not read anywhere in this class.
            CfgVerboseLog = base.Config.Bind("1. General", "VerboseLog", false,
                "OFF/ON. ON floods the BepInEx console with per-week scheduler decisions, every array resize, every sidecar read/write and every injected console's full stat line. Great for bug reports, noisy for normal play.");

            // The default is Never, but an unlisted value in the file is replaced with the first
            // list item, Vanilla, so a typo freezes records at Year 20 instead of turning the lock
            // off.
            CfgScoreLockMode = base.Config.Bind("2. Score Lock", "Mode", "Never",
                new ConfigDescription("Vanilla / CustomYear / Never. Controls when the Records screen (best seller, highest funds) stops updating. 'Vanilla' = freeze after Year 20 exactly like the base game. 'CustomYear' = freeze after the year set below. 'Never' = your records keep climbing forever - the true endless experience. This drives the game's own GameEndYear gate inside HiScoreSave, so record updates behave natively in every mode.",
                    new AcceptableValueList<string>("Vanilla", "CustomYear", "Never")));
            // Clamped to 1..999, so a value of 1500 typed into the file is read back as 999.
            CfgScoreLockYear = base.Config.Bind("2. Score Lock", "CustomYear", 100,
                new ConfigDescription("Min 1, Max 999. Only used when Mode = CustomYear. The last in-game year during which sales and funds still count toward your Records. Set it to 1 for a brutal 'speedrun scoring' challenge where only your first year matters, or 999 for a near-endless scoring window without picking 'Never'.", new AcceptableValueRange<int>(1, 999)));

            // Plain bool with no range check.
            CfgRequireEndingForPrestige = base.Config.Bind("3. Ending", "RequireEndingForPrestige", true,
                "OFF/ON. ON = the PRESTIGE button only unlocks after you have seen the Year 20 finale at least once on the current save (tracked even if you later replay it). OFF = prestige whenever you like, even in Year 2. Turning this OFF makes prestige a general restart-with-bonuses tool instead of a post-game reward loop.");

            // Together with StartYear, IntervalYears and ReleaseMonth below, this setting sets the
            // schedule for injected generations.
            CfgEndlessEnable = base.Config.Bind("4. Endless Consoles", "Enable", true,
                "OFF/ON. The heart of the mod. ON = once the vanilla console timeline dries up, brand new console generations keep releasing forever, on schedule, through the game's own hardware pipeline - full announcements, launch windows, license sales, dev fees, popularity drift and discontinuations, exactly like the built-in 26. OFF = the console market ends in the early 20s like vanilla.");
            // Range 1..999, the same span as the score-lock year, so both can point at any year
            // the clamps allow.
            CfgEndlessStartYear = base.Config.Bind("4. Endless Consoles", "StartYear", 21,
                new ConfigDescription("Min 1, Max 999. The in-game year the FIRST modded console generation releases. Default 21 picks up right where the vanilla timeline stops (its last launches land in Year 19-22). Set it lower (e.g. 10) and modded consoles start competing with the vanilla ones mid-game; set it higher for a long console drought before the new era begins.", new AcceptableValueRange<int>(1, 999)));
            // A value of 0 is clamped up to 1, so at least one year always separates generations.
            CfgEndlessIntervalYears = base.Config.Bind("4. Endless Consoles", "IntervalYears", 2,
                new ConfigDescription("Min 1, Max 20. Years between console generations. 1 = a frantic market with a new machine (or wave of machines) every single year - licenses will eat your funds. 2 (default) matches the vanilla mid-game cadence. 5+ = long, stable generations where each console really matters.", new AcceptableValueRange<int>(1, 20)));
            // Clamped to a calendar month, 1..12.
            CfgEndlessReleaseMonth = base.Config.Bind("4. Endless Consoles", "ReleaseMonth", 4,
                new ConfigDescription("Min 1, Max 12. The launch month for every generation. 4 (April, default) mirrors the fiscal-year launches the vanilla table favours. Pick 12 for holiday-season launches, or stagger your strategy around it - you always know when the next license bill is coming.", new AcceptableValueRange<int>(1, 12)));
            // Clamped to 4..96 weeks; 96 weeks is roughly two in-game years of lead time.
            CfgEndlessLeadWeeks = base.Config.Bind("4. Endless Consoles", "AnnounceLeadWeeks", 48,
                new ConfigDescription("Min 4, Max 96. How many in-game weeks before launch a console gets registered with the market, which is what lets the game's own announcement/reveal flow trigger ahead of release. 48 (default) = a full year of hype, like most vanilla machines. 4 = shock launches with almost no warning. Higher values give you more time to save up for the license.", new AcceptableValueRange<int>(4, 96)));
            CfgEndlessLifespanYears = base.Config.Bind("4. Endless Consoles", "LifespanYears", 6,
                new ConfigDescription("Min 1, Max 99. How many years each injected console stays on the market before it is discontinued (its games stop selling, just like vanilla discontinuations). 6 (default) mirrors typical vanilla lifespans. Short lifespans (2-3) force constant porting to the newest machine; 99 keeps almost everything alive at once.", new AcceptableValueRange<int>(1, 99)));
            // Unlike most ranges here, 0 is allowed and stands for the disabled case described.
            CfgEndlessEvergreenEveryN = base.Config.Bind("4. Endless Consoles", "EvergreenEveryN", 4,
                new ConfigDescription("Min 0, Max 20. Every Nth generation is EVERGREEN - it never gets discontinued, like the vanilla PC. 0 = disabled, every console eventually dies. 4 (default) = one immortal platform roughly every 8 years keeps a safety net for your back catalogue without flooding the market.", new AcceptableValueRange<int>(0, 20)));
            // Clamped to 1..4, so every wave holds at least one console.
            CfgEndlessPerWave = base.Config.Bind("4. Endless Consoles", "ConsolesPerWave", 1,
                new ConfigDescription("Min 1, Max 4. How many consoles launch together in each generation wave. 1 (default) = a clean one-platform-at-a-time market. 2 recreates the classic home+handheld pairs of the vanilla timeline. 3-4 = console wars: several competing licenses hitting your wallet at once, but far more shelf space for your games.", new AcceptableValueRange<int>(1, 4)));
            // The lower bound of 32 sits above the vanilla table size of 30, so the clamp never
            // shrinks the tables below vanilla; a change here is acted on at once by
            // OnSettingChanged when the tables are already enlarged.
            CfgEndlessMaxCapacity = base.Config.Bind("4. Endless Consoles", "MaxTotalConsoles", 96,
                new ConfigDescription("Min 32, Max 512. The enlarged size of the console tables (the base game hard-caps them at 30 - this mod's table surgery is what makes endless mode possible at all). Each console permanently occupies one slot, so at 1 console every 2 years the default 96 lasts well past in-game Year 150. Raise it for millennium runs; RAM cost is negligible either way. Raising it mid-save is safe; lowering it below the number of consoles you already have is ignored until they'd fit.", new AcceptableValueRange<int>(32, 512)));

            // Like the score-lock mode, an unlisted theme falls back to the first entry, TechEras,
            // not to the Mixed default.
            CfgEndlessNameTheme = base.Config.Bind("4. Endless Consoles", "NameTheme", "Mixed",
                new ConfigDescription("TechEras / Mythic / Cosmic / Retro / Mixed. The naming style for generated consoles. TechEras = sleek corporate hardware names (Nexus, Vertex, Quantum...). Mythic = legendary beasts and gods (Gryphon, Valkyrie...). Cosmic = space-age (Pulsar, Nebula...). Retro = 8/16-bit nostalgia (MegaBit, TurboKid...). Mixed (default) rotates through all four so the market always feels varied. You can add your own names via UngodlyEndless.CustomNames.json in the config folder - custom names are used before the built-in banks.",
                    new AcceptableValueList<string>("TechEras", "Mythic", "Cosmic", "Retro", "Mixed")));
            // No validation happens at bind time, so ids outside 0..7 or non-numeric parts are
            // stored as typed.
            CfgEndlessGraphPool = base.Config.Bind("4. Endless Consoles", "GraphicPool", "1,2,3,4,5,6",
                "Comma-separated list of hardware sprite ids from 0 to 7. Each injected console cycles through this pool for its market artwork - the game ships exactly 8 hardware sprite sheets, so these are reused (new pixel art can't be conjured from thin air). Default '1,2,3,4,5,6' skips 0 (the PC look) and 7 for maximum visual variety among real consoles. Put a single number here to give every modded console the same look.");
            // Plain bool with no range check.
            CfgEndlessNews = base.Config.Bind("4. Endless Consoles", "InjectionNews", true,
                "OFF/ON. ON = every time a new generation is registered with the market you get an in-game message-feed line announcing the incoming hardware (name included), so launches never blindside you. OFF = discover new consoles organically through the game's own reveal flow.");

            // Stored as int, so the 500,000,000 upper bound stays well inside the Int32 range.
            CfgStatSyukkaBase = base.Config.Bind("5. Console Stats Curve", "InstallBaseStart", 20000000,
                new ConfigDescription("Min 100000, Max 500000000. Units shipped (install base) of the FIRST modded generation - this is the ceiling on how many copies a game on that console can sell. Vanilla tops out at 20,000,000 (default). Bigger install bases = bigger hits and bigger money; smaller = a tight retro market where multi-platform releases matter.", new AcceptableValueRange<int>(100000, 500000000)));
            CfgStatSyukkaGrowthPct = base.Config.Bind("5. Console Stats Curve", "InstallBaseGrowthPct", 12,
                new ConfigDescription("Min 0, Max 100. Percent the install base grows each generation (compounding). 12% (default) roughly doubles the market every 6 generations, keeping late-game sales numbers climbing the way the vanilla curve does from gen to gen. 0 freezes the market size forever; 50+ turns Year 60 into an absurd billion-unit gold rush.", new AcceptableValueRange<int>(0, 100)));
            // The range tops out at 2000; 2000 million units is 2,000,000,000, just under
            // Int32.MaxValue of 2,147,483,647, and the default of 1500 million leaves about 647
            // million of headroom.
            CfgStatSyukkaCapMillions = base.Config.Bind("5. Console Stats Curve", "InstallBaseCapMillions", 1500,
                new ConfigDescription("Min 1, Max 2000 (millions). Absolute ceiling for any generation's install base, in millions of units. Growth stops compounding here so the numbers never overflow no matter how many centuries you play. Default 1500M keeps a comfortable safety margin below the engine's 32-bit limits.", new AcceptableValueRange<int>(1, 2000)));

            // The 100,000,000 maximum start price sits below the 500,000,000 maximum cap, so both
            // stay within int.
            CfgStatLicenseBase = base.Config.Bind("5. Console Stats Curve", "LicenseCostStart", 640000,
                new ConfigDescription("Min 0, Max 100000000. License price of the first modded generation - what you pay for the right to develop on it. Vanilla's late consoles charge 640,000 (default) up to 999,999. 0 = free-for-all development. Remember prestige and endless money mean this is the main long-term money sink, so tune it to taste.", new AcceptableValueRange<int>(0, 100000000)));
            CfgStatLicenseGrowthPct = base.Config.Bind("5. Console Stats Curve", "LicenseCostGrowthPct", 10,
                new ConfigDescription("Min 0, Max 100. Percent the license price rises each generation (compounding). 10% (default) keeps licenses biting even as your income snowballs. 0 = licenses stay at the starting price forever.", new AcceptableValueRange<int>(0, 100)));
            // A cap of 0 is allowed even when the start price is higher; this file does not check
            // that the cap is at least the start.
            CfgStatLicenseCap = base.Config.Bind("5. Console Stats Curve", "LicenseCostCap", 50000000,
                new ConfigDescription("Min 0, Max 500000000. Absolute ceiling for license prices. Once growth reaches this number it stops climbing. Default 50,000,000 is 50x the priciest vanilla license - late-game empires will still feel it, but it can't outgrow your best possible income.", new AcceptableValueRange<int>(0, 500000000)));

            // Same start, percent and cap pattern as the license entries, with a smaller range.
            CfgStatDevFeeBase = base.Config.Bind("5. Console Stats Curve", "DevFeeStart", 15000,
                new ConfigDescription("Min 0, Max 10000000. Per-project development fee of the first modded generation (the fixed cost added when you start a game on that console). Vanilla's final machines charge 10,000-16,000; default 15,000 continues that line. Higher = every project is a real investment; 0 = prototype paradise.", new AcceptableValueRange<int>(0, 10000000)));
            CfgStatDevFeeGrowthPct = base.Config.Bind("5. Console Stats Curve", "DevFeeGrowthPct", 6,
                new ConfigDescription("Min 0, Max 100. Percent the per-project dev fee rises each generation (compounding). Default 6% grows slower than your income should, so making games always stays profitable - raise it if late-game money feels meaningless.", new AcceptableValueRange<int>(0, 100)));
            CfgStatDevFeeCap = base.Config.Bind("5. Console Stats Curve", "DevFeeCap", 2000000,
                new ConfigDescription("Min 0, Max 100000000. Absolute ceiling for the per-project dev fee. Default 2,000,000 keeps even century-3 projects affordable for a healthy studio while still stinging a reckless one.", new AcceptableValueRange<int>(0, 100000000)));

            // Both the start and the cap have a minimum of 100, so the coefficient can never be
            // set to zero here.
            CfgStatCostCoefBase = base.Config.Bind("5. Console Stats Curve", "CostCoefStart", 2600,
                new ConfigDescription("Min 100, Max 100000. The running-cost coefficient of the first modded generation - the game multiplies ongoing development costs by this, so it's effectively 'how expensive is it to build for this hardware'. Vanilla runs 100 (ancient PC) up to 3,000 (final machines); default 2,600 slots right in. Higher coefficients demand higher-selling games to break even.", new AcceptableValueRange<int>(100, 100000)));
            CfgStatCostCoefGrowthPct = base.Config.Bind("5. Console Stats Curve", "CostCoefGrowthPct", 4,
                new ConfigDescription("Min 0, Max 100. Percent the running-cost coefficient rises each generation (compounding). Default 4% makes newer hardware genuinely pricier to develop for - the classic AAA cost spiral - without ever outpacing the install-base growth that funds it.", new AcceptableValueRange<int>(0, 100)));
            CfgStatCostCoefCap = base.Config.Bind("5. Console Stats Curve", "CostCoefCap", 30000,
                new ConfigDescription("Min 100, Max 200000. Absolute ceiling for the running-cost coefficient, 10x the vanilla maximum by default. Growth stops here so development can never become mathematically unprofitable.", new AcceptableValueRange<int>(100, 200000)));

            // The popularity group uses flat per-generation growth, not a percent, unlike the
            // money and install-base groups.
            CfgStatNinkiBase = base.Config.Bind("5. Console Stats Curve", "PopularityBase", 12,
                new ConfigDescription("Min 0, Max 60. Launch popularity of each new generation - how hyped the market is for the platform, which feeds sales of games released on it. Vanilla launches range 0-12; default 12 makes every new machine land hot. Lower it to make new platforms a gamble that only pays off as popularity drifts upward.", new AcceptableValueRange<int>(0, 60)));
            CfgStatNinkiGrowth = base.Config.Bind("5. Console Stats Curve", "PopularityGrowthPerGen", 1,
                new ConfigDescription("Min 0, Max 10. Flat popularity added per generation on top of the base, so gen 10 launches hotter than gen 1. Default 1 gives a slow hype inflation; 0 keeps every launch equally uncertain.", new AcceptableValueRange<int>(0, 10)));
            CfgStatNinkiCap = base.Config.Bind("5. Console Stats Curve", "PopularityCap", 40,
                new ConfigDescription("Min 0, Max 60. Ceiling for launch popularity. The in-game popularity system drifts values around after launch anyway; this only caps the starting hype. Default 40 leaves headroom for that natural drift.", new AcceptableValueRange<int>(0, 60)));

            // Clamped to 1..127; that upper bound matches the largest signed byte value.
            CfgStatSigotoBase = base.Config.Bind("5. Console Stats Curve", "ContractWorkBase", 64,
                new ConfigDescription("Min 1, Max 127. The work-capacity stat of the first modded generation, which the game uses when sizing hardware-related jobs and payouts. Every late vanilla console uses 64 (default). This is a subtle dial - leave it unless you know you want weirder contract markets.", new AcceptableValueRange<int>(1, 127)));
            CfgStatSigotoGrowth = base.Config.Bind("5. Console Stats Curve", "ContractWorkGrowthPerGen", 0,
                new ConfigDescription("Min 0, Max 8. Flat work-capacity added per generation. Vanilla never grows this past 64, so the default is 0. Raise it to slowly inflate hardware-job payouts across the centuries.", new AcceptableValueRange<int>(0, 8)));
            // Same 1..127 bounds as the base; nothing here keeps the cap at or above the base.
            CfgStatSigotoCap = base.Config.Bind("5. Console Stats Curve", "ContractWorkCap", 100,
                new ConfigDescription("Min 1, Max 127. Ceiling for the work-capacity stat. Default 100 is a safe upper bound comfortably above anything vanilla uses.", new AcceptableValueRange<int>(1, 127)));

            // 0 is the no-gate value; any positive amount up to 10,000,000 is accepted.
            CfgStatFundsGate = base.Config.Bind("5. Console Stats Curve", "LicenseFundsGate", 0,
                new ConfigDescription("Min 0, Max 10000000. A funds requirement attached to every injected console's license, mirroring how one early vanilla console demands 1,500 in company funds before you may buy in. 0 (default) = no gate, any studio can license anything. Set e.g. 100000 to lock cutting-edge hardware behind proven financial success.", new AcceptableValueRange<int>(0, 10000000)));

            // Plain bool with no range check.
            CfgSidecarEnable = base.Config.Bind("6. Persistence", "SidecarSaves", true,
                "OFF/ON. ON (strongly recommended) = every save slot gets a small UngodlyEndless JSON next to your BepInEx config that stores the modded consoles, their live market state, the endless generation counter, your prestige level and the ending-seen flag. The game's own save files stay byte-for-byte vanilla, so they load perfectly even if you remove the mod. OFF = modded consoles exist for the current session only and vanish on reload (score lock and prestige banking still work).");

            // Plain bool with no range check.
            CfgPrestigeEnable = base.Config.Bind("7. Prestige", "Enable", true,
                "OFF/ON. ON = unlocks the PRESTIGE system: bank a share of your current empire, start a New Game from the title screen, and the bank is automatically applied to the fresh run - with a compounding bonus per prestige level. OFF hides all prestige buttons and never applies banked packages.");
            // Clamped to 0..100, so the banked share can never exceed the full amount of funds.
            CfgPrestigeCarryMoneyPct = base.Config.Bind("7. Prestige", "CarryMoneyPct", 10,
                new ConfigDescription("Min 0, Max 100. Percent of your funds banked when you press PRESTIGE and paid out at the start of the next run. 10% (default) of a mature empire is a massive head start that still leaves the early game meaningful. 100% removes money as a challenge entirely; 0 = prestige purely for records/mastery/pride.", new AcceptableValueRange<int>(0, 100)));
            // Same 0..100 percent clamp as the money share.
            CfgPrestigeCarryFansPct = base.Config.Bind("7. Prestige", "CarryFansPct", 25,
                new ConfigDescription("Min 0, Max 100. Percent of your fan count carried into the next run. Fans drive baseline sales, so 25% (default) makes a prestige studio launch with a real audience without trivialising growth. 0 = start unknown every time.", new AcceptableValueRange<int>(0, 100)));
            // Plain bool with no range check.
            CfgPrestigeKeepRecords = base.Config.Bind("7. Prestige", "KeepRecords", true,
                "OFF/ON. ON (default) = your Records screen (best-selling game, highest funds and the rest of the hall-of-fame numbers) survives prestige - the new run inherits the old bests so you're always chasing your own legend. OFF wipes the slate for a clean scoreboard each run.");
            CfgPrestigeKeepMastery = base.Config.Bind("7. Prestige", "KeepGenreMastery", true,
                "OFF/ON. ON (default) = the genre and content experience levels tracked on the Records screen carry over, so combos you mastered stay mastered. OFF = re-learn the market from scratch every prestige, the purist's choice.");
            // Off by default, unlike the other two keep options above.
            CfgPrestigeKeepEndlessGen = base.Config.Bind("7. Prestige", "KeepEndlessGeneration", false,
                "OFF/ON. ON = the endless console timeline continues from where the previous run left off - if you prestiged in Year 60 at generation 20, the fresh run's modded consoles resume at generation 20's power level (once StartYear arrives). OFF (default) = the console timeline also resets, so every run re-lives the full march of technology.");
            // Capped at 50 percent per level.
            CfgPrestigeBonusPct = base.Config.Bind("7. Prestige", "BonusPerLevelPct", 5,
                new ConfigDescription("Min 0, Max 50. Extra starting money per prestige LEVEL, as a percent of the banked money payout, compounding your dynasty: at 5% (default), a level-10 studio gets +50% on top of its bank. 0 = every prestige pays out flat.", new AcceptableValueRange<int>(0, 50)));
            // Clamped to 1..8 weeks, so a run must always be at least one week young to count as
            // fresh.
            CfgPrestigeFreshWindowWeeks = base.Config.Bind("7. Prestige", "FreshRunDetectWeeks", 2,
                new ConfigDescription("Min 1, Max 8. How young (in in-game weeks) a just-loaded run must be to count as a brand-new game and receive the banked prestige package. 2 (default) is safe for the normal title-screen New Game flow. Only raise this if you use something unusual that fast-forwards time before your first save.", new AcceptableValueRange<int>(1, 8)));

            // Parsed into GuiKey by ParseHotkey at startup and again on every change through
            // OnSettingChanged.
            CfgGuiHotkey = base.Config.Bind("8. GUI", "Hotkey", "F7",
                "Any UnityEngine.KeyCode name (F1-F12, Insert, Home, BackQuote...). Toggles the in-game UngodlyEndless window. Default F7 deliberately avoids F6, which GDS Real World Overhaul uses, so both windows coexist.");
            // The only float entry; values outside 0.6..2.0 are clamped into that range.
            CfgGuiScale = base.Config.Bind("8. GUI", "Scale", 1f,
                new ConfigDescription("Min 0.6, Max 2.0. Scales the whole config window. 1.0 (default) is tuned for 1080p; go 1.4+ for 4K monitors or couch play, 0.8 for tiny laptop screens.", new AcceptableValueRange<float>(0.6f, 2.0f)));
            // Plain bool with no range check.
            CfgGuiStartsVisible = base.Config.Bind("8. GUI", "StartVisible", false,
                "OFF/ON. ON = the config window is already open when the game boots - handy while you're tuning a fresh setup. OFF (default) keeps the screen clean until you press the hotkey.");
        }
    }
}
