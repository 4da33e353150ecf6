/*
 * Draws an in-game IMGUI control window for the mod and turns clicks in it into writes on the
 * plugin's config entries, plus a few one-shot actions on the session, prestige and
 * console-generation code. Visibility starts from config in Awake and flips on a hotkey polled in
 * Update. OnGUI runs the frame: it scales the GUI matrix, builds styles once, handles title-bar
 * dragging, paints the frame, then draws the tab picked by _tab and a shared footer. Each tab
 * method keeps its own scroll position and reads live values from the plugin, persistence,
 * prestige and console code each time it is drawn, so nothing displayed is cached here.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;

namespace UngodlyEndless
{
    // Self-contained IMGUI window drawn entirely from OnGUI. Toggle with the configured key.
    public class EndlessGUI : MonoBehaviour
    {
        /// <summary>
        /// Gates all drawing in OnGUI; set from config in Awake, then flipped by the hotkey, the X
        /// button or Close.
        /// </summary>
        bool _visible;
        /// <summary>
        /// Ensures the hotkey-failure warning is logged at most once, however many frames the
        /// polling keeps throwing.
        /// </summary>
        bool _inputWarned;
        /// <summary>
        /// Index into TabNames; the switch in OnGUI maps 0 through 5 to the six tab methods.
        /// </summary>
        int _tab;
        /// <summary>
        /// Window rectangle in unscaled GUI coordinates; HandleDrag moves only its x and y, so the
        /// size stays 840 by 600.
        /// </summary>
        Rect _win = new Rect(70f, 60f, 840f, 600f);
        /// <summary>
        /// True between a mouse-down on the title bar and the next mouse-up; only then does
        /// MouseDrag move the window.
        /// </summary>
        bool _dragging;
        /// <summary>
        /// Cursor position relative to the window's top-left corner at the grab, so the window
        /// doesn't jump to put its corner under the cursor.
        /// </summary>
        Vector2 _dragOff;
        /// <summary>
        /// One scroll offset per tab (each tab method uses the index matching its tab), so
        /// switching tabs keeps each tab's scroll position.
        /// </summary>
        Vector2[] _scroll = new Vector2[8];
        /// <summary>
        /// Last action result, shown under the footer buttons until another action replaces it.
        /// </summary>
        string _status = "";
        /// <summary>
        /// Two-step confirmation flags for the bank and replay buttons; each stays set across
        /// frames and tab switches until its YES or cancel is clicked.
        /// </summary>
        bool _confirmBank, _confirmReplay;

        /// <summary>
        /// Single-pixel solid-colour textures created in Awake; stretched over rectangles for the
        /// background, title bar, shaded rows and warning bands.
        /// </summary>
        Texture2D _texBg, _texBar, _texRow, _texWarn;
        GUIStyle _stTitle, _stHead, _stNote, _stLabel, _stValue, _stField, _stBtn, _stTab;
        GUIStyle _stRowA, _stRowB, _stToggle, _stWarn;
        /// <summary>
        /// Set once BuildStyles has run, so the styles are created on the first visible OnGUI call
        /// and reused afterwards.
        /// </summary>
        bool _stylesReady;

        /// <summary>
        /// Shared empty layout-option array, passed where a call needs options but none apply,
        /// instead of allocating one per call.
        /// </summary>
        static readonly GUILayoutOption[] None = new GUILayoutOption[0];
        static readonly string[] TabNames = { "Status", "Score Lock", "Endless", "Stats Curve", "Prestige", "Data + Help" };
        static readonly string[] ScoreModes = { "Vanilla", "CustomYear", "Never" };
        static readonly string[] Themes = { "TechEras", "Mythic", "Cosmic", "Retro", "Mixed" };

        /// <summary>
        /// Il2CppInterop needs this pointer constructor on a managed type injected into the IL2CPP
        /// runtime so native code can wrap existing instances.
        /// </summary>
        public EndlessGUI(IntPtr ptr) : base(ptr) { }

        /// <summary>
        /// The helpers below are kept out of IL2CPP type registration, so their managed-only
        /// signatures need no native counterpart; each builds a new option array per call.
        /// </summary>
        [Il2CppInterop.Runtime.Attributes.HideFromIl2Cpp]
        static GUILayoutOption[] W(float w) { return new[] { GUILayout.Width(w) }; }
        [Il2CppInterop.Runtime.Attributes.HideFromIl2Cpp]
        static GUILayoutOption[] WH(float w, float h) { return new[] { GUILayout.Width(w), GUILayout.Height(h) }; }
        [Il2CppInterop.Runtime.Attributes.HideFromIl2Cpp]
        static GUILayoutOption[] Grow() { return new[] { GUILayout.ExpandWidth(true) }; }

        /// <summary>
        /// Reads the start-visible setting before any frame is drawn and creates the four textures,
        /// which BuildStyles later assigns to the row and warning styles.
        /// </summary>
        public void Awake()
        {
            _visible = Plugin.CfgGuiStartsVisible.Value;
            _texBg = Solid(new Color(0.078f, 0.086f, 0.106f, 1f));
            _texBar = Solid(new Color(0.478f, 0.322f, 0.086f, 1f));
            _texRow = Solid(new Color(0.125f, 0.137f, 0.165f, 1f));
            _texWarn = Solid(new Color(0.35f, 0.13f, 0.1f, 1f));
        }

        /// <summary>
        /// Makes a 1x1 texture filled with one colour; Apply uploads the pixel, and stretching it
        /// over any rectangle gives a flat fill.
        /// </summary>
        [Il2CppInterop.Runtime.Attributes.HideFromIl2Cpp]
        static Texture2D Solid(Color c)
        {
            var t = new Texture2D(1, 1);
            t.SetPixel(0, 0, c);
            t.Apply();
            // HideAndDontSave keeps the texture alive across scene loads and out of the hierarchy,
            // since this component holds it for its whole life.
            t.hideFlags = HideFlags.HideAndDontSave;
            return t;
        }

        /// <summary>
        /// Polls the toggle key each frame; the try/catch lets the component keep running when
        /// input polling throws, leaving the start-visible setting as the only way to show the
        /// window.
        /// </summary>
        public void Update()
        {
            try
            {
                // GetKeyDown is true only on the frame the key goes down, so one press flips
                // visibility exactly once.
                if (Input.GetKeyDown(Plugin.GuiKey)) _visible = !_visible;
            }
            catch (Exception ex)
            {
                if (!_inputWarned)
                {
                    _inputWarned = true;
                    Plugin.Logger.LogWarning("Hotkey polling unavailable (" + ex.Message + "). Set '8. GUI / StartVisible' to true in the config to use the window.");
                }
            }
        }

        /// <summary>
        /// Creates every style from the current GUI skin; GUI.skin is only usable inside OnGUI,
        /// which is why this is called from there instead of Awake.
        /// </summary>
        [Il2CppInterop.Runtime.Attributes.HideFromIl2Cpp]
        void BuildStyles()
        {
            // Guard so the styles, and the textures assigned into them, are built once rather than
            // on every OnGUI event.
            if (_stylesReady) return;
            var sk = GUI.skin;
            _stTitle = new GUIStyle(sk.label) { fontSize = 14, fontStyle = FontStyle.Bold };
            _stHead = new GUIStyle(sk.label) { fontSize = 13, fontStyle = FontStyle.Bold };
            _stNote = new GUIStyle(sk.label) { fontSize = 11 };
            _stLabel = new GUIStyle(sk.label) { fontSize = 12 };
            _stValue = new GUIStyle(sk.label) { fontSize = 12, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
            _stField = new GUIStyle(sk.textField) { fontSize = 12 };
            _stBtn = new GUIStyle(sk.button) { fontSize = 12 };
            _stTab = new GUIStyle(sk.button) { fontSize = 11 };
            _stToggle = new GUIStyle(sk.button) { fontSize = 12, alignment = TextAnchor.MiddleLeft };
            // Rows alternate between the shaded A style and the plain B style to stripe the status
            // table; B has no background and shows the window colour.
            _stRowA = new GUIStyle(); _stRowA.normal.background = _texRow;
            _stRowB = new GUIStyle();
            _stWarn = new GUIStyle(); _stWarn.normal.background = _texWarn;
            _stylesReady = true;
        }

        /// <summary>
        /// Unity calls this several times per frame (layout, repaint, input); layout calls must
        /// happen in the same order every time, so tab and confirm state only change through clicks
        /// handled within these calls.
        /// </summary>
        public void OnGUI()
        {
            if (!_visible) return;
            // Scale from config is applied to the whole GUI matrix, so the window and its contents
            // grow or shrink together while _win keeps its unscaled coordinates.
            float scale = Plugin.CfgGuiScale.Value;
            Matrix4x4 prevMatrix = GUI.matrix;
            // Scaling only when the value differs from 1 leaves the existing matrix untouched at
            // the default; the previous matrix is restored at the end of this method.
            if (scale != 1f) GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scale, scale, 1f));
            // Styles must exist before the first Label or Button call below uses them.
            BuildStyles();
            HandleDrag();

            // GUI.color tints every texture drawn after it; the current colour is saved and put
            // back after the frame so later drawing is not tinted.
            var border = GUI.color;
            GUI.color = new Color(0.85f, 0.62f, 0.22f, 1f);
            // The background texture is drawn 2 pixels larger on each side with a gold tint, then
            // the untinted background covers the middle, leaving a 2-pixel gold border.
            GUI.DrawTexture(new Rect(_win.x - 2, _win.y - 2, _win.width + 4, _win.height + 4), _texBg);
            GUI.color = Color.white;
            GUI.DrawTexture(_win, _texBg);
            // Title bar strip, 28 pixels high, matching the height of the header row laid out
            // below and the drag area in HandleDrag.
            GUI.DrawTexture(new Rect(_win.x, _win.y, _win.width, 28), _texBar);
            GUI.color = border;

            // All layout calls until EndArea are placed relative to the window rectangle, so
            // moving _win moves every control.
            GUILayout.BeginArea(_win);
            GUILayout.BeginHorizontal(new[] { GUILayout.Height(28) });
            GUILayout.Space(8);
            GUILayout.Label("UngodlyEndless v1.0.0  -  by JalvaRix (MelvaTec)", _stTitle, None);
            GUILayout.FlexibleSpace();
            // Clicking X only hides the window; all state, including the selected tab and scroll
            // positions, is kept for the next opening.
            if (GUILayout.Button("X", _stBtn, WH(26, 22))) _visible = false;
            GUILayout.Space(4);
            GUILayout.EndHorizontal();

            GUILayout.Space(4);
            GUILayout.BeginHorizontal(None);
            // One button per tab name; the selected one is tinted gold, with the colour restored
            // after each button so only that button changes.
            for (int i = 0; i < TabNames.Length; i++)
            {
                var keep = GUI.color;
                // The highlight compares against _tab before the click is handled, so a newly
                // picked tab shows as selected from the next GUI call onward.
                if (i == _tab) GUI.color = new Color(1f, 0.83f, 0.45f, 1f);
                if (GUILayout.Button(TabNames[i], _stTab, None)) _tab = i;
                GUI.color = keep;
            }
            GUILayout.EndHorizontal();
            GUILayout.Space(4);

            // Any _tab value outside 0 to 5 draws no body, leaving just the header and footer.
            switch (_tab)
            {
                case 0: DrawStatus(); break;
                case 1: DrawScoreLock(); break;
                case 2: DrawEndless(); break;
                case 3: DrawStatsCurve(); break;
                case 4: DrawPrestige(); break;
                case 5: DrawDataHelp(); break;
            }

            GUILayout.FlexibleSpace();
            GUILayout.BeginHorizontal(new[] { GUILayout.Height(30) });
            // Saves the plugin config, then marks persistence dirty and forces a flush, so the
            // per-save sidecar is written along with the config file.
            if (GUILayout.Button("Save Config", _stBtn, None))
            {
                Plugin.SaveConfigFile();
                // MarkDirty before FlushIfDirty makes the flush happen even when nothing else has
                // changed since the last write.
                Persistence.MarkDirty();
                Persistence.FlushIfDirty(true);
                _status = "Config saved to BepInEx/config/jalvarix.gds.ungodlyendless.cfg" + (Persistence.SessionActive ? " + sidecar flushed." : ".");
            }
            if (GUILayout.Button("Close", _stBtn, W(90))) _visible = false;
            GUILayout.EndHorizontal();
            GUILayout.Label(_status, _stNote, None);
            GUILayout.EndArea();
            // Restores the matrix saved at the start so other GUI code drawing after this
            // component is not scaled.
            GUI.matrix = prevMatrix;
        }

        /// <summary>
        /// Moves the window by dragging its title bar, using the raw mouse events before any
        /// control sees them.
        /// </summary>
        [Il2CppInterop.Runtime.Attributes.HideFromIl2Cpp]
        void HandleDrag()
        {
            var ev = Event.current;
            // Event.current can be null outside a GUI event, in which case dragging is skipped for
            // this call.
            if (ev == null) return;
            // The grab area is the title bar minus its right 34 pixels, which keeps the 26-pixel X
            // button and its 4-pixel margin clickable instead of starting a drag.
            var bar = new Rect(_win.x, _win.y, _win.width - 34, 28);
            switch (ev.type)
            {
                case EventType.MouseDown:
                    // Worked example: window at (70,60) and a click at (100,70) store an offset of
                    // (30,10); Use() consumes the event so no control under the cursor also
                    // reacts.
                    if (bar.Contains(ev.mousePosition)) { _dragging = true; _dragOff = ev.mousePosition - new Vector2(_win.x, _win.y); ev.Use(); }
                    break;
                case EventType.MouseDrag:
                    // Continuing the example: dragging the cursor to (200,150) places the window
                    // corner at (170,140), keeping the grab point under the cursor.
                    if (_dragging) { _win.x = ev.mousePosition.x - _dragOff.x; _win.y = ev.mousePosition.y - _dragOff.y; ev.Use(); }
                    break;
                case EventType.MouseUp:
                    // Any mouse-up ends the drag wherever it happens, even outside the title bar.
                    _dragging = false;
                    break;
            }
        }

        /// <summary>
        /// Draws a checkbox-like button and returns the flipped value on the call where it is
        /// clicked, otherwise the value passed in.
        /// </summary>
        [Il2CppInterop.Runtime.Attributes.HideFromIl2Cpp]
        bool ToggleRow(bool value, string label)
        {
            // The label prefix shows the state: "[X]" when on, an empty box when off.
            if (GUILayout.Button((value ? "[X]  " : "[   ]  ") + label, _stToggle, Grow())) return !value;
            return value;
        }

        /// <summary>
        /// Binds a ToggleRow to a boolean config entry, so the entry changes only when the button
        /// is clicked.
        /// </summary>
        [Il2CppInterop.Runtime.Attributes.HideFromIl2Cpp]
        void CfgToggle(BepInEx.Configuration.ConfigEntry<bool> entry, string label)
        {
            bool newVal = ToggleRow(entry.Value, label);
            // Assigning only on change keeps the entry from being written on every GUI event.
            if (newVal != entry.Value) entry.Value = newVal;
        }

        /// <summary>
        /// Row of step buttons for an integer config entry: "-" and "+" move by small, "--" and
        /// "++" by big, with the current value shown between them.
        /// </summary>
        [Il2CppInterop.Runtime.Attributes.HideFromIl2Cpp]
        void CfgIntRow(BepInEx.Configuration.ConfigEntry<int> entry, string label, int small, int big, string suffix)
        {
            GUILayout.BeginHorizontal(None);
            GUILayout.Label(label, _stLabel, W(300));
            // The coarse buttons appear only when big exceeds small; the per-wave row passes 1 and
            // 1, so it shows just "-" and "+". This method applies no bounds of its own.
            if (big > small && GUILayout.Button("--", _stBtn, W(34))) entry.Value -= big;
            if (GUILayout.Button("-", _stBtn, W(30))) entry.Value -= small;
            // The value goes through Fmt, so large numbers show thousands separators, and the
            // suffix is appended, such as " %" or " wk".
            GUILayout.Label(Fmt(entry.Value) + suffix, _stValue, W(120));
            if (GUILayout.Button("+", _stBtn, W(30))) entry.Value += small;
            if (big > small && GUILayout.Button("++", _stBtn, W(34))) entry.Value += big;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Shows a string config entry and steps it to the next option in the given list on each
        /// click, wrapping at the end.
        /// </summary>
        [Il2CppInterop.Runtime.Attributes.HideFromIl2Cpp]
        void CfgCycle(BepInEx.Configuration.ConfigEntry<string> entry, string label, string[] options)
        {
            GUILayout.BeginHorizontal(None);
            GUILayout.Label(label, _stLabel, W(300));
            GUILayout.Label(entry.Value, _stValue, W(120));
            if (GUILayout.Button("change", _stBtn, W(70)))
            {
                // Matching is exact and case-sensitive; a value not in the list gives -1.
                int i = Array.IndexOf(options, entry.Value);
                // Worked example with three options: index 2 gives (2+1+3)%3 = 0, wrapping to the
                // first, and an unknown value at -1 gives (0+3)%3 = 0, also landing on the first.
                entry.Value = options[(i + 1 + options.Length) % options.Length];
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Section heading in bold with a warm tint; the previous colour is restored so later
        /// controls are unaffected.
        /// </summary>
        [Il2CppInterop.Runtime.Attributes.HideFromIl2Cpp]
        void Header(string text)
        {
            var keep = GUI.color;
            GUI.color = new Color(1f, 0.85f, 0.55f, 1f);
            GUILayout.Label(text, _stHead, None);
            GUI.color = keep;
        }

        [Il2CppInterop.Runtime.Attributes.HideFromIl2Cpp]
        void Note(string text)
        {
            var keep = GUI.color;
            GUI.color = new Color(0.80f, 0.82f, 0.86f, 1f);
            GUILayout.Label(text, _stNote, None);
            GUI.color = keep;
        }

        /// <summary>
        /// Full-width label on the dark red warning texture, used for conditions that need the
        /// user's attention.
        /// </summary>
        [Il2CppInterop.Runtime.Attributes.HideFromIl2Cpp]
        void WarnBand(string text)
        {
            // Passing the warning style to BeginHorizontal gives the whole row its background, not
            // just the label.
            GUILayout.BeginHorizontal(_stWarn, None);
            GUILayout.Space(6);
            var keep = GUI.color;
            GUI.color = new Color(1f, 0.8f, 0.7f, 1f);
            GUILayout.Label(text, _stLabel, Grow());
            GUI.color = keep;
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Formats with thousands separators under the invariant culture, so the output does not
        /// depend on the system locale; for example 1234567 becomes "1,234,567".
        /// </summary>
        [Il2CppInterop.Runtime.Attributes.HideFromIl2Cpp]
        internal static string Fmt(long v)
        {
            return v.ToString("N0", CultureInfo.InvariantCulture);
        }

        // ------------------------------------------------------------ status

        [Il2CppInterop.Runtime.Attributes.HideFromIl2Cpp]
        void DrawStatus()
        {
            // Read-only dashboard of live session, console market and prestige values, followed by
            // the action buttons; each value is fetched again on every GUI call.
            _scroll[0] = GUILayout.BeginScrollView(_scroll[0], None);
            if (!Plugin.CfgMasterEnable.Value)
                WarnBand("MasterEnable is OFF - the mod is dormant. Flip it on in the Data + Help tab.");

            Header("Session");
            // Session rows are shown only while a save is loaded; otherwise a single note replaces
            // them.
            if (!Persistence.SessionActive)
            {
                Note("No game loaded yet. Start or continue a game - everything below goes live the moment a save loads.");
            }
            else
            {
                GUILayout.BeginHorizontal(_stRowA, None);
                GUILayout.Label("Date", _stLabel, W(170));
                GUILayout.Label("Year " + GameRefs.CurrentYear1Based + "  Month " + GameRefs.CurrentMonth1Based + "  Week " + GameRefs.CurrentWeek1Based + "   (TimeDay " + GameRefs.TimeDay + ")", _stLabel, Grow());
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal(_stRowB, None);
                GUILayout.Label("Company", _stLabel, W(170));
                GUILayout.Label(GameRefs.KaishaName + "   Funds " + Fmt(GameRefs.Shikin) + "   Fans " + Fmt(GameRefs.KaishaFanMax), _stLabel, Grow());
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal(_stRowA, None);
                GUILayout.Label("Score lock", _stLabel, W(170));
                // Records are reported frozen once the current year passes GameEndYear; for
                // example Year 21 against an end year of 20 shows FROZEN, while Year 20 still
                // counts.
                GUILayout.Label((GameRefs.CurrentYear1Based > GameRefs.GameEndYear ? "Records FROZEN" : "Records counting") + "  -  GameEndYear = " + GameRefs.GameEndYear + "  (mode " + Plugin.CfgScoreLockMode.Value + ")", _stLabel, Grow());
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal(_stRowB, None);
                GUILayout.Label("Ending", _stLabel, W(170));
                // Shows two separate ending facts: the game's finale flag, and whether persistence
                // recorded the ending as seen for this save.
                GUILayout.Label((GameRefs.EndingFlagSet ? "finale flag SET" : "finale flag clear") + "  /  seen on this save: " + (Persistence.EndingSeenThisSlot ? "YES" : "no"), _stLabel, Grow());
                GUILayout.EndHorizontal();
            }

            GUILayout.Space(6);
            Header("Endless console market");
            GUILayout.BeginHorizontal(_stRowA, None);
            GUILayout.Label("Console slots", _stLabel, W(170));
            // Used and total console capacity, with a note on whether the tables have been
            // enlarged.
            GUILayout.Label(EndlessCore.CapacityUsed + " used / " + EndlessCore.CapacityTotal + " capacity" +
                (EndlessCore.Enlarged ? "  (tables enlarged)" : "  (vanilla 30 - enlarges on load)"), _stLabel, Grow());
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal(_stRowB, None);
            GUILayout.Label("Generation", _stLabel, W(170));
            var sc = Persistence.State;
            // A negative ETA means nothing is scheduled, and the countdown text is then left out.
            int etaWeeks = EndlessCore.NextInjectionEtaWeeks();
            // The breakdown assumes 48 weeks a year and 4 weeks a month; for example 100 weeks
            // gives 100/48 = 2 years and (100%48)/4 = 1 month.
            GUILayout.Label((sc != null ? "next gen #" + sc.GenCounter : "n/a") +
                (etaWeeks >= 0 ? "   registers in " + etaWeeks + " week(s) (" + (etaWeeks / 48) + "y " + ((etaWeeks % 48) / 4) + "m)" : ""), _stLabel, Grow());
            GUILayout.EndHorizontal();
            // Warning shown while console generation is halted, which the message ties to the
            // tables being full.
            if (EndlessCore.Halted)
                WarnBand("Console tables are FULL - raise MaxTotalConsoles in the Endless tab, then Save Config.");

            GUILayout.Space(6);
            Header("Prestige");
            GUILayout.BeginHorizontal(_stRowA, None);
            GUILayout.Label("This save", _stLabel, W(170));
            // With no persistence state loaded, the prestige level shows as 0 rather than failing
            // on null.
            GUILayout.Label("Prestige level " + (sc != null ? sc.PrestigeLevel : 0), _stLabel, Grow());
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal(_stRowB, None);
            GUILayout.Label("Banked package", _stLabel, W(170));
            // When a package is armed, the line shows the payout preview, fans and source company;
            // otherwise "none".
            GUILayout.Label(Prestige.Bank.Armed
                ? "ARMED - L" + Prestige.Bank.Level + ", " + Fmt(Prestige.PayoutPreview()) + " funds + " + Fmt(Prestige.Bank.Fans) + " fans from '" + Prestige.Bank.FromCompany + "'. Start a NEW GAME to collect."
                : "none", _stLabel, Grow());
            GUILayout.EndHorizontal();

            GUILayout.Space(8);
            Header("Actions");
            GUILayout.BeginHorizontal(None);
            // Runs one injection immediately and shows the message it returns, whether it
            // succeeded or not.
            if (GUILayout.Button("Inject Console Wave NOW", _stBtn, None))
            {
                string msg; EndlessCore.InjectNow(out msg); _status = msg;
            }
            // Same dirty-then-forced-flush sequence as the footer save, without writing the config
            // file.
            if (GUILayout.Button("Force Sidecar Save", _stBtn, None))
            {
                Persistence.MarkDirty(); Persistence.FlushIfDirty(true);
                _status = Persistence.SessionActive ? "Sidecar written for save slot " + Persistence.CurrentSaveId + "." : "No session - nothing to write.";
            }
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal(None);
            // Banking is two-step: the first button checks CanBank and only opens the confirmation
            // if it passes; otherwise the reason goes to the status line.
            if (!_confirmBank)
            {
                if (GUILayout.Button("Bank Prestige...", _stBtn, None))
                {
                    // Confirmation is not opened on failure, so the YES button can only appear
                    // after a successful eligibility check.
                    string why; if (Prestige.CanBank(out why)) _confirmBank = true; else _status = why;
                }
            }
            else
            {
                GUILayout.Label("Bank " + Plugin.CfgPrestigeCarryMoneyPct.Value + "% of funds + " + Plugin.CfgPrestigeCarryFansPct.Value + "% of fans?", _stLabel, None);
                // BankNow runs only from the confirm button; the confirmation closes whatever the
                // outcome, and the returned message is shown.
                if (GUILayout.Button("YES - BANK IT", _stBtn, None)) { string msg; Prestige.BankNow(out msg); _status = msg; _confirmBank = false; }
                if (GUILayout.Button("cancel", _stBtn, W(70))) _confirmBank = false;
            }
            // The cancel button appears only while a package is armed and sits in the same row as
            // the bank controls.
            if (Prestige.Bank.Armed && GUILayout.Button("Cancel Banked Package", _stBtn, None)) { Prestige.CancelBank(); _status = "Banked prestige package cancelled."; }
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal(None);
            // Replay also asks for confirmation before the finale flag is written.
            if (!_confirmReplay)
            {
                if (GUILayout.Button("Replay Ending (re-arm finale)", _stBtn, None)) _confirmReplay = true;
            }
            else
            {
                GUILayout.Label("Clear the finale flag so the Year-20 ending can trigger again?", _stLabel, None);
                if (GUILayout.Button("YES - REPLAY", _stBtn, None))
                {
                    // Sets the finale flag to 0; a false return is reported as no game loaded.
                    bool ok = GameRefs.TrySetEndingFlag(0);
                    _status = ok ? "Finale flag cleared - the ending will play again when its trigger comes around. (Your 'seen' badge for prestige is kept.)" : "Could not touch the flag - load a game first.";
                    _confirmReplay = false;
                }
                if (GUILayout.Button("cancel", _stBtn, W(70))) _confirmReplay = false;
            }
            // Requires a loaded session, then calls the game's ending-end routine, which this
            // status message describes as setting the flag and recording it.
            if (GUILayout.Button("Mark Ending Seen", _stBtn, None))
            {
                // Without a session nothing is called and the user is asked to load a game first.
                if (Persistence.SessionActive) { GameRefs.CallEndingEnd(); _status = "Ending marked as seen (finale flag set + recorded in the sidecar)."; }
                else _status = "Load a game first.";
            }
            GUILayout.EndHorizontal();

            GUILayout.EndScrollView();
        }

        // --------------------------------------------------------- score lock

        [Il2CppInterop.Runtime.Attributes.HideFromIl2Cpp]
        void DrawScoreLock()
        {
            // Score-lock settings: a mode cycled through Vanilla, CustomYear and Never, and the
            // year used by CustomYear.
            _scroll[1] = GUILayout.BeginScrollView(_scroll[1], None);
            Header("Score Lock - when do your Records stop counting?");
            Note("Vanilla Game Dev Story freezes the Records screen (best-selling game, highest funds)\n" +
                 "after Year 20 - one single check inside the game's own HiScoreSave. This mod owns that\n" +
                 "check's year value, so every mode below behaves 100% natively.");

            GUILayout.Space(6);
            // Cycling wraps from Never back to Vanilla; a stored mode spelled differently from
            // these three names resets to Vanilla on the next click.
            CfgCycle(Plugin.CfgScoreLockMode, "Mode  (Vanilla / CustomYear / Never)", ScoreModes);
            Note("Vanilla = freeze after Year 20, exactly like the base game.\n" +
                 "CustomYear = freeze after the year below.\n" +
                 "Never = records keep climbing forever - the true endless experience.");

            GUILayout.Space(6);
            // Steps by 1 and 10; the year range stated in the label is not enforced by CfgIntRow.
            CfgIntRow(Plugin.CfgScoreLockYear, "Custom year  (1 - 999, used by CustomYear mode)", 1, 10, "");
            Note("1 = only your first year counts (brutal speedrun scoring). 999 = a near-endless window\n" +
                 "without picking Never. Changes apply within one in-game week - no restart needed.");
            GUILayout.EndScrollView();
        }

        // ------------------------------------------------------------ endless

        [Il2CppInterop.Runtime.Attributes.HideFromIl2Cpp]
        void DrawEndless()
        {
            // Settings for scheduling, sizing, naming and artwork of the endless console
            // generations, all written straight to their config entries.
            _scroll[2] = GUILayout.BeginScrollView(_scroll[2], None);
            Header("Endless Consoles - the march of technology never stops");
            CfgToggle(Plugin.CfgEndlessEnable, "Enable endless console generations (the heart of this mod)");
            Note("New machines are registered through the game's own hardware pipeline, so announcements,\n" +
                 "launches, license sales, popularity drift and discontinuations are all vanilla behaviour.");

            GUILayout.Space(6);
            CfgIntRow(Plugin.CfgEndlessStartYear, "First modded generation releases in Year  (1-999)", 1, 10, "");
            Note("Default 21 picks up right where the vanilla timeline stops (its last launches land Year 19-22).");
            CfgIntRow(Plugin.CfgEndlessIntervalYears, "Years between generations  (1-20)", 1, 5, "");
            CfgIntRow(Plugin.CfgEndlessReleaseMonth, "Launch month  (1-12)", 1, 3, "");
            CfgIntRow(Plugin.CfgEndlessLeadWeeks, "Announce lead  (4-96 weeks before launch)", 4, 12, " wk");
            Note("How long before launch the console is registered with the market - your saving-up window.");
            CfgIntRow(Plugin.CfgEndlessLifespanYears, "Lifespan  (1-99 years until discontinued)", 1, 5, " yr");
            CfgIntRow(Plugin.CfgEndlessEvergreenEveryN, "Evergreen every Nth generation  (0 = never)", 1, 2, "");
            Note("Evergreen consoles never die - like the vanilla PC. A safety net for your back catalogue.");
            // Small and big step are both 1, so this row shows only the single-step buttons.
            CfgIntRow(Plugin.CfgEndlessPerWave, "Consoles per generation wave  (1-4)", 1, 1, "");
            Note("2 recreates classic home+handheld pairs. 3-4 = console wars.");
            // Steps by 16 and 64, for example 96 to 112 with "+" or 160 with "++".
            CfgIntRow(Plugin.CfgEndlessMaxCapacity, "Max total consoles  (32-512 table capacity)", 16, 64, "");
            Note("Each console permanently occupies a slot; the base game caps out at 30 - this mod's table\n" +
                 "surgery is what makes endless mode possible. 96 lasts well past Year 150 at default pacing.\n" +
                 "Raising it mid-save is safe and takes effect immediately.");

            GUILayout.Space(6);
            // Theme cycles through the five names and wraps to the first; the custom-name note
            // below is built from NameForge's counts each time the tab is drawn.
            CfgCycle(Plugin.CfgEndlessNameTheme, "Console name theme", Themes);
            Note("TechEras = sleek hardware names. Mythic = legendary beasts. Cosmic = space-age.\n" +
                 "Retro = 8/16-bit nostalgia. Mixed rotates all four. Custom names: drop\n" +
                 "UngodlyEndless.CustomNames.json in BepInEx/config/UngodlyEndless/ - " +
                 (NameForge.CustomNamesLoaded > 0 ? NameForge.CustomNamesLoaded + " loaded, " + NameForge.CustomNamesRemaining + " unused." : "none loaded."));
            GUILayout.BeginHorizontal(None);
            GUILayout.Label("Graphic pool (sprite ids 0-7, comma separated)", _stLabel, W(300));
            // The pool is edited as free text; no parsing or validation happens here.
            string pool = GUILayout.TextField(Plugin.CfgEndlessGraphPool.Value, _stField, Grow());
            // Ordinal comparison means the entry is assigned only when the text actually changes,
            // not on every GUI event.
            if (!string.Equals(pool, Plugin.CfgEndlessGraphPool.Value, StringComparison.Ordinal)) Plugin.CfgEndlessGraphPool.Value = pool;
            GUILayout.EndHorizontal();
            Note("The game ships exactly 8 hardware sprite sheets; modded consoles cycle this pool so their\n" +
                 "market artwork always exists. Default 1,2,3,4,5,6 skips the PC look (0).");
            CfgToggle(Plugin.CfgEndlessNews, "Message-feed news line when a new generation is registered");
            GUILayout.EndScrollView();
        }

        // --------------------------------------------------------- stats curve

        [Il2CppInterop.Runtime.Attributes.HideFromIl2Cpp]
        void DrawStatsCurve()
        {
            // Start value, per-generation growth and cap for each console stat, with step sizes
            // scaled to each stat's range so the buttons move by useful amounts.
            _scroll[3] = GUILayout.BeginScrollView(_scroll[3], None);
            Header("Stats Curve - how each generation grows (all compounding per generation, all capped)");
            Note("Gen 0 uses the Start values; every following generation multiplies by its growth percent.\n" +
                 "Vanilla context: install base tops at 20,000,000 - license 999,999 - dev fee 16,000 -\n" +
                 "cost coefficient 3,000 - launch popularity 0-12 - work capacity 60-64.");

            GUILayout.Space(6);
            Header("Install base (units shipped = your sales ceiling)");
            // Install-base start moves by one or ten million per click.
            CfgIntRow(Plugin.CfgStatSyukkaBase, "Start  (100,000 - 500,000,000)", 1000000, 10000000, "");
            CfgIntRow(Plugin.CfgStatSyukkaGrowthPct, "Growth per gen  (0-100%)", 1, 5, " %");
            CfgIntRow(Plugin.CfgStatSyukkaCapMillions, "Hard cap  (1-2000 million units)", 50, 250, " M");

            GUILayout.Space(4);
            Header("License price (your cost to develop on it)");
            CfgIntRow(Plugin.CfgStatLicenseBase, "Start  (0 - 100,000,000)", 50000, 500000, "");
            CfgIntRow(Plugin.CfgStatLicenseGrowthPct, "Growth per gen  (0-100%)", 1, 5, " %");
            CfgIntRow(Plugin.CfgStatLicenseCap, "Hard cap  (0 - 500,000,000)", 1000000, 10000000, "");

            GUILayout.Space(4);
            Header("Per-project dev fee");
            CfgIntRow(Plugin.CfgStatDevFeeBase, "Start  (0 - 10,000,000)", 1000, 10000, "");
            CfgIntRow(Plugin.CfgStatDevFeeGrowthPct, "Growth per gen  (0-100%)", 1, 5, " %");
            CfgIntRow(Plugin.CfgStatDevFeeCap, "Hard cap  (0 - 100,000,000)", 100000, 500000, "");

            GUILayout.Space(4);
            Header("Running-cost coefficient (how pricey the hardware is to build for)");
            CfgIntRow(Plugin.CfgStatCostCoefBase, "Start  (100 - 100,000)", 100, 500, "");
            CfgIntRow(Plugin.CfgStatCostCoefGrowthPct, "Growth per gen  (0-100%)", 1, 5, " %");
            CfgIntRow(Plugin.CfgStatCostCoefCap, "Hard cap  (100 - 200,000)", 1000, 5000, "");

            GUILayout.Space(4);
            Header("Launch popularity + work capacity");
            CfgIntRow(Plugin.CfgStatNinkiBase, "Popularity base  (0-60)", 1, 5, "");
            CfgIntRow(Plugin.CfgStatNinkiGrowth, "Popularity +per gen  (0-10)", 1, 2, "");
            CfgIntRow(Plugin.CfgStatNinkiCap, "Popularity cap  (0-60)", 1, 5, "");
            CfgIntRow(Plugin.CfgStatSigotoBase, "Work capacity base  (1-127, vanilla uses 64)", 1, 4, "");
            CfgIntRow(Plugin.CfgStatSigotoGrowth, "Work capacity +per gen  (0-8)", 1, 2, "");
            CfgIntRow(Plugin.CfgStatSigotoCap, "Work capacity cap  (1-127)", 1, 4, "");

            GUILayout.Space(4);
            Header("License funds gate");
            CfgIntRow(Plugin.CfgStatFundsGate, "Funds required to buy any modded license  (0 = none)", 10000, 100000, "");
            Note("Mirrors how one early vanilla console demands 1,500 in company funds before you may buy in.");
            GUILayout.EndScrollView();
        }

        // ------------------------------------------------------------ prestige

        [Il2CppInterop.Runtime.Attributes.HideFromIl2Cpp]
        void DrawPrestige()
        {
            // Prestige settings followed by a summary of the banked package and a button to cancel
            // it.
            _scroll[4] = GUILayout.BeginScrollView(_scroll[4], None);
            Header("Prestige - end a legendary run, start a stronger one");
            Note("The loop: press Bank (Status tab or below) -> a share of your empire is written to\n" +
                 "prestige.json -> return to Title, start a NEW GAME -> the package is applied to the\n" +
                 "fresh run automatically, with a compounding bonus per prestige level. The package\n" +
                 "survives game restarts and applies to whichever slot starts the next fresh run.");

            GUILayout.Space(6);
            CfgToggle(Plugin.CfgPrestigeEnable, "Enable the prestige system");
            CfgToggle(Plugin.CfgRequireEndingForPrestige, "Require the Year 20 finale before banking (post-game reward loop)");

            GUILayout.Space(4);
            CfgIntRow(Plugin.CfgPrestigeCarryMoneyPct, "Carry funds  (0-100% banked on prestige)", 5, 25, " %");
            CfgIntRow(Plugin.CfgPrestigeCarryFansPct, "Carry fans  (0-100%)", 5, 25, " %");
            CfgToggle(Plugin.CfgPrestigeKeepRecords, "Keep Records (best-seller, highest funds hall-of-fame survives)");
            CfgToggle(Plugin.CfgPrestigeKeepMastery, "Keep genre + content mastery levels");
            CfgToggle(Plugin.CfgPrestigeKeepEndlessGen, "Keep endless generation level (tech resumes where you left off)");
            CfgIntRow(Plugin.CfgPrestigeBonusPct, "Bonus per prestige level  (0-50% of the payout, compounding)", 1, 5, " %");
            CfgIntRow(Plugin.CfgPrestigeFreshWindowWeeks, "Fresh-run detection window  (1-8 weeks)", 1, 2, " wk");
            Note("A just-loaded run younger than this counts as a brand-new game and receives the package.\n" +
                 "Leave at 2 unless something unusual fast-forwards your clock before the first save.");

            GUILayout.Space(8);
            Header("Package status");
            // Package details appear only while armed; otherwise a note points to the Status tab's
            // bank button.
            if (Prestige.Bank.Armed)
            {
                GUILayout.BeginHorizontal(_stRowA, None);
                GUILayout.Label("ARMED", _stLabel, W(90));
                // Records and mastery are listed only when the bank holds their data, judged by
                // whether RecordNames and MasteryGenre are non-null.
                GUILayout.Label("Level " + Prestige.Bank.Level + "  -  " + Fmt(Prestige.PayoutPreview()) + " funds (incl. bonus)  +  " + Fmt(Prestige.Bank.Fans) + " fans" +
                    (Prestige.Bank.RecordNames != null ? "  + records" : "") + (Prestige.Bank.MasteryGenre != null ? "  + mastery" : "") +
                    "  from '" + Prestige.Bank.FromCompany + "'", _stLabel, Grow());
                GUILayout.EndHorizontal();
                if (GUILayout.Button("Cancel Banked Package", _stBtn, W(220))) { Prestige.CancelBank(); _status = "Banked prestige package cancelled."; }
            }
            else
            {
                Note("No package armed. Use 'Bank Prestige...' on the Status tab when your run is ready.");
            }
            GUILayout.EndScrollView();
        }

        // ------------------------------------------------------ data + help

        [Il2CppInterop.Runtime.Attributes.HideFromIl2Cpp]
        void DrawDataHelp()
        {
            // Master switches, window settings and static help text about saves, compatibility and
            // file locations.
            _scroll[5] = GUILayout.BeginScrollView(_scroll[5], None);
            Header("Master switches");
            CfgToggle(Plugin.CfgMasterEnable, "MasterEnable - the whole mod (OFF = fully dormant, saves stay vanilla)");
            CfgToggle(Plugin.CfgVerboseLog, "Verbose logging (per-week scheduler decisions, resizes, sidecar IO)");
            CfgToggle(Plugin.CfgSidecarEnable, "Sidecar saves - modded consoles persist per save slot (recommended ON)");

            GUILayout.Space(6);
            Header("Window");
            GUILayout.BeginHorizontal(None);
            GUILayout.Label("GUI scale: " + Plugin.CfgGuiScale.Value.ToString("0.00"), _stLabel, W(180));
            // Scale moves by 0.05 and is clamped to between 0.6 and 2; for example 1.00 becomes
            // 0.95, and at 0.60 "-" leaves it at 0.60. The new value takes effect on the next
            // OnGUI call, since this call has already set its matrix.
            if (GUILayout.Button("-", _stBtn, W(30))) Plugin.CfgGuiScale.Value = Mathf.Clamp(Plugin.CfgGuiScale.Value - 0.05f, 0.6f, 2f);
            if (GUILayout.Button("+", _stBtn, W(30))) Plugin.CfgGuiScale.Value = Mathf.Clamp(Plugin.CfgGuiScale.Value + 0.05f, 0.6f, 2f);
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            // Read only in Awake, so a change here affects the next launch, not the current
            // session.
            CfgToggle(Plugin.CfgGuiStartsVisible, "Open this window automatically when the game starts");
            // Displays the hotkey config value as text; this note does not change the key.
            Note("Window hotkey: " + Plugin.CfgGuiHotkey.Value + "   (change it in BepInEx/config/jalvarix.gds.ungodlyendless.cfg - F6 is taken by GDS Real World Overhaul)");

            GUILayout.Space(6);
            Header("How your saves stay 100% vanilla");
            Note("The game writes save files with a fixed layout equal to the console tables' size at the\n" +
                 "moment of saving. Around every save/load this mod swaps its enlarged tables for exact\n" +
                 "30-slot vanilla copies, clamps any per-game console reference an unmodded game couldn't\n" +
                 "index, lets the game do its thing, then restores everything. Modded consoles + their live\n" +
                 "market state live in slotN.json files next to your BepInEx config instead. Result: remove\n" +
                 "the mod any time - every save loads perfectly in a clean install, with your released games'\n" +
                 "console names still displaying correctly (the game stores per-game name copies).");

            GUILayout.Space(6);
            Header("Compatibility");
            Note("GDS Real World Overhaul v1.0.1: fully compatible. Its console renaming keys off the\n" +
                 "vanilla hardware ids, which this mod never touches - modded consoles use fresh ids that\n" +
                 "pass straight through. Run both, in any load order.");

            GUILayout.Space(6);
            Header("Files");
            Note("Sidecars + prestige bank + custom names:  BepInEx/config/UngodlyEndless/\n" +
                 "Config:  BepInEx/config/jalvarix.gds.ungodlyendless.cfg");

            GUILayout.Space(6);
            Header("Credits");
            Note("UngodlyEndless v1.0.0 by JalvaRix (MelvaTec)\n" +
                 "Built from a full IL2CPP decompile + native disassembly of the live game build.\n" +
                 "BepInEx 6 Bleeding Edge (be.785), IL2CPP x86.");
            GUILayout.EndScrollView();
        }
    }
}
