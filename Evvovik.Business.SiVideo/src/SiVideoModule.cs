/*
 * Runs a live camera capture window hosted over the application's main window and turns the
 * captured frames into imported images. Startup needs three calls in order: RegisterComponents,
 * then WireComponents (which resolves the services and subscribes to events), then
 * ActivateComponents (which loads the video models and builds the temp folder name). Control then
 * comes in through the tray icon, bus events (VideoEvent, device state changes, foot controller
 * presses) and raw key and mouse messages. All of these lead to the same start, freeze, snap, stop
 * and OK paths. Those paths share the video form, the UI input lock and a 0/1 guard that keeps
 * starts and stops from overlapping.
 */
using Evvovik.Api.Common.V2;
using Evvovik.Api.Common.V2.Acquisition;
using Evvovik.Api.Common.V2.CoreServices;
using Evvovik.Api.Common.V2.DependencyResolution;
using Evvovik.Api.Common.V2.DomainModel;
using Evvovik.Api.Common.V2.Shell;
using Evvovik.Business.SiVideo.Presentation;
using Evvovik.Business.SiVideo.Resources.Properties;
using Evvovik.Business.SiVideo.Settings;
using Evvovik.Business.Siucom.Contracts;
using Evvovik.Shared.SivisionConnect;
using Evvovik.Shared.Tools;
using Evvovik.Video.Control;
using Evvovik.Video.DirectShow;
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using Evvovik.Api.Common.V2.MediaSession;
using Keys = System.Windows.Forms.Keys;
using Control = System.Windows.Forms.Control;

namespace Evvovik.Business.SiVideo
{
    public class SiVideoModule : IGenericClientStub
    {
        /// <summary>
        /// Compared with _activeCameraGuid in StopLiveVideo; while this camera is active, stopping
        /// does not auto-save a frozen frame.
        /// </summary>
        const string FendenexDigital = "45bba9a2-07ed-45ea-b4d7-d3f4602b6f8a";
        //--------------------------------------------------------------------
        private ILogger _logger;

        /// <summary>
        /// Source of _uiLock; each successful start path takes a lock from it.
        /// </summary>
        private IUserInputController _userInputController;
        private EventAggregator _eventAggregator;

        /// <summary>
        /// Created lazily by Init and kept for the module's lifetime; a null value means no camera
        /// has been requested yet, and IsActive and IsActiveAndLive then report false.
        /// </summary>
        private VideoHostForm _myVideoForm;
        private WhiteImageForm _myWhiteImageForm;
        /// <summary>
        /// Input lock held while a camera is shown; every start disposes any previous lock before
        /// taking a new one, and StopVideo and FatalErrorHandler release it.
        /// </summary>
        private IDisposable _uiLock;
        private IApplicationState _applicationState;
        private IRasterImageImporter _rasterImageImporter;

        private IViewService _viewService;

        private VideoConfigModel _videoConfigModel;
        private VideoOptionsModel _videoOptionsModel;

        private IMediaSessionGateway _mediaSessionGateway;

        /// <summary>
        /// Only the GUID start path sets this; the camera-object path leaves it empty, and every
        /// stop path resets it to empty.
        /// </summary>
        private string _activeCameraGuid;

        /// <summary>
        /// Reentrancy guard of 0 or 1, claimed with Interlocked.Exchange(…, 1) and released by
        /// exchanging back to 0. A caller that finds it already 1 returns without doing anything.
        /// </summary>
        private int _pendingCalls;
        /// <summary>
        /// Records that a device activation event started the video, so a repeated activation while
        /// not live clears the flag instead of starting again.
        /// </summary>
        private bool _videoActivatedViaDUCP;
        /// <summary>
        /// Built once in ActivateComponents and passed to the importer only when images are
        /// imported without a current patient.
        /// </summary>
        private string _uniqueTempFolderName;
        /// <summary>
        /// When true, TransferImageData imports nothing and StopLiveVideo does not auto-save a
        /// frozen frame; it is set for preview-mode starts and cleared by Hide.
        /// </summary>
        private bool _doNotSave;

