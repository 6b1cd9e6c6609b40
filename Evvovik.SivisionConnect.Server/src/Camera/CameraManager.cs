using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evvovik.Camera.OpenInterface.Control;
using Evvovik.Diagnostics;
using Evvovik.SivisionConnect.Camera;
using Evvovik.SivisionConnect.Management;
using Evvovik.SivisionConnect.Server.Shared;
using MountStateChangedEventArgs = Evvovik.SivisionConnect.Server.Shared.MountStateChangedEventArgs;

namespace Evvovik.SivisionConnect.Server.Camera
{
    /// <summary>
    /// One configured camera: its controller, the queue of the clients that want control over it
    /// (the head holds it) and the state that the dental unit reports for it.
    /// </summary>
    internal class CameraManager
    {
        internal static readonly IAppLog Log = AppLogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly MountQueue<ClientKey> _MountQueue = new MountQueue<ClientKey>();

        public CameraManager(Guid cameraDeviceId, object cameraController, ClientKey preferredClientKey, string autoFocusCommands)
        {
            CameraDeviceId = cameraDeviceId;
            CameraController = cameraController;
            PreferredClientKey = preferredClientKey;
            // e.g. "SelectUp" or "SelectDown, SelectUp": the foot-controller commands that focus
            // the active camera.
            AutoFocusCommands = (autoFocusCommands ?? string.Empty).Split(',').Select(item => item.Trim()).Where(item => item.Length > 0).ToArray();
            _MountQueue.ActiveItemChanged += MountQueueActiveItemChanged;
        }

        public Guid CameraDeviceId { get; private set; }

        public object CameraController { get; private set; }

        public string[] AutoFocusCommands { get; private set; }

        /// <summary>
        /// Raised for each client whose mount state changes.
        /// </summary>
        public event EventHandler<MountStateChangedEventArgs> MountStateChanged;

        public ClientKey ActiveClientKey
        {
            get { return _MountQueue.ActiveItem; }
        }

        /// <summary>
        /// The mount queue, the active client first.
        /// </summary>
        public IEnumerable<ClientKey> Clients
        {
            get
            {
                lock (((System.Collections.ICollection)_MountQueue).SyncRoot)
                {
                    return _MountQueue.ToArray();
                }
            }
        }

        /// <summary>
        /// The client that goes ahead of all others in the mount queue; null for none.
        /// </summary>
        public ClientKey PreferredClientKey
        {
            get { return _MountQueue.PreferredItems.FirstOrDefault(); }
            set
            {
                _MountQueue.PreferredItems.Clear();
                if (value != null && value.Id != Guid.Empty)
                {
                    _MountQueue.PreferredItems.Add(value);
                }
            }
        }

        public bool IsConnected
        {
            get
            {
                var device = CameraController as IFendenexControlDevice;
                return device != null && device.IsConnected;
            }
        }

        public bool IsActivated
        {
            get
            {
                var device = CameraController as IFendenexControlDevice;
                return device != null && device.IsActivated;
            }
        }

        /// <summary>
        /// Whether the camera reports itself in use; null for a camera that does not tell.
        /// </summary>
        public bool? InUse
        {
            get
            {
                var usage = CameraController as IFendenexSignalsUsage;
                return usage == null ? (bool?)null : usage.InUse;
            }
        }

        /// <summary>
        /// As the dental unit answered the camera's registration; null until it has.
        /// </summary>
        public bool? ConfiguredInActiveDeviceHolder { get; set; }

        /// <summary>
        /// As the dental unit last reported it (camera taken from or put back into its holder).
        /// </summary>
        public bool IsPickedUp { get; set; }

        public OperationState? OperationState
        {
            get { return IsConnected ? new OperationState(IsPickedUp, IsActivated) : (OperationState?)null; }
        }

        public void Mount(ClientKey clientKey)
        {
            if (clientKey == null)
            {
                throw new ArgumentNullException("clientKey");
            }
            if (_MountQueue.Contains(clientKey))
            {
                throw new ArgumentException("Client " + clientKey.Mask() + " is already in the mount queue of " + CameraDeviceId, "clientKey");
            }

            _MountQueue.Enqueue(clientKey);
            if (!Equals(_MountQueue.ActiveItem, clientKey))
            {
                OnMountStateChanged(new MountStateChangedEventArgs(clientKey, CameraDeviceId, MountState.Awaiter));
            }
        }

        public void Unmount(ClientKey clientKey)
        {
            if (clientKey == null || !_MountQueue.Contains(clientKey))
            {
                throw new ArgumentException("Client " + clientKey.Mask() + " is not in the mount queue of " + CameraDeviceId, "clientKey");
            }

            _MountQueue.Remove(clientKey);
            OnMountStateChanged(new MountStateChangedEventArgs(clientKey, CameraDeviceId, MountState.NotMounted));
        }

        public DeviceAttributes GetDeviceAttributes()
        {
            var attributes = CameraController as IFendenexDeviceAttributes;
            if (attributes == null)
            {
                return null;
            }

            return new DeviceAttributes
            {
                FirmwareVersion = Convert.ToString(attributes.FirmwareVersion),
                HardwareVersion = Convert.ToString(attributes.HardwareVersion),
                Manufacturer = attributes.Manufacturer,
                ManufactureDate = attributes.ManufactureDate,
                SerialNumber = attributes.SerialNumber,
                FirmwareUpdateRequired = attributes.FirmwareUpdateRequired,
                IsAutoFocusable = CameraController is IFendenexAutoFocusable
            };
        }

        public void ActivateBootLoader()
        {
            var firmwareUpdate = CameraController as IFendenexFirmwareUpdate;
            if (firmwareUpdate == null || !firmwareUpdate.ActivateBootLoader())
            {
                throw new InvalidOperationException("The device " + CameraDeviceId + " could not be switched to its boot loader.");
            }
        }

        public void ActivateCamera()
        {
            ManualActivation.Activate();
        }

        public void DeactivateCamera()
        {
            ManualActivation.Deactivate();
        }

        private IFendenexManualActivation ManualActivation
        {
            get
            {
                var activation = CameraController as IFendenexManualActivation;
                if (activation == null)
                {
                    throw new NotSupportedException("The device " + CameraDeviceId + " cannot be activated by the server.");
                }
                return activation;
            }
        }

        private void MountQueueActiveItemChanged(object sender, ActiveItemChangeEventArgs<ClientKey> e)
        {
            // A client that lost the head but stays queued (a preferred client came first) waits
            // again; one that left the queue is told by Unmount.
            if (e.From != null && _MountQueue.Contains(e.From))
            {
                OnMountStateChanged(new MountStateChangedEventArgs(e.From, CameraDeviceId, MountState.Awaiter));
            }
            if (e.To != null)
            {
                OnMountStateChanged(new MountStateChangedEventArgs(e.To, CameraDeviceId, MountState.Mounted));
            }
        }

        protected virtual void OnMountStateChanged(MountStateChangedEventArgs e)
        {
            AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Mount state changed: " + e);
            var handler = MountStateChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public override string ToString()
        {
            return CameraDeviceId.ToString();
        }
    }
}
