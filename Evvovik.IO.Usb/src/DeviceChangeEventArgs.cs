namespace Evvovik.IO.Usb
{
    using System;
    using System.Management;

    /// <summary>
    /// A PnP device that matched a <see cref="DeviceChangeNotifier"/>'s search pattern was added,
    /// removed or changed.
    /// </summary>
    public class DeviceChangeEventArgs : EventArgs
    {
        public DeviceChangeEventArgs(DeviceChangeEvent changeEvent, ManagementBaseObject targetInstance)
        {
            Event = changeEvent;
            TargetInstance = targetInstance;
        }

        /// <summary>
        /// Gets the kind of change.
        /// </summary>
        public DeviceChangeEvent Event { get; private set; }

        /// <summary>
        /// Gets the Win32_PnPEntity instance that changed.
        /// </summary>
        public ManagementBaseObject TargetInstance { get; private set; }

        /// <summary>
        /// Gets the PnP device id, for example "HID\VID_0927&amp;PID_701C\7&amp;1A2B3C&amp;0&amp;0000".
        /// </summary>
        public string DeviceId
        {
            get { return TargetInstance == null ? null : TargetInstance["DeviceID"] as string; }
        }

        /// <summary>
        /// Gets the device's display name.
        /// </summary>
        public string Name
        {
            get { return TargetInstance == null ? null : TargetInstance["Name"] as string; }
        }

        public override string ToString()
        {
            return Event + " " + DeviceId + " (" + Name + ")";
        }
    }
}
