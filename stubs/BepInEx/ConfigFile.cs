// Stand-in for BepInEx 5's configuration: a .cfg file of [Section] and "Key = Value" lines,
// typed entries with ranges, and change events.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public sealed record ConfigDefinition(string Section, string Key);

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase? acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags;
        }

        public string Description { get; }
        public AcceptableValueBase? AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);

        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            // There is no check that MinValue is below MaxValue; BepInEx throws an
            // ArgumentException when it is not.
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0)
            {
                return MinValue;
            }
            return MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        }

        public override string ToDescriptionString() =>
            $"# Acceptable value range: From {ConfigFile.ToText(MinValue)} to {ConfigFile.ToText(MaxValue)}";
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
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

        /// <summary>Sets the value from its text form; text that does not parse is ignored.</summary>
        public void SetSerializedValue(string text)
        {
            try
            {
                // Convert.ChangeType covers only IConvertible targets, so an enum, Color or
                // KeyboardShortcut setting throws InvalidCastException, is logged and keeps its
                // value; BepInEx's TomlTypeConverter reads those types.
                BoxedValue = Convert.ChangeType(text.Trim(), SettingType, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                Console.WriteLine($"[Warning:BepInEx] Config value of setting \"{Definition.Section}.{Definition.Key}\" could not be parsed: {text}");
            }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _typedValue;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), defaultValue!, description)
        {
            _typedValue = Clamp(defaultValue);
        }

        public event EventHandler? SettingChanged;

        /// <summary>Clamped to the description's range; a change raises SettingChanged and saves.</summary>
        public T Value
        {
            get => _typedValue;
            set
            {
                value = Clamp(value);
                if (Equals(_typedValue, value))
                {
                    return;
                }
                _typedValue = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.OnSettingChanged();
            }
        }

        public override object BoxedValue
        {
            get => Value!;
            set => Value = (T)value;
        }

        private T Clamp(T value) => Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value!);
    }

    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        private readonly Dictionary<ConfigDefinition, string> _fileValues = new Dictionary<ConfigDefinition, string>();
        private readonly object _ioLock = new object();
        private bool _reloading;

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            if (File.Exists(ConfigFilePath))
            {
                Reload();
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }

        /// <summary>Takes the value already in the file, clamped to the range, or else the default.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription? configDescription = null)
        {
            var definition = new ConfigDefinition(section, key);
            var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription ?? new ConfigDescription(string.Empty));
            lock (_ioLock)
            {
                // Binding the same section and key again adds a second entry, so Save writes the
                // key twice; BepInEx hands back the entry already bound.
                _entries.Add(entry);
                if (_fileValues.TryGetValue(definition, out string? text))
                {
                    entry.SetSerializedValue(text);
                }
            }
            Save();
            return entry;
        }

        /// <summary>Reads the file again and sets every bound entry that it holds.</summary>
        public void Reload()
        {
            lock (_ioLock)
            {
                _fileValues.Clear();
                string section = string.Empty;
                foreach (string raw in File.ReadAllLines(ConfigFilePath))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2);
                    }
                    else if (!line.StartsWith("#") && line.IndexOf('=') is int split and > 0)
                    {
                        _fileValues[new ConfigDefinition(section, line.Substring(0, split).Trim())] = line.Substring(split + 1).Trim();
                    }
                }
                _reloading = true;
                try
                {
                    foreach (ConfigEntryBase entry in _entries)
                    {
                        if (_fileValues.TryGetValue(entry.Definition, out string? text))
                        {
                            entry.SetSerializedValue(text);
                        }
                    }
                }
                finally
                {
                    _reloading = false;
                }
            }
        }

        /// <summary>Writes every entry, sections and keys in order, each with its description.</summary>
        public void Save()
        {
            lock (_ioLock)
            {
                var text = new StringBuilder();
                // Only bound entries are written, so a key read from the file that nothing binds
                // is dropped at the next save; BepInEx writes such orphaned entries back.
                foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(e => e.Definition.Section).OrderBy(g => g.Key))
                {
                    text.Append('[').Append(section.Key).Append("]\n\n");
                    foreach (ConfigEntryBase entry in section.OrderBy(e => e.Definition.Key))
                    {
                        text.Append("## ").Append(entry.Description.Description).Append('\n');
                        text.Append("# Setting type: ").Append(entry.SettingType.Name).Append('\n');
                        text.Append("# Default value: ").Append(ToText(entry.DefaultValue)).Append('\n');
                        if (entry.Description.AcceptableValues != null)
                        {
                            text.Append(entry.Description.AcceptableValues.ToDescriptionString()).Append('\n');
                        }
                        text.Append(entry.Definition.Key).Append(" = ").Append(ToText(entry.BoxedValue)).Append("\n\n");
                    }
                }
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath)!);
                File.WriteAllText(ConfigFilePath, text.ToString());
            }
        }

        internal void OnSettingChanged()
        {
            // Every change outside Reload saves here, as Bind does; BepInEx makes both depend on
            // SaveOnConfigSet, which is true by default.
            if (!_reloading)
            {
                Save();
            }
        }

        internal static string ToText(object value) => value switch
        {
            bool flag => flag ? "true" : "false",
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString() ?? string.Empty
        };
    }
}
