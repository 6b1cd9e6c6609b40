namespace Evvovik.Business.SiVideo.Settings
{
    /// <summary>
    /// This is the options dataclass for the object.
    /// </summary>
    public class VideoOptions
    {
        #region properties

        public const string TypeIdentifier = "VideoOptions";

        /// <summary>
        /// Defaults to false, keeping the plug-in open.
        /// </summary>
        public bool ClosePluginImmediatly { get; set; }

        /// <summary>
        /// Defaults to true, so saved images are marked for import unless the user turns it off.
        /// </summary>
        public bool SelectSavedImagesForImport { get; set; }

        #endregion

        #region constructors

        /// <summary>
        ///     Creates base values for options
        /// </summary>
        public VideoOptions()
        {
            ClosePluginImmediatly = false;
            SelectSavedImagesForImport = true;
        }

        #endregion
    }
}
