// Stand-in for BepInEx's ConfigEntryBase and ConfigEntry<T> (BepInEx.dll): one setting, written to its ConfigFile when set.
using System;
using System.Globalization;

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        /// <summary>
        /// This stub drops section and key, whereas in BepInEx the entry keeps them as its
        /// Definition.
        /// </summary>
        protected ConfigEntryBase(ConfigFile configFile, string section, string key, ConfigDescription description)
        {
            ConfigFile = configFile;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDescription Description { get; }

        public abstract string GetSerializedValue();
        public abstract void SetSerializedValue(string value);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, string section, string key, T defaultValue, ConfigDescription description)
            : base(configFile, section, key, description)
        {
            _value = Clamp(defaultValue);
        }

        public T Value
        {
            get => _value;
            set
            {
                value = Clamp(value);
                if (Equals(_value, value)) return;
                _value = value;
                // This stub raises no SettingChanged event on the entry or on its ConfigFile,
                // unlike BepInEx; only the save happens.
                if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
            }
        }

        private T Clamp(T value) =>
            Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;

        public override string GetSerializedValue() =>
            _value is bool b ? (b ? "true" : "false") : Convert.ToString(_value, CultureInfo.InvariantCulture);

        // A value that does not parse leaves the setting as it was, as the loader does.
        public override void SetSerializedValue(string value)
        {
            try
            {
                _value = Clamp(typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), value, true)
                    : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture));
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException) { }
        }
    }
}
