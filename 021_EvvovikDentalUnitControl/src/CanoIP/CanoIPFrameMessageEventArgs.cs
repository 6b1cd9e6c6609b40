namespace Evvovik.DentalUnitControl.CanoIP
{
    /// <summary>
    /// Handler for events that deliver a CanoIP frame.
    /// </summary>
    public delegate void CanoIPFrameEventHandler(object sender, CanoIPFrameMessageEventArgs e);
}

namespace Evvovik.DentalUnitControl.CanoIP
{
    using System;

    /// <summary>
    /// Carries a received CanoIP frame.
    /// </summary>
    public class CanoIPFrameMessageEventArgs : EventArgs
    {
        public CanoIPFrameMessageEventArgs(CanoIPFrame frame)
        {
            Frame = frame;
        }

        public CanoIPFrame Frame { get; private set; }
    }
}