        /// <summary>
        /// Every type is registered as a singleton, so the models resolved later in
        /// ActivateComponents are the same instances the views and view models get.
        /// </summary>
        public void RegisterComponents(IServiceRegistrar serviceRegistrar)
        {
            serviceRegistrar.RegisterType<TrayIconUserControl>().Singleton();
            serviceRegistrar.RegisterType<VideoConfigModel>().Singleton();
            serviceRegistrar.RegisterType<VideoConfigView>().Singleton();
            serviceRegistrar.RegisterType<VideoConfigViewModel>().Singleton();
            serviceRegistrar.RegisterType<VideoOptionsModel>().Singleton();
            serviceRegistrar.RegisterType<VideoOptionsView>().Singleton();
            serviceRegistrar.RegisterType<VideoOptionsViewModel>().Singleton();
        }

        /// <summary>
        /// Must run before ActivateComponents, which uses _viewService and _logger resolved here.
        /// </summary>
        public void WireComponents(IServiceLocator serviceLocator)
        {
            var _loggerFactory = serviceLocator.Resolve<ILoggerFactory>();
            _logger = _loggerFactory.GetLogger("SiVideoModule");

            _logger.Debug("### Wire SiVideoModule");

            _userInputController = serviceLocator.Resolve<IUserInputController>();
            _eventAggregator = serviceLocator.Resolve<EventAggregator>();
            _applicationState = serviceLocator.Resolve<IApplicationState>();
            _rasterImageImporter = serviceLocator.Resolve<IRasterImageImporter>();
            _viewService = serviceLocator.Resolve<IViewService>();
            _mediaSessionGateway = serviceLocator.Resolve<IMediaSessionGateway>();

            // Bus events can arrive on any thread, so each handler is marshalled to the
            // dispatcher. Device state changes use the blocking Invoke; the other two are queued
            // with BeginInvoke.
            _eventAggregator.RegisterFor<VideoEvent>(evt =>
                new DispatcherContext().BeginInvoke(() => OnVideoMessage(evt)));
            _eventAggregator.RegisterFor<DeviceOperationStateChangedEvent>(evt =>
                new DispatcherContext().Invoke(() => OnDeviceOperationStateChanged(evt)));
            _eventAggregator.RegisterFor<FootControllerPressedEvent>(evt =>
                new DispatcherContext().BeginInvoke(() => OnFootControllerPressed(evt)));

            // Hooks every message on the dispatcher thread before it is dispatched, so the key and
            // right-click shortcuts work whichever control has focus.
            ComponentDispatcher.ThreadPreprocessMessage += OnThreadPreprocessMessage;

            _activeCameraGuid = string.Empty;
            _logger.Debug("### End Wire SiVideoModule");
        }
        public void ActivateComponents(IServiceLocator serviceLocator)
        {
            // The tray icon's action is VideoTrayExecuteMethod, so clicking it opens the currently
            // selected camera.
            _viewService.RegisterTrayIcon(new TrayIconUserControl(), VideoTrayExecuteMethod);
            _videoConfigModel = serviceLocator.Resolve<VideoConfigModel>();
            _videoOptionsModel = serviceLocator.Resolve<VideoOptionsModel>();

            _videoConfigModel.Configure();
            _videoOptionsModel.Configure();

            // Queries WMI once here; the resulting folder name does not change for the rest of the
            // session.
            SetTempFolderName();

            _logger.Info("Loaded and activated.");
        }


        /// <summary>
        /// Reads the selected camera before Init creates the form; a null selection sends
        /// StartVideo to the configured-camera lookup.
        /// </summary>
        private void VideoTrayExecuteMethod()
        {
            var camera = _videoConfigModel.SelectedCamera;
            Init();
            StartVideo(camera);
        }

        #region Event handling

