/*
 * Wraps a camera service client. It connects in the background, rebuilds its device list on each
 * Connected callback and hands that list to CameraListChangedEvent subscribers. It also turns
 * device callbacks into events on the shared EventAggregator. Operation-state changes and
 * Increment/Decrement foot-controller presses are forwarded as aggregator events, while
 * mount-state changes are only logged, with a follow-up query when a device reports Mounted.
 * SetCameraMountStates works in the other direction: on a new thread it compares each camera's
 * Enabled flag with the service's mount state and mounts or unmounts to match. The constructor
 * only wires handlers, so Connect must be called before anything reaches the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Evvovik.Api.Common.V1.CoreServices;
using Evvovik.Shared.SivisionConnect;
using Evvovik.Shared.Tools;
using Evvovik.SivisionConnect.Client;
using Evvovik.SivisionConnect.Client.Camera;
using Evvovik.SivisionConnect.Camera;

namespace Evvovik.SivisionConnect
{
    public class CameraClientModel
    {
        /// <summary>
        /// Pause after each mount or unmount request, so a batch of n cameras keeps one
        /// Synchronized call busy for at least n seconds.
        /// </summary>
        private const int MountDelayMs = 1000;
        private readonly EventAggregator _eventAggregator;
        private readonly SivisionConnectCameraClient _cameraClient;
        private readonly ILogger _logger;
        /// <summary>
        /// Device list from the latest Connected callback; null until the first one arrives, and
        /// every entry starts with Enabled false.
        /// </summary>
        private List<CameraModel> _currentCamList;

        /// <summary>
        /// Serializes the worker threads started by SetCameraMountStates, so two calls never mount
        /// or unmount at the same time.
        /// </summary>
        private readonly object _mountStatesLock = new object();
        /// <summary>
        /// Serializes the queued mount-state handlers among themselves; it is separate from
        /// _mountStatesLock, so the two kinds of work never wait on each other's lock.
        /// </summary>
        private readonly object _mountStateChangedLock = new object();

        public event EventHandler<CameraListChangedEventArgs> CameraListChangedEvent;

        #region Constructors

        public CameraClientModel(ILoggerFactory loggerFactory, EventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;

            // The client key is fixed, so every instance identifies itself to the service with the
            // same key. Handlers are attached here, before Connect can run, so the first Connected
            // callback is not missed.
            var cameraClient = new SivisionConnectCameraClient{ClientKey = new ClientKey(Guid.Parse("{9AA4E540-1535-4D90-A415-0274CD3C1E10}"), "Sidexis4")};
            cameraClient.Connected += Camera_ClientConnected;
            cameraClient.Disconnected += Camera_ClientDisconnected;
            cameraClient.Callback.MountStateChanged += Camera_DeviceMountStateChanged;
            cameraClient.Callback.OperationStateChanged += Camera_DeviceOperationStateChanged;
            cameraClient.Callback.FootControllerPressed += Camera_FootControllerPressed;
            _logger = loggerFactory.GetLogger("SivisionConnect");

            _cameraClient = cameraClient;
        }
        #endregion Constructors

        public void Connect()
        {
            // Connecting runs on a pool thread so the caller is not blocked; a failure is only
            // logged and is not retried here.
            ThreadPool.QueueUserWorkItem(state =>
                                             {
                                                 try
                                                 {
                                                     _cameraClient.Connect(true);
                                                 }
                                                 catch (Exception ex)
                                                 {
                                                     _logger.Error("Error connecting camera client: ", ex);
                                                 }
                                             });
        }

        #region Event handling

        private void Camera_ClientConnected(object sender, EventArgs e)
        {
            _logger.Debug("Connected. Port Number: " + _cameraClient.PortNumber);
          
            var cameras = _cameraClient.Synchronized(service => service.GetDeviceCollection());
            // Each device becomes a CameraModel with Enabled false, whatever its current mount
            // state.
            var currentCamList = cameras.Select(cam => new CameraModel(cam.Id, cam.Name, false)).ToList();
            if (currentCamList != _currentCamList)
            {
                // Subscribers get the new list before it is stored in _currentCamList, so
                // GetCameraList still returns the previous list while they run.
                OnCameraListChangedEvent(currentCamList);
            }
            _currentCamList = currentCamList;
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, and null before the first Connected
        /// callback.
        /// </summary>
        public List<CameraModel> GetCameraList()
        {
            return _currentCamList;
        }

        /// <summary>
        /// Only logs; the stored camera list is kept across a disconnect.
        /// </summary>
        private void Camera_ClientDisconnected(object sender, DisconnectedEventArgs e)
        {
            _logger.Debug("Disconnected. IsReconnecting=" + e.IsReconnecting);
        }

        private void Camera_DeviceMountStateChanged(object sender, MountStateChangedEventArgs e)
        {
            _logger.Debug("Mount state changed: " + e.MountState);

            // Handled on a pool thread so that this callback returns at once: the answer to the
            // service call below comes in on the thread that runs the callbacks (Mono's WCF).
            ThreadPool.QueueUserWorkItem(unused =>
            {
                try
                {
                    lock (_mountStateChangedLock)
                    {
                        // Only Mounted does anything: it queries the device's operation state and
                        // logs it. The other three states pass through with no action.
                        switch (e.MountState)
                        {
                            case MountState.Mounted:
                                OperationState operationState =
                                    _cameraClient.Synchronized(service => service.GetDeviceOperationState(e.DeviceId));
                                _logger.Debug("Operation state is: " + operationState);
                                break;
                            case MountState.Mounting:
                                break;
                            case MountState.Unmounted:
                                break;
                            case MountState.Unmounting:
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("Error in MountStateChanged handler: ", ex);
                }
            });
        }

        /// <summary>
        /// Runs on the callback thread and forwards the picked-up and activated flags, with the
        /// device id, as a DeviceOperationStateChangedEvent.
        /// </summary>
        private void Camera_DeviceOperationStateChanged(object sender, OperationStateChangedEventArgs e)
        {
            _logger.Debug("______________ Operation state changed: " + e.OperationState);

            _eventAggregator.RaiseEvent(new DeviceOperationStateChangedEvent(e.OperationState.IsPickedUp,
                                                                             e.OperationState.IsActivated, e.DeviceId));
        }


        private void Camera_FootControllerPressed(object sender, FootControllerPressedEventArgs e)
        {
            // Maps the camera-side command enum onto the shared one for Increment and Decrement.
            // Shutdown and Unknown are dropped, and any other value throws
            // ArgumentOutOfRangeException on the callback thread.
            switch (e.Command)
            {
                case Camera.FootControllerCommand.Decrement:
                    _eventAggregator.RaiseEvent(new FootControllerPressedEvent(Shared.SivisionConnect.FootControllerCommand.Decrement));
                    break;
                case Camera.FootControllerCommand.Increment:
                    _eventAggregator.RaiseEvent(new FootControllerPressedEvent(Shared.SivisionConnect.FootControllerCommand.Increment));
                    break;

                case Camera.FootControllerCommand.Shutdown:
                case Camera.FootControllerCommand.Unknown:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected virtual void OnCameraListChangedEvent(List<CameraModel> e)
        {
            // Copies the delegate first, so an unsubscribe between the null check and the call
            // cannot leave a null handler.
            var handler = CameraListChangedEvent;
            if (handler != null) handler(this, new CameraListChangedEventArgs(e));
        }

        #endregion



        /// <summary>
        /// Does nothing when the client is not connected or cams is null; otherwise a new thread
        /// does the work and the method returns at once. Because cams is enumerated later on that
        /// thread, its contents at that moment are what count.
        /// </summary>
        public void SetCameraMountStates(IEnumerable<CameraModel> cams)
        {
            if ((_cameraClient.State == ClientState.Connected) && (cams != null))
            {
                (new Thread(() =>
                                {
                                    lock (_mountStatesLock)
                                    {
                                        foreach (var camera in cams)
                                        {
                                            try
                                            {
                                                // Each camera is handled on its own: its current
                                                // mount state is read first, and any failure for
                                                // that camera is logged before the loop moves on.
                                                MountState state =
                                                    _cameraClient.Synchronized(service => service.GetMountState(camera.Id));
                                                // Example: Enabled true with Unmounting leads to a
                                                // mount, and Enabled false with Mounting leads to an
                                                // unmount. Enabled true with Mounted or Mounting,
                                                // and Enabled false with Unmounted or Unmounting,
                                                // leave the camera as it is.
                                                if (camera.Enabled)
                                                {
                                                    switch (state)
                                                    {
                                                        case MountState.Unmounted:
                                                        case MountState.Unmounting:
                                                            {
                                                                _logger.Debug("Mounting Camera: {0} | {1}.", camera.Id, camera.Name);
                                                                MountCameraDevice(camera);
                                                                break;
                                                            }
                                                    }
                                                }
                                                if (!camera.Enabled)
                                                {
                                                    switch (state)
                                                    {
                                                        case MountState.Mounted:
                                                        case MountState.Mounting:
                                                        {
                                                            _logger.Debug("Unmounting Camera: {0} | {1}.", camera.Id, camera.Name);
                                                            UnmountCameraDevice(camera);
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // Failures at this level are logged at Debug, unlike
                                                // the Error level used inside MountCameraDevice.
                                                _logger.Debug("Could not Set Camera MountState {0} | {1}. {2}", camera.Id,
                                                              camera.Name, ex);
                                            }
                                        }
                                    }
                                })).Start();
            }
        }

        /// <summary>
        /// Sends every mount request inside a single Synchronized call, sleeping MountDelayMs after
        /// each. A failing camera is logged and the remaining cameras still get their request.
        /// </summary>
        private void MountCameraDevice(params CameraModel[] cameras)
        {
            if (_cameraClient != null)
            {
                _cameraClient.Synchronized(
                    service =>
                    {
                        foreach (var camera in cameras)
                        {
                            try
                            {
                                service.MountDevice(camera.Id);
                                // The pause only follows a request that did not throw.
                                Thread.Sleep(MountDelayMs);
                            }
                            catch (Exception ex)
                            {
                                _logger.Error("Mount failed! {0} | {1}. {2}", camera.Id, camera.Name, ex);
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// Same shape as MountCameraDevice but calls UnmountDevice, with the same per-camera pause
        /// and error handling.
        /// </summary>
        private void UnmountCameraDevice(params CameraModel[] cameras)
        {
            if (_cameraClient != null)
            {
                _cameraClient.Synchronized(
                    service =>
                    {
                        foreach (var camera in cameras)
                        {
                            try
                            {
                                service.UnmountDevice(camera.Id);
                                Thread.Sleep(MountDelayMs);
                            }
                            catch (Exception ex)
                            {
                                _logger.Error("Unmount failed! {0} | {1}. {2}", camera.Id, camera.Name, ex);
                            }
                        }
                    });
            }
        }
    }
}
