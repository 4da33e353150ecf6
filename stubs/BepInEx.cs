// Stand-in for BepInEx 6 (IL2CPP): plugin attribute, paths, BasePlugin, logging and a working config file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using Il2CppInterop.Runtime.Injection;

namespace BepInEx
{
    /// <summary>Identifies a plugin class: its GUID names the config file, its Name the log source.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public static class Paths
    {
        /// <summary>The folder that holds the config files. The host sets it before any plugin is made.</summary>
        public static string ConfigPath { get; set; }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Writes one line per message to standard output: [Level:Source] text.</summary>
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data) { Write("Info", data); }
        public void LogWarning(object data) { Write("Warning", data); }
        public void LogError(object data) { Write("Error", data); }

        private void Write(string level, object data)
        {
            // Writes straight to standard output, with the level unpadded. In BepInEx, a log
            // source only raises log events, and the attached listeners decide where each line
            // goes and how it looks.
            Console.Out.WriteLine("[" + level + ":" + SourceName + "] " + data);
        }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        /// <summary>Builds Log and Config from the [BepInPlugin] attribute on the concrete plugin class.</summary>
        protected BasePlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>(false);
            Log = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), false);
        }

        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        public abstract void Load();

        public virtual bool Unload()
        {
            return false;
        }

        /// <summary>
        /// Creates a managed MonoBehaviour the way the IL2CPP runtime does: only for a type
        /// registered with ClassInjector, through its (IntPtr) constructor, then Awake, then it
        /// joins the frame loop.
        /// </summary>
        public T AddComponent<T>() where T : UnityEngine.MonoBehaviour
        {
            Type type = typeof(T);
            if (!ClassInjector.IsTypeRegisteredInIl2Cpp(type))
                throw new InvalidOperationException("AddComponent<" + type.FullName + ">: the type is not registered in IL2CPP; call ClassInjector.RegisterTypeInIl2Cpp<"
                                                    + type.Name + ">() first.");

            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                                                       null, new[] { typeof(IntPtr) }, null);

            T component = (T)Invoke(() => ctor.Invoke(new object[] { IntPtr.Zero }));

            // The most derived Awake is the one Unity calls, whatever its visibility.
            for (Type t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
            {
                MethodInfo awake = t.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                                               null, Type.EmptyTypes, null);
                if (awake != null)
                {
                    Invoke(() => awake.Invoke(component, null));
                    break;
                }
            }

            UnityEngine.Host.Add(component);
            return component;
        }

        /// <summary>Runs a reflection call and rethrows what the called code threw, not the wrapper.</summary>
        private static object Invoke(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// A config file of [Section] groups and Key = value lines. Values found in the file when it
    /// is opened are kept as text until a Bind of the same section and key reads them.
    /// </summary>
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), string> _saved = new Dictionary<(string, string), string>();
        private readonly Dictionary<(string, string), ConfigEntryBase> _bound = new Dictionary<(string, string), ConfigEntryBase>();
        private readonly List<ConfigEntryBase> _order = new List<ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            if (File.Exists(ConfigFilePath)) Read();
            if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }

        /// <summary>When true, every change of an entry's Value and every new Bind rewrites the file.</summary>
        public bool SaveOnConfigSet { get; set; } = true;

        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            // Section and key are not checked here. BepInEx's ConfigDefinition throws for ones
            // that contain characters such as '=', brackets or line breaks.
            configDescription = configDescription ?? new ConfigDescription("");
            if (_bound.TryGetValue((section, key), out ConfigEntryBase existing)) return (ConfigEntry<T>)existing;

            _saved.TryGetValue((section, key), out string savedText);
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription, savedText);
            _bound.Add((section, key), entry);
            _order.Add(entry);
            if (SaveOnConfigSet) Save();
            return entry;
        }

        /// <summary>Writes every bound entry, sections in the order they were first bound.</summary>
        public void Save()
        {
            // Only bound entries are written, so values read from the file but never bound are
            // dropped on save; BepInEx keeps such orphaned entries and writes them back. No header
            // naming the plugin and its GUID is written either, unlike BepInEx when the file has
            // an owning plugin.
            var sections = new List<string>();
            foreach (ConfigEntryBase entry in _order)
                if (!sections.Contains(entry.Section)) sections.Add(entry.Section);

            var sb = new StringBuilder();
            foreach (string section in sections)
            {
                if (sb.Length > 0) sb.AppendLine();
                sb.AppendLine("[" + section + "]");
                foreach (ConfigEntryBase entry in _order)
                {
                    if (entry.Section != section) continue;
                    sb.AppendLine();
                    if (entry.Description.Description.Length > 0)
                        foreach (string line in entry.Description.Description.Replace("\r\n", "\n").Split('\n'))
                            sb.AppendLine("## " + line);
                    sb.AppendLine("# Setting type: " + entry.SettingType.Name);
                    sb.AppendLine("# Default value: " + ConfigValue.ToText(entry.DefaultValue));
                    if (entry.Description.AcceptableValues != null)
                        sb.AppendLine(entry.Description.AcceptableValues.ToDescriptionString());
                    sb.AppendLine(entry.Key + " = " + entry.GetSerializedValue());
                }
            }

            string dir = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(ConfigFilePath, sb.ToString(), new UTF8Encoding(false));
        }

        /// <summary>Called by an entry whose Value has just changed.</summary>
        internal void OnSettingChanged(ConfigEntryBase entry)
        {
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
            if (SaveOnConfigSet) Save();
        }

        private void Read()
        {
            string section = "";
            foreach (string rawLine in File.ReadAllLines(ConfigFilePath))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                _saved[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, string section, string key, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Section = section;
            Key = key;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; }

        public string GetSerializedValue()
        {
            return ConfigValue.ToText(BoxedValue);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        /// <summary>Starts at the saved text when it parses, else at the default, both clamped; binding raises nothing.</summary>
        internal ConfigEntry(ConfigFile configFile, string section, string key, T defaultValue, ConfigDescription description, string savedText)
            : base(configFile, section, key, typeof(T), Normalize(defaultValue, description), description)
        {
            _value = (T)DefaultValue;
            if (savedText != null && ConfigValue.TryParse(typeof(T), savedText, out object saved)) _value = Normalize((T)saved, description);
        }

        /// <summary>Setting clamps through the acceptable values; a real change raises SettingChanged and saves when SaveOnConfigSet.</summary>
        public T Value
        {
            get { return _value; }
            set
            {
                T v = Normalize(value, Description);
                if (EqualityComparer<T>.Default.Equals(v, _value)) return;
                _value = v;
                ConfigFile.OnSettingChanged(this);
            }
        }

        public override object BoxedValue => Value;

        private static T Normalize(T value, ConfigDescription description)
        {
            if (value == null && typeof(T) == typeof(string)) value = (T)(object)"";
            if (description.AcceptableValues != null) value = (T)description.AcceptableValues.Clamp(value);
            return value;
        }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description ?? "";
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        /// <summary>The nearest acceptable value to the one given.</summary>
        public abstract object Clamp(object value);

        /// <summary>The comment line written above the entry in the config file.</summary>
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// A minimum that is not below the maximum is accepted here; BepInEx throws an
        /// ArgumentException for it.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }

        public override string ToDescriptionString()
        {
            return "# Acceptable value range: From " + ConfigValue.ToText(MinValue) + " to " + ConfigValue.ToText(MaxValue);
        }
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        /// <summary>
        /// An empty list is accepted here; BepInEx throws an ArgumentException when no acceptable
        /// value is given.
        /// </summary>
        public AcceptableValueList(params T[] acceptableValues)
        {
            AcceptableValues = acceptableValues;
        }

        public T[] AcceptableValues { get; }

        /// <summary>A listed value stays; anything else becomes the first listed value.</summary>
        public override object Clamp(object value)
        {
            return value is T t && Array.Exists(AcceptableValues, x => x.Equals(t)) ? value : AcceptableValues[0];
        }

        public override string ToDescriptionString()
        {
            var texts = new string[AcceptableValues.Length];
            for (int i = 0; i < texts.Length; i++) texts[i] = ConfigValue.ToText(AcceptableValues[i]);
            return "# Acceptable values: " + string.Join(", ", texts);
        }
    }

    public sealed class SettingChangedEventArgs : EventArgs
    {
        public SettingChangedEventArgs(ConfigEntryBase changedSetting)
        {
            ChangedSetting = changedSetting;
        }

        public ConfigEntryBase ChangedSetting { get; }
    }

    /// <summary>Text form of the supported setting types, culture-invariant.</summary>
    internal static class ConfigValue
    {
        public static string ToText(object value)
        {
            switch (value)
            {
                case bool b: return b ? "true" : "false";
                case int i: return i.ToString(CultureInfo.InvariantCulture);
                case float f: return f.ToString(CultureInfo.InvariantCulture);
                default: return Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
            }
        }

        /// <summary>
        /// Only bool, int, float and string are read back here, and any other type gives false, so
        /// its entry keeps the default. BepInEx's TomlTypeConverter also converts enums and other
        /// numeric types, and escapes and unescapes strings, which this stub writes and reads as
        /// raw text.
        /// </summary>
        public static bool TryParse(Type type, string text, out object value)
        {
            value = null;
            if (type == typeof(bool))
            {
                if (!bool.TryParse(text, out bool b)) return false;
                value = b;
            }
            else if (type == typeof(int))
            {
                if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) return false;
                value = i;
            }
            else if (type == typeof(float))
            {
                if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) return false;
                value = f;
            }
            else if (type == typeof(string))
            {
                value = text;
            }
            return value != null;
        }
    }
}
