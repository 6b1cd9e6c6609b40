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
