namespace Evvovik.IO.Usb.Hid
{
    using System;

    /// <summary>
    /// A HID report as the device file reads or writes it: byte 0 is the report ID, the payload
    /// follows.
    /// </summary>
    public abstract class HidReport
    {
        protected HidReport(int reportBufferLength)
        {
            Data = new byte[reportBufferLength];
        }

        protected HidReport(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            Data = data;
        }

        /// <summary>
        /// Gets or sets the whole report buffer, report ID included.
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// Gets the length of the report buffer, report ID included.
        /// </summary>
        public int ReportBufferLength
        {
            get { return Data == null ? 0 : Data.Length; }
        }
    }

    /// <summary>
    /// A report read from the device.
    /// </summary>
    public class HidInputReport : HidReport
    {
        public HidInputReport(int reportBufferLength) : base(reportBufferLength)
        {
        }

        public HidInputReport(byte[] data) : base(data)
        {
        }
    }

    /// <summary>
    /// A report to write to the device.
    /// </summary>
    public class HidOutputReport : HidReport
    {
        public HidOutputReport(int reportBufferLength) : base(reportBufferLength)
        {
        }

        public HidOutputReport(byte[] data) : base(data)
        {
        }
    }
}
