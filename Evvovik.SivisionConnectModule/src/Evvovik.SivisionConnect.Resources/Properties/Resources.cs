using System.Globalization;
using System.Resources;

namespace Evvovik.SivisionConnect.Resources.Properties
{
    /// <summary>
    /// The SivisionConnect module's strings (Resources.resx beside this file).
    /// </summary>
    public static class Resources
    {
        private static readonly ResourceManager ResourceManager =
            new ResourceManager("Evvovik.SivisionConnect.Resources.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// Title of the settings page.
        /// </summary>
        public static string SivisionConnectSettings
        {
            get { return ResourceManager.GetString("SivisionConnectSettings", CultureInfo.CurrentUICulture); }
        }

        /// <summary>
        /// Header above the camera list on the settings page.
        /// </summary>
        public static string SivisionConnectSettingsHeader
        {
            get { return ResourceManager.GetString("SivisionConnectSettingsHeader", CultureInfo.CurrentUICulture); }
        }
    }
}
