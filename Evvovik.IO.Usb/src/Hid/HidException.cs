namespace Evvovik.IO.Usb.Hid
{
    using System;

    /// <summary>
    /// A HID device could not be found, opened or written; <see cref="ErrorCode"/> holds the Win32
    /// error where there is one.
    /// </summary>
    public class HidException : Exception
    {
        public HidException(string message)
            : base(message)
        {
        }

        public HidException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public HidException(string message, int errorCode)
            : base(message + " (" + errorCode + ")")
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Gets the Win32 error code, or 0.
        /// </summary>
        public int ErrorCode { get; private set; }
    }
}
