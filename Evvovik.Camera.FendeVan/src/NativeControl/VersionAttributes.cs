/*
 * Groups the hardware version, firmware version and camera type of a device. The setters are
 * internal, so code outside the assembly cannot change the values after construction.
 */
using System;

namespace Evvovik.Camera.FendeVan.NativeControl
{
    using Version = System.Version;
    public class VersionAttributes
    {
        public VersionAttributes(Version hardwareVersion, Version firmwareVersion, Byte cameraType)
        {
            CameraType = cameraType;
            FirmwareVersion = firmwareVersion;
            HardwareVersion = hardwareVersion;
        }


        public Version HardwareVersion { get; internal set; }
        public Version FirmwareVersion { get; internal set; }
        public Byte CameraType { get; internal set; }

        public override string ToString()
        {
            // e.g. "HW-Version:1.2 FW-Version:3.4 CamType:5"; String.Concat writes a null version
            // as empty text.
            return String.Concat("HW-Version:", HardwareVersion, " FW-Version:", FirmwareVersion, " CamType:",
                                 CameraType);
        }
    }

}
