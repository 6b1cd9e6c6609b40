namespace Evvovik.IO.Usb.Hid
{
    using System;

    /// <summary>
    /// Event arguments containing exception for marshalling with
    /// "System.EventArgs" across "System.AppDomain" boundary.
    /// </summary>
    public class ReadFaultedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of "ReadFaultedEventArgs" class.
        /// </summary>
        /// <param name="exception">
        /// Exception.
        /// </param>
        public ReadFaultedEventArgs(Exception exception)
        {
            // The exception is stored as given without a null check, so handlers may receive a
            // null Exception.
            Exception = exception;
        }

        /// <summary>
        /// Gets the exception.
        /// </summary>
        public Exception Exception
        {
            get;
            // A protected setter keeps handlers from swapping the exception; only derived types
            // may set it.
            protected set;
        }
    }
}
