// Stand-in for the host game: its static console, game and record tables (namespace form), the
// form's weekly loop and console pipeline, and the save manager's positional save stream.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace form
{
    public class GameForm
    {
        public const int VanillaCapacity = 30;
        public const int GameCapacity = 64;
        public const long StartFunds = 500000;
        public static readonly string[] MakerNames = { "Kogane Works", "Arata Denki", "Mizuho Systems", "Hoshi Labs" };

        public static Il2CppStructArray<int> HardPoint, HardPointIndex, HardEnabled, HardGraph, HardMaker,
            HardKaihatuhi, HardHiyouKeisu, HardLicenseHave, HardLicenseNedan, HardSyukka, HardSigoto, HardNinki,
            HardUpNinki, HardDevelop, HardDay, HardYoteiDay, HardEndDay, HardLiceSaiko, HardLiceHatubai,
            HardLiceShikin, HardList;
        public static Il2CppStringArray HardName, HardCompany;
        public static int HardMax, HardIndex, HardListMax;

        public static Il2CppStructArray<int> GameEnabled, GameHard, GameSales;
        public static Il2CppStringArray GameName;

        public static Il2CppStringArray HiScoreName;
        public static Il2CppStructArray<int> HiScoreValue, GenreLevel;
        public static long HiScoreShikin;

        public static int GameEndYear, TimeDay, KaishaFanMax, EndingFlag;
        public static long Shikin;
        public static string KaishaName;
        public static readonly List<string> Messages = new List<string>();

        static GameForm() { Reset(); }

        /// <summary>Pristine tables at vanilla capacity, as the game holds them before any world.</summary>
        public static void Reset()
        {
            HardPoint = Ints(VanillaCapacity, 0); HardPointIndex = Ints(VanillaCapacity, -1);
            HardEnabled = Ints(VanillaCapacity, 0); HardGraph = Ints(VanillaCapacity, 0);
            HardMaker = Ints(VanillaCapacity, -1); HardKaihatuhi = Ints(VanillaCapacity, 0);
            HardHiyouKeisu = Ints(VanillaCapacity, 0); HardLicenseHave = Ints(VanillaCapacity, 0);
            HardLicenseNedan = Ints(VanillaCapacity, 0); HardSyukka = Ints(VanillaCapacity, 0);
            HardSigoto = Ints(VanillaCapacity, 0); HardNinki = Ints(VanillaCapacity, 0);
            HardUpNinki = Ints(VanillaCapacity, 0); HardDevelop = Ints(VanillaCapacity, 0);
            HardDay = Ints(VanillaCapacity, 0); HardYoteiDay = Ints(VanillaCapacity, 0);
            HardEndDay = Ints(VanillaCapacity, 0); HardLiceSaiko = Ints(VanillaCapacity, 0);
            HardLiceHatubai = Ints(VanillaCapacity, 0); HardLiceShikin = Ints(VanillaCapacity, 0);
            HardList = Ints(VanillaCapacity, 0);
            HardName = Strs(VanillaCapacity); HardCompany = Strs(VanillaCapacity);
            HardMax = 0; HardIndex = -1; HardListMax = 0;
            GameEnabled = Ints(GameCapacity, 0); GameHard = Ints(GameCapacity, -1);
            GameSales = Ints(GameCapacity, 0); GameName = Strs(GameCapacity);
            HiScoreName = Strs(5); HiScoreValue = Ints(5, 0); GenreLevel = Ints(8, 0); HiScoreShikin = 0;
            GameEndYear = 20; TimeDay = 0; KaishaFanMax = 0; EndingFlag = 0; Shikin = 0; KaishaName = "";
            Messages.Clear();
        }

        private static Il2CppStructArray<int> Ints(int n, int fill)
        {
            var a = new Il2CppStructArray<int>(n);
            for (int i = 0; i < n; i++) a[i] = fill;
            return a;
        }

        private static Il2CppStringArray Strs(int n)
        {
            var a = new Il2CppStringArray(n);
            for (int i = 0; i < n; i++) a[i] = "";
            return a;
        }

        private static int ToDay(int year, int month) { return (year - 1) * 48 + (month - 1) * 4; }

        /// <summary>The vanilla master: 26 consoles, points 0-25 in slots 0-25, over years 1-20.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MasterInit() { FillMaster(this); }

        private static void FillMaster(GameForm form)
        {
            ClearConsoles();
            for (int p = 0; p < 26; p++)
            {
                int maker = p % 4, year = 1 + p * 19 / 25, month = p * 5 % 12 + 1;
                string name = p == 0 ? "Home Computer" : MakerNames[maker].Split(' ')[0] + " Mk" + (p / 4 + 1) + (char)('A' + p % 4);
                form.AddHard(p, 1, name, maker, p % 8, year, month, p == 0 ? -1 : year + 6 + p % 3, p == 0 ? -1 : month,
                    p * 12 / 25, 40 + p, 200000 + p * 790000, 20000 + p * 39000, 1000 + p * 600, 100 + p * 116,
                    0, 0, p == 3 ? 1500 : 0);
            }
            UpdateConsoles();
        }

        private static void ClearConsoles()
        {
            int n = HardEnabled.Length;
            for (int i = 0; i < n; i++)
            {
                HardPoint[i] = 0; HardPointIndex[i] = -1; HardEnabled[i] = 0; HardName[i] = ""; HardCompany[i] = "";
                HardMaker[i] = -1; HardList[i] = 0;
            }
            HardMax = 0; HardListMax = 0; HardIndex = -1;
        }

        /// <summary>Fills the first free slot of every console table; -1 when the tables are full.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int AddHard(int point, int kind, string name, int maker, int graph, int relYear, int relMonth,
            int endYear, int endMonth, int ninki, int sigoto, int syukka, int licenseNedan, int kaihatuhi,
            int hiyouKeisu, int liceSaiko, int liceHatubai, int liceShikin)
        {
            int slot = -1;
            for (int i = 0; i < HardEnabled.Length; i++)
                if (HardEnabled[i] == 0) { slot = i; break; }
            if (slot < 0) return -1;
            HardEnabled[slot] = kind; HardPoint[slot] = point; HardName[slot] = name; HardMaker[slot] = maker;
            HardCompany[slot] = maker >= 0 && maker < MakerNames.Length ? MakerNames[maker] : "";
            HardGraph[slot] = graph; HardNinki[slot] = ninki; HardUpNinki[slot] = 0; HardSigoto[slot] = sigoto;
            HardSyukka[slot] = syukka; HardLicenseNedan[slot] = licenseNedan; HardKaihatuhi[slot] = kaihatuhi;
            HardHiyouKeisu[slot] = hiyouKeisu; HardLiceSaiko[slot] = liceSaiko; HardLiceHatubai[slot] = liceHatubai;
            HardLiceShikin[slot] = liceShikin; HardLicenseHave[slot] = 0; HardDevelop[slot] = 0; HardDay[slot] = 0;
            HardYoteiDay[slot] = ToDay(relYear, relMonth);
            HardEndDay[slot] = endYear < 0 ? -1 : ToDay(endYear, endMonth);
            if (point >= 0 && point < HardPointIndex.Length) HardPointIndex[point] = slot;
            if (HardMax < slot + 1) HardMax = slot + 1;
            return slot;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddMessage(string text) { Messages.Add(text); }

        /// <summary>One week: the date moves on, the console market updates, records are kept and
        /// the finale plays once year 20 is over.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WeekProc()
        {
            TimeDay++;
            UpdateConsoles();
            HiScoreSave();
            if (TimeDay >= 20 * 48 && EndingFlag == 0) EndingEnd();
        }

        private static void UpdateConsoles()
        {
            HardListMax = 0;
            for (int i = 0; i < HardEnabled.Length; i++)
            {
                if (HardEnabled[i] == 1 && TimeDay >= HardYoteiDay[i]) HardEnabled[i] = 2;
                else if (HardEnabled[i] == 2)
                {
                    HardDay[i]++;
                    if (HardEndDay[i] >= 0 && TimeDay >= HardEndDay[i]) HardEnabled[i] = 3;
                }
                if (HardEnabled[i] == 2) HardList[HardListMax++] = i;
            }
        }

        /// <summary>Records: nothing once the current year passes GameEndYear; else the highest
        /// funds and the top five sellers.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HiScoreSave()
        {
            if (TimeDay / 48 + 1 > GameEndYear) return;
            if (Shikin > HiScoreShikin) HiScoreShikin = Shikin;
            var best = new List<KeyValuePair<string, int>>();
            for (int i = 0; i < HiScoreName.Length; i++)
                if (!string.IsNullOrEmpty(HiScoreName[i])) best.Add(new KeyValuePair<string, int>(HiScoreName[i], HiScoreValue[i]));
            for (int i = 0; i < GameEnabled.Length; i++)
                if (GameEnabled[i] != 0 && !best.Exists(b => b.Key == GameName[i]))
                    best.Add(new KeyValuePair<string, int>(GameName[i], GameSales[i]));
            best.Sort((a, b) => b.Value.CompareTo(a.Value));
            for (int i = 0; i < HiScoreName.Length; i++)
            {
                HiScoreName[i] = i < best.Count ? best[i].Key : "";
                HiScoreValue[i] = i < best.Count ? best[i].Value : 0;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EndingEnd() { EndingFlag = 1; }

        /// <summary>The player's new game on a console slot; -1 when every game entry is used.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int ReleaseGame(string title, int hardSlot, int genre, int sales)
        {
            for (int i = 0; i < GameEnabled.Length; i++)
            {
                if (GameEnabled[i] != 0) continue;
                GameEnabled[i] = 1; GameHard[i] = hardSlot; GameSales[i] = sales; GameName[i] = title;
                Shikin += sales;
                KaishaFanMax += sales / 100;
                GenreLevel[genre]++;
                return i;
            }
            return -1;
        }

        /// <summary>A new world in the current tables: master consoles, day 0, start funds, no records.</summary>
        internal static void NewWorld()
        {
            TimeDay = 0; Shikin = StartFunds; KaishaFanMax = 0; EndingFlag = 0; KaishaName = "New Studio";
            HiScoreShikin = 0;
            for (int i = 0; i < HiScoreName.Length; i++) { HiScoreName[i] = ""; HiScoreValue[i] = 0; }
            for (int i = 0; i < GenreLevel.Length; i++) GenreLevel[i] = 0;
            for (int i = 0; i < GameEnabled.Length; i++) { GameEnabled[i] = 0; GameHard[i] = -1; GameSales[i] = 0; GameName[i] = ""; }
            FillMaster(new GameForm());
        }
    }

    public static class GameManager
    {
        public static string SaveDir = "saves";

        private static string SlotFile(int id) { return Path.Combine(SaveDir, "slot" + id + ".sav"); }

        private static IEnumerable<Il2CppStructArray<int>> IntTables()
        {
            yield return GameForm.HardPoint; yield return GameForm.HardPointIndex; yield return GameForm.HardEnabled;
            yield return GameForm.HardGraph; yield return GameForm.HardMaker; yield return GameForm.HardKaihatuhi;
            yield return GameForm.HardHiyouKeisu; yield return GameForm.HardLicenseHave; yield return GameForm.HardLicenseNedan;
            yield return GameForm.HardSyukka; yield return GameForm.HardSigoto; yield return GameForm.HardNinki;
            yield return GameForm.HardUpNinki; yield return GameForm.HardDevelop; yield return GameForm.HardDay;
            yield return GameForm.HardYoteiDay; yield return GameForm.HardEndDay; yield return GameForm.HardLiceSaiko;
            yield return GameForm.HardLiceHatubai; yield return GameForm.HardLiceShikin; yield return GameForm.HardList;
            yield return GameForm.GameEnabled; yield return GameForm.GameHard; yield return GameForm.GameSales;
            yield return GameForm.HiScoreValue; yield return GameForm.GenreLevel;
        }

        private static IEnumerable<Il2CppStringArray> StringTables()
        {
            yield return GameForm.HardName; yield return GameForm.HardCompany;
            yield return GameForm.GameName; yield return GameForm.HiScoreName;
        }

        /// <summary>Every table at its current length, no lengths written, then the scalars.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SaveGameData(int id)
        {
            Directory.CreateDirectory(SaveDir);
            using (var w = new BinaryWriter(File.Create(SlotFile(id))))
            {
                foreach (var t in IntTables())
                    for (int i = 0; i < t.Length; i++) w.Write(t[i]);
                foreach (var t in StringTables())
                    for (int i = 0; i < t.Length; i++) w.Write(t[i] ?? "");
                w.Write(GameForm.HardMax); w.Write(GameForm.HardIndex); w.Write(GameForm.HardListMax);
                w.Write(GameForm.TimeDay); w.Write(GameForm.KaishaFanMax); w.Write(GameForm.EndingFlag);
                w.Write(GameForm.Shikin); w.Write(GameForm.HiScoreShikin); w.Write(GameForm.KaishaName ?? "");
            }
        }

        /// <summary>Reads the slot back into the current tables at their current length; with no
        /// file, a new world.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LoadGameData(int id)
        {
            if (!File.Exists(SlotFile(id))) { GameForm.NewWorld(); return; }
            using (var r = new BinaryReader(File.OpenRead(SlotFile(id))))
            {
                foreach (var t in IntTables())
                    for (int i = 0; i < t.Length; i++) t[i] = r.ReadInt32();
                foreach (var t in StringTables())
                    for (int i = 0; i < t.Length; i++) t[i] = r.ReadString();
                GameForm.HardMax = r.ReadInt32(); GameForm.HardIndex = r.ReadInt32(); GameForm.HardListMax = r.ReadInt32();
                GameForm.TimeDay = r.ReadInt32(); GameForm.KaishaFanMax = r.ReadInt32(); GameForm.EndingFlag = r.ReadInt32();
                GameForm.Shikin = r.ReadInt64(); GameForm.HiScoreShikin = r.ReadInt64(); GameForm.KaishaName = r.ReadString();
            }
        }

        /// <summary>The title screen's New Game: the slot's file goes, then the slot loads fresh.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void NewGame(int id)
        {
            if (File.Exists(SlotFile(id))) File.Delete(SlotFile(id));
            LoadGameData(id);
        }
    }
}
