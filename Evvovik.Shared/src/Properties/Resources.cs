using System.Globalization;
using System.Resources;

namespace Evvovik.Shared.Properties
{
    /// <summary>
    /// The shared module's strings (Resources.resx beside this file).
    /// </summary>
    public static class Resources
    {
        private static readonly ResourceManager ResourceManager =
            new ResourceManager("Evvovik.Shared.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// Id of the host's settings section that holds the video plug-ins' pages.
        /// </summary>
        public static string VideoSettingsID
        {
            get { return ResourceManager.GetString("VideoSettingsID", CultureInfo.CurrentUICulture); }
        }
    }
}
