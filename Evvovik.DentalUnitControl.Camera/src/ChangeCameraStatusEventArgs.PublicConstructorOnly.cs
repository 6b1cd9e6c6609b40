/*
 * Event data holding one PickedUp flag, which is set by the constructor and read-only afterwards.
 */
namespace Evvovik.DentalUnitControl.Camera
{
    using System;

    public class ChangeCameraStatusEventArgs : EventArgs
    {
        public ChangeCameraStatusEventArgs(bool pickedUp)
        {
            this.PickedUp = pickedUp;
        }

        public bool PickedUp { get; private set; }
    }
}
