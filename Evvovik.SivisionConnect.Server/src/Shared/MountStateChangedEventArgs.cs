/*
 * Carries the client, device and new mount state for a mount-state change. All three are set only
 * by the constructor or by subclasses.
 */
using System;
using System.Globalization;
using Evvovik.SivisionConnect.Camera;
using Evvovik.SivisionConnect.Server.Camera;

namespace Evvovik.SivisionConnect.Server.Shared
{
    internal class MountStateChangedEventArgs : EventArgs
    {
        public MountStateChangedEventArgs(ClientKey clientKey, Guid deviceId, MountState mountState)
        {
            ClientKey = clientKey;
            DeviceId = deviceId;
            MountState = mountState;
        }

        public virtual ClientKey ClientKey { get; protected set; }

        public virtual Guid DeviceId { get; protected set; }

        public virtual MountState MountState { get; protected set; }

        public override string ToString()
        {
            // InvariantCulture keeps the text the same on every locale. ClientKey is written
            // through its Mask() call rather than formatted directly.
            return string.Format(CultureInfo.InvariantCulture,
                                 "Client={0}, DeviceId={1}, MountState={2}", ClientKey.Mask(), DeviceId, MountState);
        }
    }
}
