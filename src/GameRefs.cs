/*
 * Gathers the host game's console slot tables, game table, calendar, funds, fans, records and
 * genre mastery behind one set of static properties. Each property reads or writes GameForm's
 * static of the same name. Helpers on top scan the slot table, where an enabled slot is one whose
 * HardEnabled entry is non-zero; only such slots count for points, slot counts and HardMax. Calls
 * that must run the game's own code go through Form, the instance the MasterInit hook captures;
 * until it is set, these calls do nothing and AddHard returns -1. The ending flag is written only
 * while Persistence reports an active session.
 */
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using form;

namespace UngodlyEndless
{
    /// <summary>
    /// The plugin's one door to the host game: every table and scalar the plugin touches, read and
    /// written through GameForm's statics, plus the form instance calls that must run the game's
    /// own pipeline (AddHard, AddMessage, EndingEnd).
    /// </summary>
    internal static class GameRefs
    {
        /// <summary>The live form instance, set by the MasterInit and tick hooks.</summary>
        internal static GameForm Form;

        /// <summary>
        /// A setter here assigns GameForm's static itself, so it swaps the game's whole array. The
        /// Hard* arrays are read in parallel by slot number, as MaxUsedPoint, SlotOfPoint and
        /// Program's State do.
        /// </summary>
        internal static Il2CppStructArray<int> HardPoint { get => GameForm.HardPoint; set => GameForm.HardPoint = value; }
        internal static Il2CppStructArray<int> HardPointIndex { get => GameForm.HardPointIndex; set => GameForm.HardPointIndex = value; }
        internal static Il2CppStructArray<int> HardEnabled { get => GameForm.HardEnabled; set => GameForm.HardEnabled = value; }
        internal static Il2CppStringArray HardName { get => GameForm.HardName; set => GameForm.HardName = value; }
        internal static Il2CppStringArray HardCompany { get => GameForm.HardCompany; set => GameForm.HardCompany = value; }
        internal static Il2CppStructArray<int> HardGraph { get => GameForm.HardGraph; set => GameForm.HardGraph = value; }
        internal static Il2CppStructArray<int> HardMaker { get => GameForm.HardMaker; set => GameForm.HardMaker = value; }
        internal static Il2CppStructArray<int> HardKaihatuhi { get => GameForm.HardKaihatuhi; set => GameForm.HardKaihatuhi = value; }
        internal static Il2CppStructArray<int> HardHiyouKeisu { get => GameForm.HardHiyouKeisu; set => GameForm.HardHiyouKeisu = value; }
        internal static Il2CppStructArray<int> HardLicenseHave { get => GameForm.HardLicenseHave; set => GameForm.HardLicenseHave = value; }
        internal static Il2CppStructArray<int> HardLicenseNedan { get => GameForm.HardLicenseNedan; set => GameForm.HardLicenseNedan = value; }
        internal static Il2CppStructArray<int> HardSyukka { get => GameForm.HardSyukka; set => GameForm.HardSyukka = value; }
        internal static Il2CppStructArray<int> HardSigoto { get => GameForm.HardSigoto; set => GameForm.HardSigoto = value; }
        internal static Il2CppStructArray<int> HardNinki { get => GameForm.HardNinki; set => GameForm.HardNinki = value; }
        internal static Il2CppStructArray<int> HardUpNinki { get => GameForm.HardUpNinki; set => GameForm.HardUpNinki = value; }
        internal static Il2CppStructArray<int> HardDevelop { get => GameForm.HardDevelop; set => GameForm.HardDevelop = value; }
        internal static Il2CppStructArray<int> HardDay { get => GameForm.HardDay; set => GameForm.HardDay = value; }
        internal static Il2CppStructArray<int> HardYoteiDay { get => GameForm.HardYoteiDay; set => GameForm.HardYoteiDay = value; }
        internal static Il2CppStructArray<int> HardEndDay { get => GameForm.HardEndDay; set => GameForm.HardEndDay = value; }
        internal static Il2CppStructArray<int> HardLiceSaiko { get => GameForm.HardLiceSaiko; set => GameForm.HardLiceSaiko = value; }
        internal static Il2CppStructArray<int> HardLiceHatubai { get => GameForm.HardLiceHatubai; set => GameForm.HardLiceHatubai = value; }
        internal static Il2CppStructArray<int> HardLiceShikin { get => GameForm.HardLiceShikin; set => GameForm.HardLiceShikin = value; }
        internal static Il2CppStructArray<int> HardList { get => GameForm.HardList; set => GameForm.HardList = value; }
        /// <summary>
        /// HardMax is also rewritten from the table by RecomputeHardMax below.
        /// </summary>
        internal static int HardMax { get => GameForm.HardMax; set => GameForm.HardMax = value; }
        internal static int HardIndex { get => GameForm.HardIndex; set => GameForm.HardIndex = value; }
        internal static int HardListMax { get => GameForm.HardListMax; set => GameForm.HardListMax = value; }

        internal static Il2CppStructArray<int> GameEnabled => GameForm.GameEnabled;
        internal static Il2CppStructArray<int> GameHard => GameForm.GameHard;

