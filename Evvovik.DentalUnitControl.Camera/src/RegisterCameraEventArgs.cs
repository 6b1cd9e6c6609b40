using System;

namespace Evvovik.DentalUnitControl.Camera
{
    /// <summary>
    /// Describing the event args of the RegisterCamera-Command.
    /// </summary>
    public class RegisterCameraEventArgs : EventArgs
    {
        /// <summary>
        /// The type id.
        /// </summary>
        public Byte TypeId { get; private set; }

        /// <summary>
        /// The FW-version high.
        /// </summary>
        public Byte FirmwareVersionMajor { get; private set; }

        /// <summary>
        /// The FW-version low.
        /// </summary>
        public Byte FirmwareVersionMinor { get; private set; }

        /// <summary>
        /// The auto focusable flag.
        /// </summary>
        public Boolean AutoFocusable { get; private set; }

        /// <summary>
        /// Each value is set once here and is read-only outside. The internal constructor maps
        /// TypeID to TypeId, MajorVersion to FirmwareVersionMajor and MinorVersion to
        /// FirmwareVersionMinor.
        /// </summary>
        public RegisterCameraEventArgs(Byte typeId, Byte firmwareVersionMajor, Byte firmwareVersionMinor, Boolean autoFocusable)
        {
            FirmwareVersionMajor = firmwareVersionMajor;
            FirmwareVersionMinor = firmwareVersionMinor;
            TypeId = typeId;
            AutoFocusable = autoFocusable;
        }
        
        /// <summary>
        /// Initializes a new instance of the RegisterCameraEventArgs class.
        /// </summary>
        /// <param name="eventArgs">RegisterCameraReceivedEventArgs</param>
        internal RegisterCameraEventArgs(Protocol.RegisterCameraReceivedEventArgs eventArgs)
            : this(eventArgs.Data.TypeID, eventArgs.Data.MajorVersion, eventArgs.Data.MinorVersion, eventArgs.Data.AutoFocusable)
        {
        }
    }
}
