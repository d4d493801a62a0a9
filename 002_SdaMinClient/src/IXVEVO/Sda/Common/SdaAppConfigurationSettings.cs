using System;
using System.Collections.Generic;
using System.Configuration;

namespace IXVEVO.Sda.Common
{
    /// <summary>
    /// Supports User Settings, so we can look for hard-coded values
    /// </summary>
    /// <seealso cref="IXVEVO.Sda.Common.ISdaAppConfigurationSettings" />
    public class SdaAppConfigurationSettings : ISdaAppConfigurationSettings
    {
        /// <summary>
        /// Dictionary of items from the App.Configuration that are dynamically
        /// updateable.
        /// </summary>
        private readonly Dictionary<string, ConfigurationItem> _items = new Dictionary<string, ConfigurationItem>();

        /// <summary>
        /// These are the names loaded by Load(). The string is split on ',' only, so a space after
        /// a comma would become part of the next name.
        /// </summary>
        private const string ItemNames = "ServerAddresses,WellKnownServerName,DeviceMonitorDelay";

        /// <summary>
        /// Gets a setting.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The current value of the setting.</returns>
        public string GetSetting(string name)
        {
            // An unknown name reads as an empty string. A known one returns whatever was stored,
            // which may be null if it was set that way.
            return !_items.ContainsKey(name) ? string.Empty : _items[name].Value;
        }

        /// <summary>
        /// Sets a setting.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public void SetSetting(string name, string value)
        {
            // Nothing is written here; the item is only marked dirty until Save.
            if (!_items.ContainsKey(name))
            {
                _items.Add(name, new ConfigurationItem());
            }
            _items[name].Value = value;
            _items[name].IsDirty = true;
        }

        /// <summary>
        /// Saves any items that have been updated for persistence.
        /// </summary>
        public virtual void Save()
        {
            try
            {
                // Get the corresponding configuration file
                var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var settings = config.AppSettings.Settings;
                // Only dirty items are copied into the exe's appSettings; untouched keys in the
                // file stay as they are.
                foreach (var setting in _items)
                {
                    if (setting.Value.IsDirty)
                    {
                        // Using "!=null" in lieu of "Contains" as Contains attempts to make
                        // a copy which initializes the element.
                        if (settings[setting.Key] != null)
                        {
                            settings[setting.Key].Value = setting.Value.Value;
                        }
                        else
                        {
                            settings.Add(setting.Key, setting.Value.Value);
                        }
                        setting.Value.IsDirty = false;
                    }
                }
                // Update and save
                config.Save(ConfigurationSaveMode.Modified);
                // Drops the cached section so ConfigurationManager.AppSettings returns the saved
                // values in this process.
                ConfigurationManager.RefreshSection(config.AppSettings.SectionInformation.Name);
            }
            catch (ConfigurationErrorsException)
            {
                // This should not happen unless the app has wide scale permissions
            }
        }

        /// <summary>
        /// Loads all the saved settings.
        /// </summary>
        public virtual void Load()
        {
            // By default, this loads all the items names in the ItemNames string
            Load(ItemNames.Split(','));
        }

        /// <summary>
        /// Loads from the list of item names.
        /// </summary>
        /// <param name="names">The names to load - all names should be default.</param>
        public void Load(string[] names)
        {
            if (names == null)
            {
                return;
            }
            // Get the current config
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var settings = config.AppSettings.Settings;

            // Copy the config
            foreach (var name in names)
            {
                var value = string.Empty;
                // A key missing from the file, or one with a null value, loads as an empty string.
                if (settings[name] != null)
                {
                    value = settings[name].Value ?? string.Empty;
                }

                // Loading overwrites the in-memory value and clears the dirty flag, discarding any
                // unsaved SetSetting for that name.
                if (_items.ContainsKey(name))
                {
                    _items[name].Value = value;
                    _items[name].IsDirty = false;
                }
                else
                {
                    _items.Add(name, new ConfigurationItem
                    {
                        IsDirty = false,
                        Value = value
                    });
                }
            }
        }
    }

    public class ConfigurationItem
    {
        public bool IsDirty { get; set; }

        public string Value { get; set; }
    }
}
