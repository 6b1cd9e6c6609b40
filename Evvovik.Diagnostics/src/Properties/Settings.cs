namespace Evvovik.Diagnostics.Properties
{
    using System.Configuration;

    /// <summary>
    /// Application settings of the diagnostics assembly (read from the host's configuration file).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings DefaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return DefaultInstance; }
        }

        /// <summary>
        /// Assembly-qualified type name of the IAppLogManager to create; empty for the default.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string AppLogManagerTypeName
        {
            get { return (string)this["AppLogManagerTypeName"]; }
        }
    }
}
