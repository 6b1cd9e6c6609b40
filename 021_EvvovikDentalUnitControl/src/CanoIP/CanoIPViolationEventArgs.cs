namespace Evvovik.DentalUnitControl.CanoIP
{
    /// <summary>
    /// Handler for protocol violation events.
    /// </summary>
    public delegate void CanoIPViolationEventHandler(object sender, CanoIPViolationEventArgs e);
}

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
