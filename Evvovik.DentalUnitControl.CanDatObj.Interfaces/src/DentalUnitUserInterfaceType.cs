namespace Evvovik.DentalUnitControl.CanDatObj.Interfaces
{
    /// <summary>
    /// This enum contains the CAN-Messages from com200.cfg for the CAN-Address ED04.
    /// </summary>
    public enum DentalUnitUserInterfaceType
    {
        /// <summary>
        /// Invalid is pinned to zero, so a default or unset value reads as Invalid; the later
        /// members number on from one.
        /// </summary>
        Invalid = 0,
        NAK_Teneo,
        HAP1_Sinius_OTP,
        HAP2_Sinius_VB,
        DAK_Darwin_KBOF,
        DAT_Darwin_SBOF
    }
}
