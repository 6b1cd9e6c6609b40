namespace Evvovik.DentalUnitControl.CanoIP
{
    using System;

    /// <summary>
    /// Carries what broke the CAN-over-IP protocol.
    /// </summary>
    public class CanoIPViolationEventArgs : EventArgs
    {
        public CanoIPViolationEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}