        /// <summary>
        /// Three cases decide the outcome. An activation while not live with the flag clear starts
        /// that device (its Guid in "D" format) and sets the flag. An activation while not live
        /// with the flag set only clears the flag, so the next activation starts again. A
        /// deactivation while live stops the stream and, if the options say so, runs OK to transfer
        /// and close.
        /// </summary>
        void OnDeviceOperationStateChanged(DeviceOperationStateChangedEvent payload)
        {
            try //exception may bring whole sidexis down
            {
                if (payload == null)
                {
                    _logger.Debug("Missing payload!");
                    return;
                }
                _logger.Debug("Received DeviceOperationStateChangedEvent: {0}:", payload.DeviceId);
                if (payload.IsActivated && !IsActiveAndLive() && !_videoActivatedViaDUCP)
                {
                    var camera = payload.DeviceId.ToString("D");
                    Init();
                    StartVideo(camera);
                    _videoActivatedViaDUCP = true;
                }
                else if (payload.IsActivated && !IsActiveAndLive() && _videoActivatedViaDUCP)
                {
                    //safeguard display state
                    _videoActivatedViaDUCP = false;
                }
                else if (!payload.IsActivated && IsActiveAndLive())
                {
                    StopLiveVideo();
                    _videoActivatedViaDUCP = false;
                    if (_videoOptionsModel.Options.ClosePluginImmediatly)
                        OK();
                }
            }
            catch (Exception e)
            {
                _logger.Error("OnDeviceOperationStateChanged exception.", e);
            }
        }

        /// <summary>
        /// The foot controller snap behaves like Ctrl+S: it saves the current frame and resumes if
        /// frozen. Pause/run toggles the freeze. Any other command is only logged.
        /// </summary>
        private void OnFootControllerPressed(FootControllerPressedEvent payload)
        {
            try
            {
                if (payload == null)
                    return;
                var command = payload.Command;
                switch (command)
                {
                    case FootControllerCommand.SnapSaveCommand:
                        SnapBitmapSource(true);
                        break;
                    case FootControllerCommand.PauseRunCommand:
                        PauseRun();
                        break;
                    default:
                        _logger.Error(string.Format("Received unknown SivisionConnect command {0}", command.ToString()));
                        break;
                }
            }
            catch (Exception e)
            {
                _logger.Error("OnFootControllerPressed exception.", e);
            }
        }

        /// <summary>
        /// MessageParams[0] holds the operation name and [2] the camera Guid string. Each name is
        /// matched independently with ordinal comparison, and an unmatched name does nothing.
        /// </summary>
        void OnVideoMessage(VideoEvent msg)
        {
            try //exception may bring whole sidexis down
            {
                var opId = msg.MessageParams[0];
                var guidCamera = msg.MessageParams[2];
                _logger.Debug("Received: {0}:", opId);

                if (string.CompareOrdinal(opId, "CAMERA ON") == 0)
                {
                    Init();
                    // A camera object sent with the event is preferred; otherwise the Guid string
                    // path is used, which also records _activeCameraGuid.
                    if (msg.Camera != null)
                        StartVideo((Camera)msg.Camera);
                    else
                        StartVideo(guidCamera);
                    // Preview mode suppresses saving for this session: neither the stop auto-save
                    // nor the transfer in OK imports anything until Hide clears the flag.
                    if (msg.Mode == VideoEvent.OperationMode.Preview)
                    {
                        _doNotSave = true;
                    }
                }

                if (string.CompareOrdinal(opId, "CAMERA OFF") == 0)
                {
                    StopLiveVideo();
                    if (_videoOptionsModel.Options.ClosePluginImmediatly)
                        OK();
                }
                if (string.CompareOrdinal(opId, "CAMERA FREEZE") == 0)
                {
                    PauseRun();
                }
                if (string.CompareOrdinal(opId, "CAMERA SAVE") == 0)
                {
                    SnapBitmapSource(true);
                }
                // Init is needed here because the white image form is created together with the
                // video form.
                if (string.CompareOrdinal(opId, "BOF WHITE") == 0)
                {
                    Init();
                    ShowHideWhiteImage();
                }

            }
            catch (Exception e)
            {
                _logger.Error("OnVideoMessage exception.", e);
            }
        }

