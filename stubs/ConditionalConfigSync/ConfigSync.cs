// Stand-in for ConditionalConfigSync: records which config entries are synced, and puts a
// server's values in place of the synced entries when they reach the client.
using System.Collections.Generic;
using BepInEx.Configuration;

namespace ConditionalConfigSync
{
    public class ConfigSync
    {
        private readonly Dictionary<ConfigEntryBase, bool> _entries = new Dictionary<ConfigEntryBase, bool>();

        public ConfigSync(string name) => Name = name;

        public string Name { get; }
        public string? DisplayName { get; set; }
        public string? CurrentVersion { get; set; }
        public string? MinimumRequiredVersion { get; set; }
        public bool ModRequired { get; set; }

        /// <summary>Every registered entry, true where the server's value decides.</summary>
        public IReadOnlyDictionary<ConfigEntryBase, bool> Entries => _entries;

        public void AddConfigEntry<T>(ConfigEntry<T> configEntry, bool synchronizedSetting = true) =>
            _entries[configEntry] = synchronizedSetting;

        /// <summary>The server's values, by section and key, as text; only synced entries take them.</summary>
        public void ReceiveServerValues(IReadOnlyDictionary<ConfigDefinition, string> values)
        {
            foreach (KeyValuePair<ConfigEntryBase, bool> entry in _entries)
            {
                if (entry.Value && values.TryGetValue(entry.Key.Definition, out string? text))
                {
                    entry.Key.SetSerializedValue(text);
                }
            }
        }
    }
}
