/*
 * Declares the bit flags of a camera status word and the byte codes of protocol commands.
 */
using System;

namespace Evvovik.Camera.FendeVan.NativeControl
{

    /// <summary>
    /// Each member is one distinct bit, so states combine with OR; CamActive with Led gives 0x5.
    /// </summary>
    [Flags]
    public enum CameraOperationState: ushort
    {
        CamActive = 0x1,
        ReedContact = 0x2,
        Led = 0x4,
        Mirror = 0x8,
        WhiteBalance = 0x10,
        StillImage = 0x20,
        Button = 0x40,
        ReedContactActive = 0x80,
        ButtonActive = 0x100
    }

    enum ProtocolCommand: byte
    {
        GetHidVersion = 0x01,
        /// <summary>
        /// Members without a value count up from the previous one, so GetSerial is 0x0E.
        /// </summary>
        GetCamVersions,
        StartAutoFocus,
        SetLensPos,
        GetLensPos,
        GetStillImage,
        SetLED,
        GetStatus,
        SetWhiteBalance,
        SetImageMirror,
        SetCameraActive,
        SetReedContactActive,
        SetButtonActive,
        GetSerial,
        SetFocusFrame = 0x54,
        ActivateBootloader = 0x5E,

        CameraActivated = 0x65,
        /// <summary>
        /// Counting resumes from 0x65 and ends with ReedContactOpen at 0x6A.
        /// </summary>
        CameraDeactivated,
        ButtonDown,
        ButtonUp,
        ReedContactClosed,
        ReedContactOpen
    }
}
