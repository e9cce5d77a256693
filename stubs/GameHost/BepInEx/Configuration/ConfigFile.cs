// Stand-in for BepInEx's ConfigFile (BepInEx.dll): keeps its entries in its .cfg file ("[Section]" / "Key = Value"), read on load, saved on change.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), ConfigEntryBase> _entries = new Dictionary<(string, string), ConfigEntryBase>();
        // Values read from the file whose entries are not bound (yet); kept and written back.
        private readonly Dictionary<(string, string), string> _orphans = new Dictionary<(string, string), string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) Reload();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }
        /// <summary>
        /// This stub fixes it at true and gives it no setter, whereas BepInEx lets callers set it.
        /// </summary>
        public bool SaveOnConfigSet { get; } = true;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description = null) =>
            Bind(section, key, defaultValue, new ConfigDescription(description ?? ""));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            if (_entries.TryGetValue((section, key), out ConfigEntryBase bound)) return (ConfigEntry<T>)bound;
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            _entries[(section, key)] = entry;
            if (_orphans.TryGetValue((section, key), out string text))
            {
                entry.SetSerializedValue(text);
                _orphans.Remove((section, key));
            }
            if (SaveOnConfigSet) Save();
            return entry;
        }

        /// <summary>
        /// This stub raises no ConfigReloaded event after reading, unlike BepInEx.
        /// </summary>
        public void Reload()
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                var id = (section, line.Substring(0, eq).Trim());
                string value = line.Substring(eq + 1).Trim();
                if (_entries.TryGetValue(id, out ConfigEntryBase entry)) entry.SetSerializedValue(value);
                else _orphans[id] = value;
            }
        }

        /// <summary>
        /// This stub writes only section headers, descriptions and key = value lines, whereas
        /// BepInEx also writes a plugin header and each setting's type, default value and
        /// acceptable values.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            var lines = new List<string>();
            var rows = _entries.Select(e => (e.Key.Item1, e.Key.Item2, e.Value.GetSerializedValue(), e.Value.Description.Description))
                .Concat(_orphans.Select(o => (o.Key.Item1, o.Key.Item2, o.Value, "")));
            foreach (var section in rows.GroupBy(r => r.Item1).OrderBy(g => g.Key))
            {
                lines.Add("[" + section.Key + "]");
                lines.Add("");
                foreach (var row in section)
                {
                    if (row.Item4.Length > 0) lines.Add("## " + row.Item4.Replace("\n", "\n## "));
                    lines.Add(row.Item2 + " = " + row.Item3);
                    lines.Add("");
                }
            }
            File.WriteAllLines(ConfigFilePath, lines);
        }
    }
}
