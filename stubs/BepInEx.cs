// Stand-in for BepInEx: the plugin attributes, BaseUnityPlugin with its Config and Logger,
// a ConfigFile kept in BepInEx/config/<GUID>.cfg under the working folder (read when it exists,
// written with every bound setting) and a log source that prints each line with its level.
using System;
using System.Collections.Generic;
using System.ComponentModel;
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
        public string GUID { get; }
        public string Name { get; }
        /// <summary>
        /// The Version argument is ignored here, while BepInEx keeps it as the plugin's Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        /// <summary>
        /// Both arguments are ignored in this stub, while BepInEx stores the dependency's GUID and
        /// flags for its loader.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }
    }

    public static class Paths
    {
        public static string ConfigPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
        }
    }
}

namespace BepInEx.Logging
{
    public enum LogLevel { Debug, Info, Warning, Error }

    public class ManualLogSource
    {
        private readonly string sourceName;
        public ManualLogSource(string sourceName) { this.sourceName = sourceName; }

        private void Log(LogLevel level, object data)
        {
            // Debug lines stay out of the console.
            if (level != LogLevel.Debug) Console.WriteLine($"[{sourceName}] {level}: {data}");
        }

        public void LogDebug(object data) => Log(LogLevel.Debug, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        public string Section { get; }
        public string Key { get; }
        public string Description { get; }
        internal abstract object BoxedValue { get; set; }
        internal ConfigFile File;

        protected ConfigEntryBase(ConfigFile file, string section, string key, string description)
        {
            File = file; Section = section; Key = key; Description = description;
        }

        internal static string Format(object value) => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
            : base(file, section, key, description) { value = defaultValue; }

        public T Value
        {
            get => value;
            set
            {
                this.value = value;
                // This stub raises no SettingChanged event and saves even when the value is
                // unchanged, whereas BepInEx raises SettingChanged on a change.
                File.Save();
            }
        }

        internal override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    public class ConfigFile
    {
        private readonly Dictionary<(string, string), ConfigEntryBase> entries = new Dictionary<(string, string), ConfigEntryBase>();
        private readonly Dictionary<(string, string), string> unbound = new Dictionary<(string, string), string>();

        private readonly string path;

        public ConfigFile(string configPath, bool saveOnInit)
        {
            path = configPath;
            if (System.IO.File.Exists(configPath)) Read();
            if (saveOnInit) Save();
        }

        private void Read()
        {
            string section = "";
            foreach (string raw in System.IO.File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                int eq = line.IndexOf('=');
                if (eq > 0) unbound[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (entries.TryGetValue((section, key), out ConfigEntryBase existing)) return (ConfigEntry<T>)existing;
            ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            if (unbound.TryGetValue((section, key), out string text))
            {
                try
                {
                    entry.BoxedValue = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
                }
                catch (Exception)
                {
                    // An unreadable value keeps the default.
                }
                unbound.Remove((section, key));
            }
            entries[(section, key)] = entry;
            Save();
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using StreamWriter writer = new StreamWriter(path);
            var sections = entries.Keys.Select(k => k.Item1).Concat(unbound.Keys.Select(k => k.Item1)).Distinct().OrderBy(s => s, StringComparer.Ordinal);
            foreach (string section in sections)
            {
                writer.WriteLine($"[{section}]");
                writer.WriteLine();
                foreach (ConfigEntryBase entry in entries.Values.Where(e => e.Section == section))
                {
                    // Only a one-line description is written per entry, while BepInEx also writes
                    // the setting's type and default value above it.
                    writer.WriteLine($"# {entry.Description}");
                    writer.WriteLine($"{entry.Key} = {ConfigEntryBase.Format(entry.BoxedValue)}");
                    writer.WriteLine();
                }
                foreach (var pair in unbound.Where(o => o.Key.Item1 == section))
                {
                    writer.WriteLine($"{pair.Key.Item2} = {pair.Value}");
                    writer.WriteLine();
                }
            }
        }
    }
}
