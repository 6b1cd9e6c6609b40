/*
 * Holds the camera's pick-up and active-device state as nullable flags, either given directly or
 * read from a camera status response.
 */
namespace Evvovik.DentalUnitControl.Camera
{
    using Protocol;
    using Protocol.Serialization;
    using System;

    public class CameraStatus
    {
        public CameraStatus(bool isPickedUp, bool isActiveDevice)
        {
            this.IsActiveDevice = new bool?(isActiveDevice);
            this.IsPickedUp = new bool?(isPickedUp);
        }

        /// <summary>
        /// A null response throws. When the response's Data is null, both properties stay null, so
        /// "no status received" stays distinct from false.
        /// </summary>
        internal CameraStatus(CameraStatusResponse cameraStatusResponse)
        {
            if (cameraStatusResponse == null)
            {
                throw new ArgumentNullException("cameraStatusResponse");
            }
            if (cameraStatusResponse.Data != null)
            {
                // Only the value IsPickedUp counts as picked up; every other enum value maps to false.
                this.IsPickedUp = new bool?(cameraStatusResponse.Data.PickUpStatus == VideoControlCameraPickUpStatus.IsPickedUp);
                // As with pick-up, any value other than IsActiveDevice maps to false.
                this.IsActiveDevice = new bool?(cameraStatusResponse.Data.ActiveDeviceStatus == VideoControlCameraActiveDeviceStatus.IsActiveDevice);
            }
        }

        public bool? IsActiveDevice { get; private set; }

        public bool? IsPickedUp { get; private set; }
    }
}
