/*
 * Carries a three-state ready flag in event arguments; ToString prints "IsReady=True", or
 * "IsReady=" when null.
 */
using System;

namespace Evvovik.DentalUnitControl.CanDatObj
{
    public class IsReadyEventArgs : EventArgs
    {
        public IsReadyEventArgs(bool? isReady)
        {
            IsReady = isReady;
        }

        public bool? IsReady { get; private set; }

        public override string ToString()
        {
            return "IsReady=" + IsReady;
        }
    }
}
