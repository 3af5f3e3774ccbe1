// Stand-in for BepInEx.Configuration: a ConfigFile that really reads and writes its .cfg file
// ([Section] headers, "Key = Value" lines, '#' comments), typed entries and KeyboardShortcut.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration
{
    public class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public string Section { get; }
        public string Key { get; }
        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => (Section + "\n" + Key).GetHashCode();
        public override string ToString() => Section + "." + Key;
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description) { Description = description; }
        public string Description { get; }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = file;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description;
        }
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; set; }
        public string GetSerializedValue() => Converter.Write(BoxedValue, SettingType);
        /// <summary>
        /// In this stub a value that does not parse throws (from Enum.Parse, Convert.ChangeType or
        /// KeyCode parsing), unlike BepInEx, which logs a warning and keeps the old value; this
        /// applies to Bind, Reload and values received from a server alike.
        /// </summary>
        public void SetSerializedValue(string value) => BoxedValue = Converter.Read(value, SettingType);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description)
        {
            value = defaultValue;
        }

        public T Value
        {
            get { return value; }
            set
            {
                if (Equals(this.value, value))
                {
                    return;
                }
                this.value = value;
                // A change raises no SettingChanged event in this stub, unlike BepInEx's
                // ConfigEntry; the only effect is a save when saving is on.
                ConfigFile.OnSettingChanged();
            }
        }

        public override object BoxedValue
        {
            get { return Value; }
            set { Value = (T)value; }
        }
    }

    public class ConfigFile
    {
        readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        readonly Dictionary<ConfigDefinition, string> orphaned = new Dictionary<ConfigDefinition, string>();
        bool loading;

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                Reload();
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        public ICollection<ConfigDefinition> Keys => entries.Keys;
        public ConfigEntryBase this[ConfigDefinition key] => entries[key];

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigDefinition definition = new ConfigDefinition(section, key);
            if (entries.TryGetValue(definition, out ConfigEntryBase existing))
            {
                return (ConfigEntry<T>)existing;
            }
            ConfigEntry<T> entry = new ConfigEntry<T>(this, definition, defaultValue, new ConfigDescription(description));
            entries[definition] = entry;
            loading = true;
            if (orphaned.Remove(definition, out string text))
            {
                entry.SetSerializedValue(text);
            }
            loading = false;
            if (SaveOnConfigSet)
            {
                Save();
            }
            return entry;
        }

        /// <summary>Reads the file again; bound entries take its values, other lines are kept for a later Bind.</summary>
        public void Reload()
        {
            string section = "";
            loading = true;
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq < 0)
                {
                    continue;
                }
                ConfigDefinition definition = new ConfigDefinition(section, line.Substring(0, eq).Trim());
                string value = line.Substring(eq + 1).Trim();
                if (entries.TryGetValue(definition, out ConfigEntryBase entry))
                {
                    entry.SetSerializedValue(value);
                }
                else
                {
                    orphaned[definition] = value;
                }
            }
            loading = false;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            using StreamWriter writer = new StreamWriter(ConfigFilePath);
            var all = entries.Select(e => (e.Key, Text: e.Value.GetSerializedValue(), Entry: e.Value))
                .Concat(orphaned.Select(o => (o.Key, Text: o.Value, Entry: (ConfigEntryBase)null)));
            foreach (var group in all.GroupBy(e => e.Key.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                writer.WriteLine($"[{group.Key}]");
                writer.WriteLine();
                foreach (var e in group)
                {
                    if (e.Entry != null)
                    {
                        if (!string.IsNullOrEmpty(e.Entry.Description?.Description))
                        {
                            writer.WriteLine("## " + e.Entry.Description.Description);
                        }
                        writer.WriteLine("# Setting type: " + e.Entry.SettingType.Name);
                        writer.WriteLine("# Default value: " + Converter.Write(e.Entry.DefaultValue, e.Entry.SettingType));
                    }
                    writer.WriteLine($"{e.Key.Key} = {e.Text}");
                    writer.WriteLine();
                }
            }
        }

        internal void OnSettingChanged()
        {
            if (!loading && SaveOnConfigSet)
            {
                Save();
            }
        }
    }

    static class Converter
    {
        public static string Write(object value, Type type)
        {
            if (value is float f)
            {
                return f.ToString(CultureInfo.InvariantCulture);
            }
            if (value is bool b)
            {
                return b ? "true" : "false";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static object Read(string text, Type type)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            if (type == typeof(KeyboardShortcut))
            {
                return KeyboardShortcut.Deserialize(text);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A main key with modifier keys, as "LeftControl + H" in the file.</summary>
    public struct KeyboardShortcut
    {
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            Modifiers = modifiers ?? Array.Empty<KeyCode>();
        }

        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers { get; }

        /// <summary>True on the frame the main key goes down while every modifier is held.</summary>
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && (Modifiers ?? Array.Empty<KeyCode>()).All(Input.GetKey);

        public static KeyboardShortcut Deserialize(string text)
        {
            KeyCode[] keys = text.Split('+').Select(k => k.Trim()).Where(k => k.Length > 0)
                .Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k, true)).ToArray();
            return keys.Length == 0 ? new KeyboardShortcut(KeyCode.None) : new KeyboardShortcut(keys[^1], keys[..^1]);
        }

        public override string ToString() => string.Join(" + ", (Modifiers ?? Array.Empty<KeyCode>()).Append(MainKey));
    }
}
