using System;

namespace Evvovik.DentalUnitControl.Camera
{
    /// <summary>
    /// Describing the event args of the ChangeCameraStatus-Command.
    /// </summary>
    public class ChangeCameraStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Gets a value indicating the pick up status of the camera.
        /// </summary>
        public Boolean PickedUp { get; private set; }

        /// <summary>
        /// Initializes a new instance of the ChangeCameraStatusEventArgs class.
        /// </summary>
        /// <param name="pickedUp">Camera is picked up.</param>
        public ChangeCameraStatusEventArgs(Boolean pickedUp)
        {
            // Only the pick-up state is carried. The internal constructor takes it from
            // Data.PickUpStatus of the received command.
            PickedUp = pickedUp;
        }

        /// <summary>
        /// Initializes a new instance of the ChangeCameraStatusEventArgs class.
        /// </summary>
        /// <param name="eventArgs">ChangeCameraStatusReceivedEventArgs</param>
        internal ChangeCameraStatusEventArgs(Protocol.ChangeCameraStatusReceivedEventArgs eventArgs)
            : this(eventArgs.Data.PickUpStatus == Protocol.Serialization.VideoControlCameraPickUpStatus.IsPickedUp)
        {
        }
    }
}
