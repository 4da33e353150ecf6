using System.Collections.Generic;

namespace UngodlyEndless
{
    /// <summary>One save slot's sidecar (slot&lt;id&gt;.json): the modded consoles, the schedule,
    /// the prestige level and the ending-seen flag.</summary>
    public class SidecarState
    {
        public int SaveId { get; set; }
        public int VanillaCap { get; set; }
        public int LastSavedTimeDay { get; set; }
        public int GenCounter { get; set; }
        /// <summary>0 means not scheduled yet.</summary>
        public int NextReleaseDay { get; set; }
        public int PrestigeLevel { get; set; }
        public bool EndingSeen { get; set; }
        public List<ConsoleRecord> Consoles { get; set; } = new List<ConsoleRecord>();
        public List<GameHardRemap> GameHardRemaps { get; set; } = new List<GameHardRemap>();
    }

    /// <summary>An injected console: its base stats and its harvested live market state.</summary>
    public class ConsoleRecord
    {
        public int Uid { get; set; }
        public int Point { get; set; }
        public int Gen { get; set; }
        public string Name { get; set; }
        public int Maker { get; set; }
        public int Graph { get; set; }
        public int ReleaseDay { get; set; }
        public int EndDayPlanned { get; set; }
        public bool Evergreen { get; set; }
        public int Syukka { get; set; }
        public int LicenseNedan { get; set; }
        public int Kaihatuhi { get; set; }
        public int HiyouKeisu { get; set; }
        public int Ninki { get; set; }
        public int Sigoto { get; set; }
        public int LiceSaiko { get; set; }
        public int LiceHatubai { get; set; }
        public int LiceShikin { get; set; }
        public int DynEnabled { get; set; }
        public int DynLicenseHave { get; set; }
        public int DynDevelop { get; set; }
        public int DynDay { get; set; }
        public int DynNinki { get; set; }
        public int DynUpNinki { get; set; }
        public int DynSyukka { get; set; }
        /// <summary>The table slot this session placed it in; -1 when not placed.</summary>
        public int LiveSlot { get; set; } = -1;
    }

    /// <summary>A player's game whose console is a modded one, by the console's Uid.</summary>
    public class GameHardRemap
    {
        public int GameIndex { get; set; }
        public int ConsoleUid { get; set; }
    }
}