        /// <summary>
        /// Does nothing unless the video form is visible. While live, Return goes through OK and
        /// toggles the freeze rather than closing. When not live, Return stops, transfers and
        /// hides, and navigation keys go to the form.
        /// </summary>
        private void OnThreadPreprocessMessage(ref MSG msg, ref bool handled)
        {
            if (IsActive())
            {
                if (msg.message == 257) // WM_KEYUP
                {
                    // Ctrl+S required special treatment !!!
                    // Of cause Enter key is the best candidate for saving a storyboard image (documented)
                    // But sometimes some other control from Sidexis core is active...
                    // In this cases Enter is overwritten by more global standard actions (print, etc.)
                    // To overcome new input characteristics "Ctrl+S" is used as function key !!!
                    var key = (Keys)(int)msg.wParam | Control.ModifierKeys;

                    if (IsActiveAndLive())
                    {
                        switch (key)
                        {
                            case Keys.Return:
                                OK();
                                break;
                            case Keys.Escape:
                                {
                                    StopLiveVideo();
                                    if (_videoOptionsModel.Options.ClosePluginImmediatly)
                                        OK();
                                }
                                break;
                        }
                        if (key == (Keys.S | Keys.Control))
                        {
                            SnapBitmapSource(true);
                        }
                    }
                    else
                    {
                        switch (key)
                        {
                            case Keys.Return:
                                OK();
                                break;
                            case Keys.Escape:
                                Escape();
                                break;
                            case Keys.Up:
                            case Keys.Down:
                            case Keys.X:
                            case Keys.A | Keys.Control:
                            case Keys.D | Keys.Control:
                                {
                                    _myVideoForm.HandleKeyboardMessage(key);
                                    break;
                                }
                            default:
                                break;
                        }
                    }
                }

                // A right mouse button release anywhere while the form is visible opens the camera
                // configuration dialog.
                if (msg.message == 517) // WM_RBUTTONUP
                {
                    ShowVideoConfiguration();
                }
            }
        }

        /// <summary>
        /// Handles keys the video form reports itself. Return passes ignoreLiveVideoMode, so OK
        /// stops and transfers even while live instead of toggling the freeze.
        /// </summary>
        private void HandleVideoFormEvents(object sender, Keys keys)
        {
            switch (keys)
            {
                case Keys.Return:
                    OK(true);
                    break;
                case Keys.Escape:
                    Escape();
                    break;
                case Keys.Up:
                case Keys.Down:
                case Keys.X:
                case Keys.A | Keys.Control:
                    _myVideoForm.HandleKeyboardMessage(keys);
                    break;
            }
        }
        #endregion Event handling

        #region Camera handling
        /// <summary>
        /// Checks only whether the camera control is running, not whether the form is visible.
        /// </summary>
        private bool IsActiveAndLive()
        {
            if (_myVideoForm == null)
                return false;
            if (!_myVideoForm.userControlCam.IsRunning())
                return false;
            return true;
        }

        private bool IsActive()
        {
            if (_myVideoForm == null)
                return false;
            if (!_myVideoForm.Visible)
                return false;
            return true;
        }
        /// <summary>
        /// Safe to call repeatedly; the form, its event hooks and the white image form are created
        /// only on the first call, owned by the application's main window.
        /// </summary>
        private void Init()
        {
            if (_myVideoForm == null)
            {
                WindowsFormsHost.EnableWindowsFormsInterop();
                var sidexis = Application.Current.MainWindow;
                _myVideoForm = new VideoHostForm(_logger, sidexis) { OptionsModel = _videoOptionsModel };
                _myVideoForm.userControlCam.DoFatalError += FatalErrorHandler;
                _myVideoForm.OnButtonPressed += HandleVideoFormEvents;

                // The Show/Hide pair runs once at creation, before the form is maximized, so later
                // Toggle calls act on a form that has already been displayed.
                _myWhiteImageForm = new WhiteImageForm { InitMaximized = true, Visible = false }; // white image form shows on screen once, sometimes at wrong position
                _myWhiteImageForm.Show();
                _myWhiteImageForm.Hide();
                _myWhiteImageForm.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            }
        }

