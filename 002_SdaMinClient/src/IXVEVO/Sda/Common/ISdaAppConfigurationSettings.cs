namespace IXVEVO.Sda.Common
{
    /// <summary>
    /// The application configuration settings. Supports setting values and
    /// saving them for persistence.
    /// </summary>
    public interface ISdaAppConfigurationSettings
    {
        /// <summary>
        /// Gets a setting.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>Its current value.</returns>
        string GetSetting(string name);

        /// <summary>
        /// Sets a setting.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        void SetSetting(string name, string value);

        /// <summary>
        /// Saves this instance.
        /// </summary>
        void Save();

        /// <summary>
        /// Loads this instance.
        /// </summary>
        void Load();
    }
}
