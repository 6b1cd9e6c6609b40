namespace Evvovik.IO.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The texts of Resources.resx (messages of the HID device and VidPid).
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Not locked: two threads on first use may each create a manager, and both serve the same
        /// resources.
        /// </summary>
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                    resourceManager = new ResourceManager("Evvovik.IO.Properties.Resources", typeof(Resources).Assembly);
                return resourceManager;
            }
        }

        /// <summary>
        /// When null, every lookup uses the current UI culture.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        internal static string CouldNotWriteToDevice
        {
            // GetString returns null when the key is found neither in this culture nor in any
            // fallback.
            get { return ResourceManager.GetString("CouldNotWriteToDevice", Culture); }
        }

        internal static string DeviceCurrentlyDisconnected
        {
            get { return ResourceManager.GetString("DeviceCurrentlyDisconnected", Culture); }
        }

        internal static string DeviceNotFound
        {
            get { return ResourceManager.GetString("DeviceNotFound", Culture); }
        }

        internal static string FailedToCreateDeviceFile
        {
            get { return ResourceManager.GetString("FailedToCreateDeviceFile", Culture); }
        }

        internal static string GetPreparsedDataFailed
        {
            get { return ResourceManager.GetString("GetPreparsedDataFailed", Culture); }
        }

        internal static string InvalidFormat
        {
            get { return ResourceManager.GetString("InvalidFormat", Culture); }
        }

        internal static string UnexpectedReportLength
        {
            get { return ResourceManager.GetString("UnexpectedReportLength", Culture); }
        }
    }
}
