// Stand-in for the imaging host program's module API (V2): importing acquired images.
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Evvovik.Api.Common.V2.Acquisition
{
    public enum RasterImageTypes
    {
        Image2D_Intraoral
    }

    public interface IRasterImageImporter
    {
        /// <summary>
        /// Imports one image, taken with the named device, for the patient. openWorkspace opens an
        /// examination workspace for it when none is open; select selects the image there.
        /// </summary>
        void Import(BitmapSource image, RasterImageTypes imageType, string deviceName, Guid patientGuid, bool openWorkspace, bool select);

        /// <summary>
        /// Imports images while no patient is selected: they wait in the named temporary folder.
        /// </summary>
        void ImportWithoutSelectedPatient(List<BitmapSource> images, RasterImageTypes imageType, string deviceName, string tempFolderName);
    }
}