        /// <summary>
        /// Show separate form (!on top of Sidexis window!)
        /// </summary>
        private void Show()
        {
            // Skips Show when already visible but always activates, so a repeated start brings an
            // existing form to the front.
            if(!_myVideoForm.Visible)
                _myVideoForm.Show();
            _myVideoForm.Activate();
            _myVideoForm.Text = "SidexisVideoPlugin";
        }
        /// <summary>
        /// Hide separate form
        /// </summary>
        private void Hide()
        {
            // Stops capture before hiding and clears _doNotSave, so preview suppression lasts only
            // until the form is hidden.
            if (_myVideoForm == null)
            {
                _logger.Debug("Nothing to hide.");
                return;
            }
            StopVideo();
            _myVideoForm.Hide();
            _doNotSave = false;
            _myVideoForm.Text = "SidexisVideoPlugin offline";
        }
        /// <summary>
        /// Starts video overlay for the corresponding camera.
        /// </summary>
        private void StartVideo(Camera camera)
        {
            _logger.Debug("StartVideo via camera definition");

            // If another start or stop holds the guard, this call returns without starting
            // anything.
            if (Interlocked.Exchange(ref _pendingCalls, 1) != 0)
                return;
            if (IsActiveAndLive())
            {
                Interlocked.Exchange(ref _pendingCalls, 0);
                return;
            }
            if (camera == null)
            {
                // A null camera falls back to the last configured device; the lookup shows its own
                // message when that fails.
                camera = CheckIfLastConfiguredCameraIsReconnectedWithErrorDisplay();
            }
            if (camera == null)
            {
                Interlocked.Exchange(ref _pendingCalls, 0);
                return;
            }
            if (CameraNotConfiguredYet(camera))
            {
                // A camera with zero preview width or height is treated as unconfigured and is not
                // started.
                Utils.ShowConfirmMessage(Resources.Properties.Resources.ERR_CameraNotConfigured);
                Interlocked.Exchange(ref _pendingCalls, 0);
                return;
            }

            Show();
            if (_uiLock != null)
            {
                _uiLock.Dispose();
                _uiLock = null;
            }
            // The previous lock is disposed first, so at most one input lock is held by the module
            // at a time.
            _uiLock = _userInputController.Lock();
            if (camera != null && _myVideoForm.StartVideo(camera))
            {

                var evt = new VideoEvent { Camera = camera };
                evt.MessageParams[0] = "CAPTURE STARTED";
                _eventAggregator.RaiseEvent(evt);
                _logger.Debug("...started.");
                Interlocked.Exchange(ref _pendingCalls, 0);
            }
            else
            {
                // The guard is released before Hide because Hide calls StopVideo, which must claim
                // the guard itself; in the other order StopVideo would return early and leave the
                // lock held.
                Interlocked.Exchange(ref _pendingCalls, 0);
                Hide();
            }
        }

        private bool CameraNotConfiguredYet(Camera camera)
        {
            return camera == null || camera.PreviewWidth == 0 || camera.PreviewHeight == 0;
        }

        /// <summary>
        /// Refreshes the device list, then shows one of three messages and returns null when there
        /// is no device at all, no configured device, or the configured device's Name is missing
        /// from the refreshed list. Otherwise it makes the configured camera the selected one and
        /// returns it.
        /// </summary>
        private Camera CheckIfLastConfiguredCameraIsReconnectedWithErrorDisplay()
        {
            _videoConfigModel.RetrieveCaptureDevices();
            if (_videoConfigModel.ConfiguredCamera == null && !_videoConfigModel.AvailableCameras.Any())
            {
                Utils.ShowConfirmMessage(Resources.Properties.Resources.ERR_NoCameraAtAll);
                return null;
            }
            if (_videoConfigModel.ConfiguredCamera == null && _videoConfigModel.AvailableCameras.Any())
            {
                Utils.ShowConfirmMessage(Resources.Properties.Resources.ERR_InitialDeviceConfigurationMissing);
                return null;
            }
            if (!_videoConfigModel.AvailableCameras.Any(cam => cam.Name == _videoConfigModel.ConfiguredCamera.Name))
            {
                Utils.ShowConfirmMessage(string.Format(Resources.Properties.Resources.ERR_DeviceNotConnected, _videoConfigModel.ConfiguredCamera.Name));
                return null;
            }
            _videoConfigModel.SelectedCamera = _videoConfigModel.ConfiguredCamera;
            return _videoConfigModel.ConfiguredCamera;
        }


