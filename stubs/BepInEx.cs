/*
 * Stand-in for the BepInEx mod loader and its configuration library, which no registry serves:
 * the plug-in attribute, the plug-in base class with its config file, and config entries that
 * clamp to their acceptable values, read saved values back and save under their sections.
 */
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; }
        public string GUID { get; }
    }
    public static class Paths
    {
        /// <summary>
        /// BepInEx/config under the current folder unless the host points it elsewhere.
        /// </summary>
        public static string ConfigPath = Path.Combine(Environment.CurrentDirectory, "BepInEx", "config");
    }
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> saved = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        /// <summary>
        /// Reads the saved "key = value" lines under each [section]; lines starting with # are
        /// comments.
        /// </summary>
        public ConfigFile(string path)
        {
            this.path = path;
            string section = "";
            if (File.Exists(path))
                foreach (var line in File.ReadAllLines(path).Select(line => line.Trim()))
                {
                    if (line.StartsWith("[")) section = line.Trim('[', ']');
                    else if (!line.StartsWith("#") && line.Contains("=")) { var pair = line.Split(new[] { '=' }, 2); saved[section + "\n" + pair[0].Trim()] = pair[1].Trim(); }
                }
        }
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            var entry = new ConfigEntry<T>(new ConfigDefinition(section, key), description, defaultValue);
            if (saved.TryGetValue(section + "\n" + key, out var text)) entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            entries.Add(entry);
            return entry;
        }
        public void Save()
        {
            var lines = new List<string>();
            foreach (var section in entries.GroupBy(entry => entry.Definition.Section))
            {
                lines.Add("[" + section.Key + "]");
                foreach (var entry in section)
                    lines.AddRange(new[] { "", "## " + entry.Description.Description, entry.Definition.Key + " = " + Convert.ToString(entry.BoxedValue, CultureInfo.InvariantCulture) });
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }
    }
    public sealed class ConfigDefinition
    {
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public string Section { get; }
        public string Key { get; }
    }
    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues) { Description = description; AcceptableValues = acceptableValues; }
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }
    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigDefinition definition, ConfigDescription description, Type settingType) { Definition = definition; Description = description; SettingType = settingType; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public abstract object BoxedValue { get; set; }
    }
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;
        internal ConfigEntry(ConfigDefinition definition, ConfigDescription description, T defaultValue) : base(definition, description, typeof(T)) { Value = defaultValue; }
        /// <summary>
        /// A value set is clamped to the acceptable values, when the entry has any.
        /// </summary>
        public T Value { get => value; set => this.value = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value); }
        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }
    public abstract class AcceptableValueBase { public abstract object Clamp(object value); }
    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
        public T MinValue { get; }
        public T MaxValue { get; }
        public override object Clamp(object value) { var number = (T)value; return number.CompareTo(MinValue) < 0 ? MinValue : number.CompareTo(MaxValue) > 0 ? MaxValue : number; }
    }
    /// <summary>
    /// Clamp keeps a listed value and gives the first listed value for any other.
    /// </summary>
    public sealed class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public AcceptableValueList(params T[] acceptableValues) { AcceptableValues = acceptableValues; }
        public T[] AcceptableValues { get; }
        public override object Clamp(object value) => AcceptableValues.Contains((T)value) ? value : AcceptableValues[0];
    }
}
