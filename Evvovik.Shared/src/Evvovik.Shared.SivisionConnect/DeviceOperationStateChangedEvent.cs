using System;

namespace Evvovik.Shared.SivisionConnect
{
    /// <summary>
    /// A camera was picked up or put down (and activated or deactivated) at the dental unit.
    /// </summary>
    public class DeviceOperationStateChangedEvent
    {
        public DeviceOperationStateChangedEvent(bool isPickedUp, bool isActivated, Guid deviceId)
        {
            IsPickedUp = isPickedUp;
            IsActivated = isActivated;
            DeviceId = deviceId;
        }

        public bool IsPickedUp { get; private set; }

        public bool IsActivated { get; private set; }

        public Guid DeviceId { get; private set; }

        public override string ToString()
        {
            return string.Format("DeviceId={0}, IsPickedUp={1}, IsActivated={2}", DeviceId, IsPickedUp, IsActivated);
        }
    }
}
