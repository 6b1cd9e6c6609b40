namespace Evvovik.IO.Usb
{
    using System;

    /// <summary>
    /// Specifies the kind of PnP change event that a <see cref="DeviceNotificationMonitor"/>
    /// registered for.
    /// </summary>
    [Serializable]
    public enum DeviceChangeEvent
    {
        /// <summary>
        /// The event is a device arrival.
        /// </summary>
        Creation,

        /// <summary>
        /// The event is a device removal.
        /// </summary>
        Deletion,

        /// <summary>
        /// The event is a device configuration change.
        /// </summary>
        Modification
    }
}
