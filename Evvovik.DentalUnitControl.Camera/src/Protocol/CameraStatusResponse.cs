/*
 * Pairs the base Error with a CameraStatus payload. CameraStatus reads only Data and ignores
 * Error.
 */
namespace Evvovik.DentalUnitControl.Camera.Protocol
{
    using Serialization;

    internal class CameraStatusResponse : CameraResponse
    {
        public CameraStatusResponse(DUCPVideoControlResponseError error, DUCPVideoControlResponseCameraStatus data) : base(error)
        {
            this.Data = data;
        }

        public DUCPVideoControlResponseCameraStatus Data { get; set; }
    }
}