        /// <summary>
        /// Starts video overlay for the corresponding camera.
        /// </summary>
        private void StartVideo(string guidCamera)
        {
            _logger.Debug("StartVideo via guid");

            // An all-zero or empty Guid means "no specific camera", so the selected camera object
            // is used instead and this method returns without touching the guard.
            if (guidCamera == ("00000000-0000-0000-0000-000000000000") || guidCamera == string.Empty)
            {
                var camera = _videoConfigModel.SelectedCamera;
                if (camera != null)
                {
                    Show();
                    StartVideo(camera);
                    return;
                }
            }

            // If the selected camera is null the code falls through and tries to start with the
            // empty or zero Guid string itself.
            if (Interlocked.Exchange(ref _pendingCalls, 1) != 0)
                return;

            if (IsActiveAndLive())
            {
                _logger.Debug(string.Format("Start video (camera:{0}), system already running!", guidCamera));
                Interlocked.Exchange(ref _pendingCalls, 0);
                return;
            }

            Show();
            if (_uiLock != null)
            {
                _uiLock.Dispose();
                _uiLock = null;
            }
            _uiLock = _userInputController.Lock();

            _logger.Debug(string.Format("Start video (camera:{0})", guidCamera));
            if (_myVideoForm.StartVideo(guidCamera))
            {
                // Remembered only on success, so StopLiveVideo can compare it against
                // FendenexDigital.
                _activeCameraGuid = guidCamera;

                var evt = new VideoEvent();
                evt.MessageParams[0] = "CAPTURE STARTED";
                _eventAggregator.RaiseEvent(evt);
                _logger.Debug("...started.");
                Interlocked.Exchange(ref _pendingCalls, 0);
            }
            else
            {
                // Released before Hide for the same reason as in the camera-object overload: Hide
                // runs StopVideo, which needs the guard.
                Interlocked.Exchange(ref _pendingCalls, 0);
                Hide();
            }
        }

        /// <summary>
        /// Stops video overlay for the corresponding.
        /// </summary>
        private void StopVideo()
        {
            _logger.Debug("Stopping video overlay...");

            // The input lock is released only after the guard is won, so a stop that arrives
            // during a start leaves the lock as it is.
            if (Interlocked.Exchange(ref _pendingCalls, 1) != 0)
                return;
            if (_uiLock != null)
            {
                _uiLock.Dispose();
                _uiLock = null;
            }
            if (_myVideoForm == null)
            {
                Interlocked.Exchange(ref _pendingCalls, 0);
                return;
            }
            _myVideoForm.StopVideo();
            _activeCameraGuid = string.Empty;

            var evt = new VideoEvent();
            evt.MessageParams[0] = "CAPTURE CLOSED";
            _eventAggregator.RaiseEvent(evt);
            _logger.Debug("...Video stopped.");
            Interlocked.Exchange(ref _pendingCalls, 0);

            // Runs after the guard is released. It re-activates the main window and the form only
            // if the form is still visible.
            OnEventReceived();
            return;
        }

        private void StopLiveVideo()
        {
            // A frozen frame is saved automatically on stop unless saving is suppressed or the
            // active camera is the FendenexDigital device. _activeCameraGuid is only set by the
            // GUID start path, so cameras started by definition are compared as an empty string.
            if (_myVideoForm.userControlCam.IsPaused() && !_doNotSave && _activeCameraGuid.CompareTo(FendenexDigital) != 0)
            {
                SnapBitmapSource(false);
            }
            // Only the overlay is stopped here; the capture itself is stopped when Hide calls
            // StopVideo.
            _myVideoForm.userControlCam.StopVideoOverlay();
            _activeCameraGuid = string.Empty;

            var evt = new VideoEvent();
            evt.MessageParams[0] = "LIVESTREAM CLOSED";
            _eventAggregator.RaiseEvent(evt);
            if (! _myVideoForm.EndOfLiveVideo())// try to end maximazied and multi cam views
                Hide(); //hide if we are not in a storybook
        }

        /// <summary>
        /// Does nothing unless the camera is running; each call toggles between frozen and live.
        /// </summary>
        private void PauseRun()
        {
            if (!IsActiveAndLive())
            {
                return;
            }
            OnEventReceived();
            _logger.Debug("...pause/run");
            _myVideoForm.userControlCam.PauseRun();

        }

