/*
 * Base for parsed responses, holding the Error element that derived types pair with their payload.
 * Error may be null.
 */
namespace Evvovik.DentalUnitControl.Camera.Protocol
{
    using Serialization;

    internal class CameraResponse
    {
        public CameraResponse(DUCPVideoControlResponseError error)
        {
            this.Error = error;
        }

        public DUCPVideoControlResponseError Error { get; set; }
    }
}
