/*
 * Holds a camera's picked-up and active-device state as two plain bools, set directly or converted
 * from the enum statuses of a protocol camera event.
 */
namespace Evvovik.DentalUnitControl.Camera
{
    using System;

    /// <summary>
    /// Carries the camera state as plain bools, unlike CameraStatus, whose values may be null.
    /// </summary>
    public class CameraUsedEventArgs : EventArgs
    {
        public CameraUsedEventArgs(bool isPickedUp, bool isActiveDevice)
        {
            this.IsActiveDevice = isActiveDevice;
            this.IsPickedUp = isPickedUp;
        }

        /// <summary>
        /// Both e and e.Data must be non-null; only the IsPickedUp and IsActiveDevice enum values
        /// map to true, and any other value maps to false.
        /// </summary>
        internal CameraUsedEventArgs(Protocol.UserInteractionCameraEventArgs e)
            : this(e.Data.PickUpStatus == Protocol.Serialization.VideoControlCameraPickUpStatus.IsPickedUp,
                   e.Data.ActiveDeviceStatus == Protocol.Serialization.VideoControlCameraActiveDeviceStatus.IsActiveDevice)
        {
        }

        public bool IsActiveDevice { get; private set; }

        public bool IsPickedUp { get; private set; }
    }
}
