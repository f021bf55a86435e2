// Stand-in for BepInEx (the Unity plug-in loader): the plug-in base class, its logger and its config file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"), true);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        /// <summary>
        /// Output goes only to the console, while BepInEx also routes it to its log file.
        /// </summary>
        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    /// <summary>A settings file: [Section] headers, "Key = Value" lines and "## description" comments.</summary>
    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        private readonly Dictionary<string, string> _fromFile = new Dictionary<string, string>();
        public string ConfigFilePath { get; }

        /// <summary>
        /// saveOnInit is ignored, so a missing file is first written by Bind, whereas BepInEx
        /// writes it here when the flag is set.
        /// </summary>
        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            if (!File.Exists(ConfigFilePath)) return;
            var section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains("="))
                {
                    var i = line.IndexOf('=');
                    _fromFile[section + "\n" + line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                }
            }
        }

        /// <summary>
        /// Binding the same section and key twice adds a second entry here, whereas BepInEx returns
        /// the first one.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            if (_fromFile.TryGetValue(section + "\n" + key, out var text))
            {
                // An unparsable value keeps the default without a word here, whereas BepInEx also
                // logs a warning.
                try { entry.SetSilently((T)ConfigEntryBase.Parse(text, typeof(T))); }
                catch (Exception) { /* the default stays */ }
            }
            _entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>
        /// Keys read from the file but never bound are dropped on save, whereas BepInEx keeps them.
        /// </summary>
        internal void Save()
        {
            var lines = new List<string>();
            foreach (var group in _entries.GroupBy(e => e.Section))
            {
                lines.Add("[" + group.Key + "]");
                foreach (var e in group)
                {
                    lines.Add("");
                    lines.Add("## " + e.Description);
                    lines.Add("# Default value: " + ConfigEntryBase.Format(e.DefaultValue));
                    lines.Add(e.Key + " = " + ConfigEntryBase.Format(e.BoxedValue));
                }
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllLines(ConfigFilePath, lines);
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; protected set; }
        public string Key { get; protected set; }
        public string Description { get; protected set; }
        public object DefaultValue { get; protected set; }
        public abstract object BoxedValue { get; }

        internal static string Format(object value) =>
            value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        internal static object Parse(string text, Type type) =>
            type.IsEnum ? Enum.Parse(type, text, true) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
        {
            _file = file;
            Section = section;
            Key = key;
            Description = description;
            DefaultValue = defaultValue;
            _value = defaultValue;
        }

        public override object BoxedValue => _value;

        /// <summary>Changing the value writes the whole file again.</summary>
        public T Value
        {
            get => _value;
            set { _value = value; _file.Save(); }
        }

        internal void SetSilently(T value) => _value = value;
    }
}
