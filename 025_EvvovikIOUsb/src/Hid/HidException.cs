namespace Evvovik.IO.Usb.Hid
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A HID device could not be found, opened or written; <see cref="ErrorCode"/> holds the Win32
    /// error where there is one.
    /// </summary>
    [Serializable]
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

        protected HidException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            ErrorCode = info.GetInt32("ErrorCode");
        }

        /// <summary>
        /// Gets the Win32 error code, or 0.
        /// </summary>
        public int ErrorCode { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ErrorCode", ErrorCode);
        }
    }
}
