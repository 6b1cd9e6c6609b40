/*
 * Pairs the base Error with a CameraRegistered payload. CameraRegistration turns it into a flag
 * that is null unless Error reports NoError and Data is set.
 */
namespace Evvovik.DentalUnitControl.Camera.Protocol
{
    using Serialization;

    internal class CameraRegistrationResponse : CameraResponse
    {
        public CameraRegistrationResponse(DUCPVideoControlResponseError error, DUCPVideoControlResponseCameraRegistered data) : base(error)
        {
            this.Data = data;
        }

        public DUCPVideoControlResponseCameraRegistered Data { get; set; }
    }
}
