namespace Evvovik.IO.Usb.Hid
{
    /// <summary>
    /// Specifies the type of HID report, that is, the direction of the data flow for the report.
    /// </summary>
    public enum ReportType : byte
    {
        /// <summary>
        /// Device-to-host input data.
        /// </summary>
        Input,

        /// <summary>
        /// Host-to-device output data.
        /// </summary>
        Output,

        /// <summary>
        /// Bidirectional configuration and feature data.
        /// </summary>
        Feature
    }
}