        internal static int GameEndYear { get => GameForm.GameEndYear; set => GameForm.GameEndYear = value; }
        internal static int TimeDay => GameForm.TimeDay;
        internal static long Shikin { get => GameForm.Shikin; set => GameForm.Shikin = value; }
        internal static int KaishaFanMax { get => GameForm.KaishaFanMax; set => GameForm.KaishaFanMax = value; }
        internal static string KaishaName => GameForm.KaishaName;

        // Records and mastery, read and restored by Prestige.
        internal static Il2CppStringArray HiScoreName => GameForm.HiScoreName;
        internal static Il2CppStructArray<int> HiScoreValue => GameForm.HiScoreValue;
        internal static long HiScoreShikin { get => GameForm.HiScoreShikin; set => GameForm.HiScoreShikin = value; }
        internal static Il2CppStructArray<int> GenreLevel => GameForm.GenreLevel;

        // One year is 48 weeks and one month 4; every date is 1-based.
        internal static int CurrentYear1Based => TimeDay / 48 + 1;
        /// <summary>
        /// Example: TimeDay 101 gives Year 3 (101/48 = 2), Month 2 (101 % 48 = 5, then 5/4 = 1) and
        /// Week 2 (101 % 4 = 1). Day 0 is Year 1 Month 1 Week 1.
        /// </summary>
        internal static int CurrentMonth1Based => TimeDay % 48 / 4 + 1;
        internal static int CurrentWeek1Based => TimeDay % 4 + 1;

        /// <summary>
        /// Gives the week-1 day of a month. ToDay(3, 2) = 2*48 + 1*4 = 100, which the properties
        /// above read back as Year 3 Month 2 Week 1. Months outside 1 to 12 are not checked and
        /// roll into a neighbouring year, so ToDay(1, 13) = 48 is Year 2 Month 1.
        /// </summary>
        internal static int ToDay(int year, int month) { return (year - 1) * 48 + (month - 1) * 4; }

        /// <summary>Highest point held by an enabled slot; -1 if none.</summary>
        internal static int MaxUsedPoint()
        {
            // Starting at -1 means that a table with no enabled slot, or with only negative
            // points, gives -1.
            int max = -1;
            for (int i = 0; i < HardEnabled.Length; i++)
                if (HardEnabled[i] != 0 && HardPoint[i] > max) max = HardPoint[i];
            return max;
        }

        internal static int CountActiveSlots()
        {
            // Enabled slots are counted anywhere in the table, so with gaps the count can be lower
            // than HardMax.
            int n = 0;
            for (int i = 0; i < HardEnabled.Length; i++) if (HardEnabled[i] != 0) n++;
            return n;
        }

        internal static bool PointInUse(int point) { return SlotOfPoint(point) >= 0; }

        /// <summary>The enabled slot holding the point; -1 if none.</summary>
        internal static int SlotOfPoint(int point)
        {
            // Returns the lowest enabled slot with that point. A disabled slot is ignored even
            // when its HardPoint still matches.
            for (int i = 0; i < HardEnabled.Length; i++)
                if (HardEnabled[i] != 0 && HardPoint[i] == point) return i;
            return -1;
        }

        internal static int AddHard(int point, int kind, string name, int maker, int graph, int relYear, int relMonth,
            int endYear, int endMonth, int ninki, int sigoto, int syukka, int licenseNedan, int kaihatuhi,
            int hiyouKeisu, int liceSaiko, int liceHatubai, int liceShikin)
        {
            // Before the MasterInit hook has set Form, nothing is added and -1 comes back.
            // Otherwise the result is whatever the game's AddHard returns.
            if (Form == null) return -1;
            return Form.AddHard(point, kind, name, maker, graph, relYear, relMonth, endYear, endMonth, ninki, sigoto,
                syukka, licenseNedan, kaihatuhi, hiyouKeisu, liceSaiko, liceHatubai, liceShikin);
        }

        /// <summary>HardMax is one past the highest enabled slot.</summary>
        internal static void RecomputeHardMax()
        {
            // Example: enabled flags [1, 0, 2, 0] give HardMax 3, since the last enabled slot is
            // 2. The gap at slot 1 does not lower it, and a table with no enabled slot gives 0.
            int max = 0;
            for (int i = 0; i < HardEnabled.Length; i++) if (HardEnabled[i] != 0) max = i + 1;
            HardMax = max;
        }

        internal static void AddMessage(string text)
        {
            // Without a form, the message is dropped without notice.
            if (Form != null) Form.AddMessage(text);
        }

        /// <summary>
        /// Any non-zero flag counts as set.
        /// </summary>
        internal static bool EndingFlagSet => GameForm.EndingFlag != 0;

        /// <summary>Writes the game's finale flag; false with no game loaded.</summary>
        internal static bool TrySetEndingFlag(int value)
        {
            // With no session, EndingFlag is left as it was, and only the false result tells the
            // caller.
            if (!Persistence.SessionActive) return false;
            GameForm.EndingFlag = value;
            return true;
        }

        /// <summary>Runs the game's own EndingEnd, so its flag and the ending hook both fire.</summary>
        internal static void CallEndingEnd()
        {
            // The EndingEnd postfix in Patches.cs is what calls Persistence.OnEndingSeen. Without
            // a form, neither the game's method nor that hook runs.
            if (Form != null) Form.EndingEnd();
        }
    }
}