        /// <summary>
        /// Saves the current frame into the form's captured images. With doUnfreeze true, a frozen
        /// stream is resumed afterwards; the auto-save on stop passes false so the stream stays as
        /// it is.
        /// </summary>
        private void SnapBitmapSource(bool doUnfreeze)
        {
            if (!IsActiveAndLive())
            {
                return;
            }
            OnEventReceived();
            _logger.Debug("...save.");
            _myVideoForm.SaveSingleVideoImage();
            if (doUnfreeze && _myVideoForm.userControlCam.IsPaused())
                PauseRun();
        }


        private void ShowHideWhiteImage()
        {
            if (_myWhiteImageForm != null)
            {
                _myWhiteImageForm.Toggle();
            }
        }


        private void ShowVideoConfiguration()
        {
            if (_myVideoForm != null)
                _myVideoForm.userControlCam.ShowVideoConfig();
        }


        /// <summary>
        /// A visible white image takes precedence: the first Escape only hides it, and a second
        /// Escape hides the video form.
        /// </summary>
        private void Escape()
        {
            _logger.Debug("Keyb:esc received.");
            if (_myWhiteImageForm.Visible)
            {
                _myWhiteImageForm.Toggle();
                return;
            }
            Hide();
        }

        /// <summary>
        /// While live and not forced, OK only toggles the freeze. Otherwise it stops the stream
        /// without auto-saving the frozen frame, hands any captured images to TransferImageData and
        /// hides.
        /// </summary>
        private void OK(bool ignoreLiveVideoMode = false)
        {
            _logger.Debug("Keyb:ok received.");
            if (IsActiveAndLive() && !ignoreLiveVideoMode)
            {
                PauseRun();
                return;
            }
            // If the captured images were saved by an auto-save in StopLiveVideo, this call avoids
            // adding the frozen frame a second time before the transfer.
            StopLiveVideoIgnorePausedImage();
            if (_myVideoForm.HasCapturedVideoImages())
                TransferImageData();
            // TransferImageData checks _doNotSave before its first await, so the flag is read
            // before this Hide clears it.
            Hide();
        }
        /// <summary>
        /// Forces _doNotSave to true only for the duration of StopLiveVideo and then restores it,
        /// so the later transfer still sees the session's real preview setting.
        /// </summary>
        private void StopLiveVideoIgnorePausedImage()
        {
            var doNotSave = _doNotSave;
            _doNotSave = true;
            StopLiveVideo();
            _doNotSave = doNotSave;
        }

        /// <summary>
        /// An async void method runs up to its first await before returning to OK. Exceptions from
        /// the import calls are caught and logged here because no caller can observe them.
        /// </summary>
        private async void TransferImageData()
        {
            try
            {
                if (_doNotSave)
                    return;
                var bitmapSources = _myVideoForm.GetCapturedVideoImages();
                if (!bitmapSources.Any())
                    return;
                // With no current patient the images go to the patient-less importer, together
                // with the temp folder name; no error message is shown in that case.
                var patient = GetActivePatient(showError: false);
                if (patient == null)
                {
                    ImportImageData(bitmapSources);
                    return;
                }
                await SaveImagedataToWorkspace(bitmapSources, patient.Guid);
            }
            catch (Exception e)
            {
                _logger.Error("Cannot transfer capured video image data to SIDEXIS", e);
            }
        }

        private void ImportImageData(System.Collections.Generic.List<System.Windows.Media.Imaging.BitmapSource> bitmapSources)
        {
            _rasterImageImporter.ImportWithoutSelectedPatient(bitmapSources, RasterImageTypes.Image2D_Intraoral, _myVideoForm.userControlCam.CaptureDeviceName, _uniqueTempFolderName);
        }

