/*
 * Lists the stages of a protocol client request: idle, timed out, or one of three requests either
 * sent or answered.
 */
namespace Evvovik.DentalUnitControl.Camera.Protocol
{
    internal enum ProtocolClientTaskState
    {
        NOP = 0,
        RequestResponseTimedOut,
        RegisterCameraRequested,
        RegisterCameraResponsed,
        GetCameraStatusRequested,
        GetCameraStatusResponsed,
        ChangeCameraStatusRequested,
        ChangeCameraStatusResponsed,
    }
}
