// Stand-in for UnityEngine (renderer and input): the IMGUI, key and value types an IMGUI settings
// window calls, drawn as plain text, plus the Host class that drives frames, keys, clicks and typing.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        public MonoBehaviour(IntPtr ptr) { }
    }

    public enum KeyCode
    {
        None = 0,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Insert = 277, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) { return Host.KeyDown(key); }
    }

    public enum EventType { MouseDown, MouseUp, MouseDrag }
    public enum FontStyle { Normal, Bold }
    public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter }
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    /// <summary>Only stored and handed back by GUI.matrix; no transform maths.</summary>
    public struct Matrix4x4
    {
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) { return new Matrix4x4(); }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public bool Contains(Vector2 point)
        {
            return point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
        }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
    }

    public class Texture2D
    {
        public HideFlags hideFlags;
        public Texture2D(int width, int height) { }
        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    /// <summary>No mouse input is simulated, so there is never a current event.</summary>
    public class Event
    {
        public EventType type;
        public Vector2 mousePosition;
        public static Event current => null;
        public void Use() { }
    }

    public class GUIStyleState
    {
        public Texture2D background;
    }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public GUIStyleState normal { get; } = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            normal.background = other.normal.background;
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
        public GUIStyle textField = new GUIStyle();
        public GUIStyle button = new GUIStyle();
    }

    public class GUILayoutOption
    {
        internal GUILayoutOption() { }
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; }
        public static GUISkin skin { get; } = new GUISkin();
        public static void DrawTexture(Rect position, Texture2D image) { }
    }

    /// <summary>
    /// Draws text instead of widgets; sizes, areas, spaces and scroll views take no part.
    /// </summary>
    public static class GUILayout
    {
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            if (!string.IsNullOrEmpty(text)) Host.Draw(text);
        }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            Host.Draw("[" + text + "]");
            return Host.Clicked(text);
        }

        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            string result = Host.Typed(text);
            Host.Draw("<" + result + ">");
            return result;
        }

        public static void BeginHorizontal(params GUILayoutOption[] options) { Host.BeginGroup(); }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { Host.BeginGroup(); }
        public static void EndHorizontal() { Host.EndGroup(); }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }
    }

    /// <summary>
    /// The host's side: runs frames over the added components and queues the input of the next
    /// frame. Input queued during a frame applies to the frame after it.
    /// </summary>
    public static class Host
    {
        private static readonly List<MonoBehaviour> Components = new List<MonoBehaviour>();
        private static readonly HashSet<KeyCode> PendingKeys = new HashSet<KeyCode>();
        private static string _pendingClick, _pendingType;
        private static int _pendingNth;

        // Input and text of the frame being run.
        private static readonly HashSet<KeyCode> FrameKeys = new HashSet<KeyCode>();
        private static string _frameClick, _frameType;
        private static int _frameNth, _clickSeen;
        private static readonly List<string> Lines = new List<string>();
        private static List<string> _group;
        private static int _depth;

        /// <summary>The text of the last Frame, one line per element or horizontal group.</summary>
        public static string Screen { get; private set; } = "";

        /// <summary>Appends a component to the frame loop; Awake is the caller's business.</summary>
        internal static void Add(MonoBehaviour component) { Components.Add(component); }

        /// <summary>GetKeyDown(key) is true during the next Frame only.</summary>
        public static void Press(KeyCode key) { PendingKeys.Add(key); }

        /// <summary>In the next Frame the nth button drawn with exactly this text returns true,
        /// once. A later Click replaces an earlier one not yet run.</summary>
        public static void Click(string text, int nth = 1) { _pendingClick = text; _pendingNth = nth; }

        /// <summary>The next TextField drawn (in the next Frame) returns this text, once.</summary>
        public static void Type(string text) { _pendingType = text; }

        /// <summary>Calls Update on every component, then OnGUI on every component, and keeps the
        /// drawn text in Screen. An exception thrown by a component propagates unwrapped.</summary>
        public static void Frame()
        {
            FrameKeys.Clear();
            FrameKeys.UnionWith(PendingKeys);
            PendingKeys.Clear();
            _frameClick = _pendingClick; _frameNth = _pendingNth; _clickSeen = 0;
            _frameType = _pendingType;
            _pendingClick = null; _pendingType = null;
            Lines.Clear(); _group = null; _depth = 0;
            var components = Components.ToArray();
            try
            {
                foreach (var c in components) Call(c, "Update");
                foreach (var c in components) Call(c, "OnGUI");
            }
            finally
            {
                if (_depth > 0) { _depth = 1; EndGroup(); }
                Screen = string.Join("\n", Lines);
                FrameKeys.Clear();
                _frameClick = null; _frameType = null;
            }
        }

        /// <summary>Drops every component, all queued input and the last screen.</summary>
        public static void Reset()
        {
            Components.Clear();
            PendingKeys.Clear(); FrameKeys.Clear();
            _pendingClick = _pendingType = _frameClick = _frameType = null;
            Lines.Clear(); _group = null; _depth = 0;
            Screen = "";
        }

        private static void Call(MonoBehaviour component, string name)
        {
            var method = component.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, System.Type.EmptyTypes, null);
            if (method == null) return;
            try { method.Invoke(component, null); }
            catch (TargetInvocationException ex) when (ex.InnerException != null) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
        }

        internal static bool KeyDown(KeyCode key) { return FrameKeys.Contains(key); }

        internal static bool Clicked(string text)
        {
            if (_frameClick == null || text != _frameClick) return false;
            if (++_clickSeen != _frameNth) return false;
            _frameClick = null;
            return true;
        }

        internal static string Typed(string text)
        {
            if (_frameType == null) return text;
            string typed = _frameType;
            _frameType = null;
            return typed;
        }

        internal static void Draw(string text)
        {
            if (_group != null) _group.Add(text); else Lines.Add(text);
        }

        /// <summary>Nested groups join their outer group's line.</summary>
        internal static void BeginGroup()
        {
            if (_depth++ == 0) _group = new List<string>();
        }

        internal static void EndGroup()
        {
            if (_depth == 0 || --_depth > 0) return;
            if (_group.Count > 0) Lines.Add(string.Join("  ", _group));
            _group = null;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
