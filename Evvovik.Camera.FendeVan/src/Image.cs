/*
 * Loads a firmware image file through a Bootloader and exposes the image's version, device type,
 * serial number and release date as read-only, localizable properties. The public constructor
 * checks the path, asks the loader to load it, and turns the loader's error codes into exceptions.
 * Loader and Path are set only after a successful load. The internal constructor wraps a loader
 * that has already been loaded and leaves Path null. Every property reads through
 * Loader.ImageInfo, so Loader must be set before any property is read.
 */
using System;
using System.ComponentModel;
using System.IO;
using Evvovik.ComponentModel;
using Evvovik.Camera.FendeVan.Properties;

namespace Evvovik.Camera.FendeVan
{
    public class Image
    {
        #region Creation and Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="Image"/> class.
        /// </summary>
        /// <param name="path">The path to an image file.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="path"/> is <b>null</b>.</exception>
        /// <exception cref="System.ArgumentException"><paramref name="path"/> is an empty string.</exception>
        /// <exception cref="System.IO.FileNotFoundException">File <paramref name="path"/> could not be found by the system.</exception>
        /// <exception cref="System.IO.FileLoadException">File <paramref name="path"/> could not be loaded by the system.</exception>
        /// <exception cref="System.BadImageFormatException">File <paramref name="path"/> does not have a boot loader compatible image format.</exception>
        public Image  (string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException  ("path");
            }
            if (path == string.Empty)
            {
                throw new ArgumentException (string.Format(Resources.MustNotBeTheEmptyString,"path"), "path");
            }
            try
            {
                var loader = new Bootloader.Bootloader();
                // ImageLaden takes the path by ref, so the loader may replace it; the value it
                // hands back is the one stored in Path and put into exceptions.
                int error = loader.ImageLaden(ref path);
                // Only 0 counts as success; every other code throws, so a failed load never
                // produces an Image.
                switch (error)
                {
                    case 1001: throw new FileNotFoundException(null, path);
                    case 1002: throw new FileLoadException(Resources.WriteImage_CouldNotLoadFile, path);
                    case 1003: throw new BadImageFormatException(Resources.WriteImage_BadImageFormat, path);
                    case 0: Loader = loader; this.Path = path; break;
                    default: throw new Exception(Resources.UnexpectedError);
                }
            }
            catch (IndexOutOfRangeException e)
            {
                // An IndexOutOfRangeException from the loader is reported as a bad image format,
                // with the original exception kept as the inner exception; the exceptions thrown
                // by the switch are of other types and pass through unchanged.
                throw new BadImageFormatException(Resources.WriteImage_BadImageFormat, path, e);
            }
        }

        /// <summary>
        /// Path stays null here, so ToString ends with "@" followed by nothing.
        /// </summary>
        internal Image(Bootloader.Bootloader loader)
        {
            this.Path = null;
            this.Loader = loader;
        }
        #endregion

        #region Parameter

        /// <summary>
        /// Gets the path of the image file.
        /// </summary>
        [Browsable(false)]
        public virtual string Path  { get; private set; }

        /// <summary>
        /// Set only by the constructors; every property getter below dereferences it.
        /// </summary>
        protected internal virtual Bootloader.Bootloader Loader
        {
            get;
            private set;
        }
        #endregion

        #region Properties

        [LocalizableDescription("VersionDescription", typeof(Properties.Image))]
        [LocalizableDisplayName("VersionDisplayName", typeof(Properties.Image))]
        [LocalizableCategory("FirmwareImageCategory", typeof(Properties.Image))]
        public Camera.OpenInterface.Version Version
        {
            get
            {
                return new Camera.OpenInterface.Version(Loader.ImageInfo.Version, Loader.ImageInfo.Revision);
            }
        }

        [LocalizableCategory("FirmwareImageCategory", typeof(Properties.Image))]
        [LocalizableDisplayName("DeviceTypeDisplayName", typeof(Properties.Image))]
        [LocalizableDescription("DeviceTypeDescription", typeof(Properties.Image))]
        public byte DeviceType
        {
            get
            {
                return Loader.ImageInfo.KameraTyp;
            }
        }


        [LocalizableDescription("SerialNumberDescription", typeof(Properties.Image))]
        [LocalizableCategory("FirmwareImageCategory", typeof(Properties.Image))]
        [LocalizableDisplayName("SerialNumberDisplayName", typeof(Properties.Image))]
        public string SerialNumber
        {
            get
            {
                // A serial of zero or less means the image has none; null makes ToString leave out
                // the "-serial" part.
                if (Loader.ImageInfo.SeriennummerKamera <= 0)
                {
                    return  null;
                }
                else
                {
                    return Loader.ImageInfo.SeriennummerKamera.ToString();
                }
            }
        }

        [LocalizableDescription("ReleaseDateDescription", typeof(Properties.Image))]
        [LocalizableCategory("FirmwareImageCategory", typeof(Properties.Image))]
        [LocalizableDisplayName("ReleaseDateDisplayName", typeof(Properties.Image))]
        public DateTime ReleaseDate
        {
            get
            {
                // The year is stored as an offset from 2000, e.g. Jahr 15, Monat 3, Tag 7 gives 7
                // March 2015; a month or day of 0 makes the DateTime constructor throw
                // ArgumentOutOfRangeException.
                return new DateTime(2000 + Loader.ImageInfo.Jahr, Loader.ImageInfo.Monat, Loader.ImageInfo.Tag);
            }
        }
        #endregion

        #region Overrides of Object

        public override string ToString()
        {
            string serial = SerialNumber;
            // Builds the version text, then "-" and the serial if there is one, then " as of ",
            // the short date, "@" and the path.
            return Version + (serial != null ?"-" + serial : "") + " as of " +  ReleaseDate.ToShortDateString() + "@" + Path;
        }
        #endregion

    }
}
