// Stand-in for the BepInEx mod loader: the plugin attribute and base class, the config file,
// the log and the paths, doing their real work; and the UnpatchSelf that the loader's Harmony has.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }
        /// <summary>
        /// In this stub these write straight to the console, while BepInEx passes each message to
        /// its registered log listeners instead.
        /// </summary>
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// One file of [Section] blocks with "Key = Value" lines. Values already in the file are read
    /// when the file is opened; each Bind and each change writes every bound entry back.
    /// </summary>
    public class ConfigFile
    {
        readonly string path;
        /// <summary>
        /// In this stub, values read here that no Bind ever claims are lost at the next Save, while
        /// BepInEx keeps such entries as orphaned and writes them back.
        /// </summary>
        readonly Dictionary<(string, string), string> inFile = new Dictionary<(string, string), string>();
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0) inFile[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>The entry bound under section and key, null when there is none.</summary>
        public ConfigEntryBase this[string section, string key] => entries.FirstOrDefault(e => e.Section == section && e.Key == key);

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (this[section, key] is ConfigEntry<T> bound) return bound;
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            if (inFile.TryGetValue((section, key), out var text)) entry.current = (T)entry.Parse(text);
            entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var w = new StreamWriter(path))
                foreach (var section in entries.GroupBy(e => e.Section))
                {
                    w.WriteLine("[" + section.Key + "]");
                    w.WriteLine();
                    foreach (var e in section)
                    {
                        w.WriteLine("## " + e.Description);
                        w.WriteLine("# Default value: " + ConfigEntryBase.Write(e.DefaultValue));
                        w.WriteLine(e.Key + " = " + e.GetSerializedValue());
                        w.WriteLine();
                    }
                }
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, string section, string key, object defaultValue, string description)
        {
            File = file; Section = section; Key = key; DefaultValue = defaultValue; Description = description;
        }

        public ConfigFile File { get; }
        public string Section { get; }
        public string Key { get; }
        public object DefaultValue { get; }
        public string Description { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => Write(BoxedValue);

        public void SetSerializedValue(string text) => BoxedValue = Parse(text);

        /// <summary>Reads bool, int, float (invariant culture), string and enums by name.</summary>
        internal object Parse(string text)
        {
            var type = DefaultValue.GetType();
            return type == typeof(string) ? text
                : type.IsEnum ? Enum.Parse(type, text, true)
                : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        internal static string Write(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        internal T current;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
            : base(file, section, key, defaultValue, description) { current = defaultValue; }

        public event EventHandler SettingChanged;

        /// <summary>A new value is saved to the file and raises SettingChanged.</summary>
        public T Value
        {
            get => current;
            set
            {
                if (Equals(current, value)) return;
                current = value;
                File.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }
}

namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        /// <summary>Removes every patch this Harmony instance's id applied.</summary>
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