        /// <summary>
        /// The first image is imported at once, and its import is what leads to a workspace being
        /// opened. The rest wait for a workspace: with three images, one is imported, then up to 15
        /// seconds pass waiting, then two more.
        /// </summary>
        private async Task SaveImagedataToWorkspace(System.Collections.Generic.List<System.Windows.Media.Imaging.BitmapSource> bitmapSources, Guid patientGuid)
        {
            if ((!bitmapSources.Any()))
            {
                return;
            }
            _rasterImageImporter.Import(bitmapSources[0], RasterImageTypes.Image2D_Intraoral, _myVideoForm.userControlCam.CaptureDeviceName, patientGuid, true, true);
            if (bitmapSources.Count == 1)
                return;
            // A timeout leaves the images after the first one unimported and only logs an error.
            if  (! await WaitUntilWorkspaceIsOpened())
            {
                _logger.Error("Cannot transfer waiting capured video image data to SIDEXIS due to lightdesk creation timeout");
                return;
            }
            foreach (var next in bitmapSources.Skip(1))
            {
                _rasterImageImporter.Import(next, RasterImageTypes.Image2D_Intraoral, _myVideoForm.userControlCam.CaptureDeviceName, patientGuid, true, true);
            }
        }

        private bool HasWorkspaceOpened()
        {
            // A missing session snapshot counts the same as a session with no examination
            // workspaces.
            var session = _mediaSessionGateway.TryGetSessionSnapshot();
            if (session != null && session.ExaminationWorkspaces.Count > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Runs the check with a 15-second limit on a thread pool thread, so the UI thread is not
        /// blocked while waiting.
        /// </summary>
        private async Task<bool> WaitUntilWorkspaceIsOpened()
        {
            return await Task.Run(
                () => Utils.RetryUntilSuccessOrTimeout(
                    HasWorkspaceOpened, new TimeSpan(0, 0, 15)));
        }

        /// <summary>
        /// Returns null when no patient is current, showing the patient-required message only when
        /// showError is true.
        /// </summary>
        private IPatientSummary GetActivePatient(bool showError)
        {
            var currentPatient = _applicationState.TryGetCurrentPatient();

            if (currentPatient != null)
                return currentPatient;

            if (showError)
                Utils.ShowConfirmMessage(Resources.Properties.Resources.Patient_required);
            return null;
        }

        /// <summary>
        /// The main window is activated before the form so that the form ends up in front of it.
        /// </summary>
        private void OnEventReceived()
        {
            if (_myVideoForm.Visible)
            {
                _myVideoForm.ActivateSidexis();
                _myVideoForm.Activate();
            }
        }

        /// <summary>
        /// Does not touch _pendingCalls, so it also runs while a start or stop holds the guard. It
        /// always releases the input lock, but stops and hides the form only if the camera is still
        /// running.
        /// </summary>
        private void FatalErrorHandler()
        {
            if (_uiLock != null)
            {
                _uiLock.Dispose();
                _uiLock = null;
            }
            if (_myVideoForm == null)
                return;
            if (!_myVideoForm.userControlCam.IsRunning())
                return;
            _myVideoForm.StopVideo();
            _activeCameraGuid = string.Empty;
            _logger.Debug("...Video stopped due to fatal error.");
            var videoEvent = new VideoEvent();
            videoEvent.MessageParams[0] = "CAPTURE CLOSED";
            _eventAggregator.RaiseEvent(videoEvent);
            _myVideoForm.HideThreadsafe();
        }

        /// <summary>
        /// Uses the MAC address of the first IP-enabled adapter WMI returns, with colons removed;
        /// for example "00:1A:2B:3C:4D:5E" gives "SivideoTemp_001A2B3C4D5E". With no such adapter
        /// the name is just "SivideoTemp_".
        /// </summary>
        private void SetTempFolderName()
        {
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = mc.GetInstances();
            string fetchedMacAddress = string.Empty;
            foreach (ManagementObject mo in moc)
            {
                if (fetchedMacAddress == string.Empty && (bool)mo["IPEnabled"] == true)
                {
                    fetchedMacAddress = mo["MacAddress"].ToString();
                }
                // Every management object is disposed, including ones after the first match.
                mo.Dispose();
            }
            fetchedMacAddress = fetchedMacAddress.Replace(":", "");
            _uniqueTempFolderName = "SivideoTemp_" + fetchedMacAddress;
        }
        #endregion
    }
}
