/*
 * Loads the configured cameras: it builds each controller from its configured type and settings
 * and wraps it in a CameraManager, kept with the controller's attributes under the same device id.
 * Dental-unit events (pick-up, foot controller) from the CameraControlClient are applied to those
 * managers and passed to camera clients through the registry. Controller events (connection,
 * operation state, usage) go to this class's listeners and to clients, and usage is sent back to
 * the unit. Run sets the flag that also lets cameras connecting later register, Stop clears it and
 * deactivates cameras, and Dispose unhooks the unit and registry handlers and disposes the
 * controllers. Calls to the unit or a camera, and queue changes caused by registry events, run on
 * the thread pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Evvovik.Camera.OpenInterface.Control;
using Evvovik.DentalUnitControl.Camera;
using Evvovik.Diagnostics;
using Evvovik.Net.TcpIp;
using Evvovik.SivisionConnect.Camera;
using Evvovik.SivisionConnect.Server.Clients;
using Evvovik.SivisionConnect.Server.Configuration;
using FootControllerCommand = Evvovik.SivisionConnect.Camera.FootControllerCommand;
using FootControllerPressedEventArgs = Evvovik.SivisionConnect.Camera.FootControllerPressedEventArgs;
using MountStateChangedEventArgs = Evvovik.SivisionConnect.Server.Shared.MountStateChangedEventArgs;
using OperationStateChangedEventArgs = Evvovik.SivisionConnect.Camera.OperationStateChangedEventArgs;

namespace Evvovik.SivisionConnect.Server.Camera
{
    /// <summary>
    /// The configured cameras with their controllers and mount queues. Passes the dental unit's
    /// camera and foot-controller events and the controllers' state changes on to the camera
    /// clients, and registers the cameras with the dental unit.
    /// </summary>
    internal class CameraEnvironment : IDisposable
    {
        internal static readonly IAppLog Log = AppLogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The key of the reference client (the vendor's own camera module); its id never leaves
        /// the server (see CameraEnvironmentHelper.Mask).
        /// </summary>
        public static readonly ClientKey ReferenceClientKey = new ClientKey(new Guid("9AA4E540-1535-4D90-A415-0274CD3C1E10"), "Reference Client");

        /// <summary>
        /// Set by Run and cleared by Stop; while it is false, a camera that connects is not
        /// registered with the dental unit.
        /// </summary>
        private bool _IsRunning;

        /// <summary>
        /// A configured camera that fails to load is logged and left out, so the dictionaries may
        /// hold fewer cameras than configured. The unit and registry handlers are hooked only after
        /// every camera has been tried.
        /// </summary>
        public CameraEnvironment(ServerConfigurationSection serverConfiguration, CameraControlClient videoControlClient, IClientCallbackRegistry<ISivisionConnectCameraServiceCallback> clientRegistry)
        {
            VideoControlClient = videoControlClient;
            ClientRegistry = clientRegistry;
            // Cameras and CameraManagers share their keys: AddCamera writes both entries for a
            // device id together.
            Cameras = new Dictionary<Guid, IFendenexDeviceAttributes>();
            CameraManagers = new Dictionary<Guid, CameraManager>();

            foreach (var camera in serverConfiguration.Cameras)
            {
                AddCamera(camera);
            }

            VideoControlClient.CameraUsed += VideoControlClientCameraUsed;
            VideoControlClient.FootControllerUsed += VideoControlClientFootControllerUsed;
            ClientRegistry.Unregistered += ClientUnregistered;
        }

        public CameraControlClient VideoControlClient { get; private set; }

        public IClientCallbackRegistry<ISivisionConnectCameraServiceCallback> ClientRegistry { get; private set; }

        /// <summary>
        /// The configured cameras by device id.
        /// </summary>
        public IDictionary<Guid, IFendenexDeviceAttributes> Cameras { get; private set; }

        public IDictionary<Guid, CameraManager> CameraManagers { get; private set; }

        public event EventHandler<MountStateChangedEventArgs> MountStateChanged;

        public event EventHandler<OperationStateChangedEventArgs> OperationStateChanged;

        /// <summary>
        /// Raised with the CameraManager as sender when its camera comes or goes.
        /// </summary>
        public event EventHandler ConnectionStateChanged;

        private bool IsDentalUnitConnected
        {
            // True only while the TCP link reports Connected; registration and usage messages are
            // skipped otherwise.
            get { return VideoControlClient.TcpIpClient.ConnectionState == EndpointConnectionState.Connected; }
        }

        /// <summary>
        /// If one entry fails, the others still load. A later entry with the same device id
        /// replaces the earlier one in both dictionaries, and the earlier controller's handlers
        /// stay attached.
        /// </summary>
        private void AddCamera(DeviceConfigurationElement camera)
        {
            if (camera.Type == null)
            {
                AppLogHelper.Log(Log, this, AppLogEntryType.Warning, () => "No controller type for camera " + camera.Name + ". Camera skipped.");
                return;
            }

            try
            {
                var settings = camera.Settings.ToNameValueCollection();
                // The type needs a public constructor taking the settings collection, and it must
                // implement IFendenexDeviceAttributes; otherwise the cast below throws and the
                // camera is skipped.
                var controller = Activator.CreateInstance(camera.Type, new object[] { settings });
                var attributes = (IFendenexDeviceAttributes)controller;
                // The autoFocusOnFootControllerCommands setting, e.g. "Increment,
                // ShowNextPictureUp", becomes the manager's AutoFocusCommands. With no settings it
                // is null and that list is empty.
                var cameraManager = new CameraManager(attributes.Id, controller, camera.PreferredClientKey, settings == null ? null : settings["autoFocusOnFootControllerCommands"]);

                cameraManager.MountStateChanged += (sender, e) => OnMountStateChanged(e);

                // A controller without IFendenexControlDevice reports no operation or connection
                // changes; its IsConnected stays false, so it is never registered with the unit.
                var device = controller as IFendenexControlDevice;
                if (device != null)
                {
                    device.OperationStateChanged += (sender, e) => OnOperationStateChanged(cameraManager);
                    device.ConnectionStateChanged += (sender, e) => CameraConnectionStateChanged(cameraManager, e.Connected);
                }

                var usage = controller as IFendenexSignalsUsage;
                if (usage != null)
                {
                    usage.UsageChanged += (sender, e) => CameraUsageChanged(e.InUse);
                }

                // Both entries are written under both locks, so code holding either lock cannot
                // see only one of them added.
                lock (Cameras)
                {
                    lock (CameraManagers)
                    {
                        Cameras[attributes.Id] = attributes;
                        CameraManagers[attributes.Id] = cameraManager;
                    }
                }
                AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Camera " + camera.Name + " (" + attributes.Id + ") added: " + camera.Type.FullName);
            }
            catch (Exception ex)
            {
                AppLogHelper.Log(Log, this, AppLogEntryType.Warning, () => "Error adding camera " + camera + ". Reason: " + ex);
            }
        }

        /// <summary>
        /// Runs when the dental unit link is up: registers the connected cameras with the unit.
        /// </summary>
        public void Run()
        {
            _IsRunning = true;
            // ToArray copies the managers, so the loop does not walk the live dictionary.
            foreach (var cameraManager in CameraManagers.Values.ToArray())
            {
                // A camera not yet connected registers later, from CameraConnectionStateChanged,
                // once it connects while running.
                if (cameraManager.IsConnected)
                {
                    RegisterCamera(cameraManager);
                }
            }
        }

        public void Stop()
        {
            // The flag is cleared first, so a camera connecting during the stop does not register.
            _IsRunning = false;
            foreach (var cameraManager in CameraManagers.Values.ToArray())
            {
                // A failure on one camera is logged and the loop goes on; every activated camera
                // gets its deactivation attempt.
                try
                {
                    if (cameraManager.IsActivated)
                    {
                        cameraManager.DeactivateCamera();
                    }
                }
                catch (Exception ex)
                {
                    AppLogHelper.Log(Log, this, AppLogEntryType.Warning, () => "Error deactivating camera " + cameraManager + ". Reason: " + ex);
                }
            }
        }

        /// <summary>
        /// The unit and registry handlers are removed before the controllers are disposed. Handlers
        /// hung on the controllers in AddCamera are not removed.
        /// </summary>
        public void Dispose()
        {
            VideoControlClient.CameraUsed -= VideoControlClientCameraUsed;
            VideoControlClient.FootControllerUsed -= VideoControlClientFootControllerUsed;
            ClientRegistry.Unregistered -= ClientUnregistered;
            foreach (var cameraManager in CameraManagers.Values.ToArray())
            {
                var disposable = cameraManager.CameraController as IDisposable;
                if (disposable != null)
                {
                    try
                    {
                        disposable.Dispose();
                    }
                    catch (Exception ex)
                    {
                        AppLogHelper.Log(Log, this, AppLogEntryType.Warning, () => "Error disposing camera " + cameraManager + ". Reason: " + ex);
                    }
                }
            }
        }

        /// <summary>
        /// Reports the camera as type 0 with its firmware major and minor parts and whether it can
        /// focus. Each part is cast to a byte, so only its low eight bits are sent: a minor part of
        /// 300 goes out as 44. The unit's answer is stored on the manager.
        /// </summary>
        private void RegisterCamera(CameraManager cameraManager)
        {
            // On any failure the answer is not stored; ConfiguredInActiveDeviceHolder keeps its
            // old value, null if it was never registered.
            try
            {
                var attributes = Cameras[cameraManager.CameraDeviceId];
                // The protocol defines no table of camera types; every camera registers as type 0.
                var registration = VideoControlClient.RegisterCamera(0, (byte)attributes.FirmwareVersion.Major, (byte)attributes.FirmwareVersion.Minor, cameraManager.CameraController is IFendenexAutoFocusable);
                // VideoControlClientCameraUsed skips a camera for which this is false.
                cameraManager.ConfiguredInActiveDeviceHolder = registration.ConfiguredInActiveDeviceHolder;
                AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Camera " + cameraManager + " registered with the dental unit: " + registration);
            }
            catch (Exception ex)
            {
                AppLogHelper.Log(Log, this, AppLogEntryType.Warning, () => "Error registering camera " + cameraManager + " with the dental unit. Reason: " + ex);
            }
        }

        /// <summary>
        /// Runs when a controller reports its camera connecting or disconnecting. A disconnect
        /// sends nothing to the unit. In both cases the listeners and every registered camera
        /// client are told, the clients through DeviceCollectionChanged.
        /// </summary>
        private void CameraConnectionStateChanged(CameraManager cameraManager, bool connected)
        {
            AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Camera " + cameraManager + " connected: " + connected);
            // All three must hold. A camera that connects before Run is not registered here; Run
            // registers it, because it checks IsConnected.
            if (connected && _IsRunning && IsDentalUnitConnected)
            {
                // Queued to the pool so the controller's event does not wait on the call to the
                // unit; errors are logged in RegisterCamera.
                ThreadPool.QueueUserWorkItem(state => RegisterCamera(cameraManager));
            }

            var handler = ConnectionStateChanged;
            if (handler != null)
            {
                handler(cameraManager, EventArgs.Empty);
            }
            // Every registered client is told, not only those queued on this camera.
            ClientRegistry.ForEach((client, callback) => callback.DeviceCollectionChanged(EventArgs.Empty));
        }

        /// <summary>
        /// The camera's own pick-up signal goes to the dental unit, which answers with its camera
        /// event (VideoControlClientCameraUsed).
        /// </summary>
        private void CameraUsageChanged(bool inUse)
        {
            // Without a unit link the usage change is dropped, not kept for later.
            if (!IsDentalUnitConnected)
            {
                return;
            }
            // Sent from the pool so the camera's event does not wait on the unit.
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    VideoControlClient.ChangeCameraStatus(inUse);
                }
                catch (Exception ex)
                {
                    AppLogHelper.Log(Log, this, AppLogEntryType.Warning, () => "Error sending camera status to the dental unit. Reason: " + ex);
                }
            });
        }

        /// <summary>
        /// For each camera not marked outside the active holder, it records IsPickedUp and, if a
        /// client holds the camera and the camera is connected, switches it as that client's
        /// settings ask. Operation state is then reported for each such camera, also when nothing
        /// was switched.
        /// </summary>
        private void VideoControlClientCameraUsed(object sender, CameraUsedEventArgs e)
        {
            AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Dental unit camera event: IsPickedUp=" + e.IsPickedUp + ", IsActiveDevice=" + e.IsActiveDevice);
            foreach (var cameraManager in CameraManagers.Values.ToArray())
            {
                // The unit speaks of the camera in its active device holder.
                if (cameraManager.ConfiguredInActiveDeviceHolder == false)
                {
                    // Only a definite false skips a camera; one whose registration answer is still
                    // null is acted on.
                    continue;
                }

                // Unmount in ClientUnregistered runs under the same lock, so that change waits
                // until the active client has been read and the camera switched.
                lock (cameraManager)
                {
                    cameraManager.IsPickedUp = e.IsPickedUp;
                    var activeClientKey = cameraManager.ActiveClientKey;
                    if (activeClientKey != null && cameraManager.IsConnected)
                    {
                        var settings = ClientRegistry.GetClientConfigurationSettingsOrDefault(activeClientKey);
                        try
                        {
                            // Only a change is applied. For example, a pick-up with
                            // ActivateOnPickup set turns on a camera that is off; a pick-up while
                            // it is on does nothing; a put-down with DeactivateOnPutDown unset
                            // leaves it on.
                            if (e.IsPickedUp && settings.ActivateOnPickup && !cameraManager.IsActivated)
                            {
                                cameraManager.ActivateCamera();
                            }
                            else if (!e.IsPickedUp && settings.DeactivateOnPutDown && cameraManager.IsActivated)
                            {
                                cameraManager.DeactivateCamera();
                            }
                        }
                        catch (Exception ex)
                        {
                            AppLogHelper.Log(Log, this, AppLogEntryType.Warning, () => "Error switching camera " + cameraManager + ". Reason: " + ex);
                        }
                    }
                }
                // Called outside the lock, for every camera not skipped, even one that no client
                // holds.
                OnOperationStateChanged(cameraManager);
            }
        }

        /// <summary>
        /// Each activated camera that can focus and lists the command focuses on the pool. A listed
        /// item matches, ignoring case, either the mapped client command or the unit's own command
        /// name: "increment" matches both SavePictureReopenLiveStream and ShowNextPictureUp. The
        /// mapped command then goes to the clients holding cameras.
        /// </summary>
        private void VideoControlClientFootControllerUsed(object sender, FootControllerUsedEventArgs e)
        {
            AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Dental unit foot controller command: " + e.Command);
            var command = ToFootControllerCommand(e.Command);

            foreach (var cameraManager in CameraManagers.Values.ToArray())
            {
                var autoFocusable = cameraManager.CameraController as IFendenexAutoFocusable;
                if (autoFocusable != null && cameraManager.IsActivated
                    && cameraManager.AutoFocusCommands.Any(item => string.Equals(item, command.ToString(), StringComparison.OrdinalIgnoreCase) || string.Equals(item, e.Command.ToString(), StringComparison.OrdinalIgnoreCase)))
                {
                    ThreadPool.QueueUserWorkItem(state =>
                    {
                        try
                        {
                            autoFocusable.AdjustFocus();
                        }
                        catch (Exception ex)
                        {
                            AppLogHelper.Log(Log, this, AppLogEntryType.Warning, () => "Error focusing camera " + cameraManager + ". Reason: " + ex);
                        }
                    });
                }
            }

            // Sent for every command, including those mapped to Unknown.
            NotifyFootControllerPressed(new FootControllerPressedEventArgs(command));
        }

        /// <summary>
        /// Maps the dental unit's foot-controller commands to the ones the camera clients know:
        /// Increment saves the picture (next picture), Decrement toggles live and frozen video.
        /// </summary>
        private static FootControllerCommand ToFootControllerCommand(Evvovik.DentalUnitControl.Camera.FootControllerCommand command)
        {
            // The two "save" or "up" commands become Increment, the two "toggle" or "down"
            // commands become Decrement, and any other value becomes Unknown. Unknown commands are
            // still passed on.
            switch (command)
            {
                case Evvovik.DentalUnitControl.Camera.FootControllerCommand.SavePictureReopenLiveStream:
                case Evvovik.DentalUnitControl.Camera.FootControllerCommand.ShowNextPictureUp:
                    return FootControllerCommand.Increment;
                case Evvovik.DentalUnitControl.Camera.FootControllerCommand.ToggleLiveFreezedStream:
                case Evvovik.DentalUnitControl.Camera.FootControllerCommand.ShowNextPictureDown:
                    return FootControllerCommand.Decrement;
                default:
                    return FootControllerCommand.Unknown;
            }
        }

        /// <summary>
        /// Foot-controller commands go to the clients that hold a camera.
        /// </summary>
        internal void NotifyFootControllerPressed(FootControllerPressedEventArgs e)
        {
            // Holders are collected first, so each client the registry visits gets at most one
            // call, however many cameras it holds.
            var activeClientKeys = CameraManagers.Values.ToArray().Select(cameraManager => cameraManager.ActiveClientKey).Where(clientKey => clientKey != null).ToList();
            ClientRegistry.ForEach((client, callback) =>
            {
                if (activeClientKeys.Contains(client))
                {
                    AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Notify client " + client.Mask() + " of foot controller command " + e.Command);
                    callback.FootControllerPressed(e);
                }
            });
        }

        private void OnMountStateChanged(MountStateChangedEventArgs e)
        {
            // The handler is copied to a local, so a handler removed between the check and the
            // call is not called through null.
            var handler = MountStateChanged;
            if (handler != null)
            {
                // Passes on the manager's event with this environment as the sender.
                handler(this, e);
            }
        }

        /// <summary>
        /// Tells the management (through the event) and the client that holds the camera.
        /// </summary>
        private void OnOperationStateChanged(CameraManager cameraManager)
        {
            // A disconnected camera has no operation state; it is reported with its last pick-up
            // and with activated false.
            var operationState = cameraManager.OperationState ?? new OperationState(cameraManager.IsPickedUp, false);
            var e = new OperationStateChangedEventArgs(cameraManager.CameraDeviceId, operationState);
            var handler = OperationStateChanged;
            if (handler != null)
            {
                handler(cameraManager, e);
            }

            // Only the client at the head of the queue is called. If no client holds the camera,
            // only the listeners hear of it.
            var activeClientKey = cameraManager.ActiveClientKey;
            ClientRegistry.ForEach((client, callback) =>
            {
                if (client == activeClientKey)
                {
                    AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Notify client " + client.Mask() + " of changed operation state: " + operationState);
                    callback.OperationStateChanged(e);
                }
            });
        }

        /// <summary>
        /// A client that goes leaves the mount queues, so that the next one gets the camera.
        /// </summary>
        private void ClientUnregistered(object sender, ClientCallbackRegistrationEventArgs<ISivisionConnectCameraServiceCallback> e)
        {
            var clientKey = e.Item.ClientKey;
            // Raised under the registry's lock: the queues are changed on another thread, taking
            // the locks in the order of the service calls (managers, manager, registry).
            ThreadPool.QueueUserWorkItem(state =>
            {
                // Every camera is checked, so a client queued on several cameras is taken out of
                // each queue.
                lock (CameraManagers)
                {
                    foreach (var cameraManager in CameraManagers.Values)
                    {
                        lock (cameraManager)
                        {
                            // Checked first because Unmount throws for a client not in the queue;
                            // Unmount then reports NotMounted for it.
                            if (cameraManager.Clients.Contains(clientKey))
                            {
                                cameraManager.Unmount(clientKey);
                            }
                        }
                    }
                }
            });
        }
    }
}
