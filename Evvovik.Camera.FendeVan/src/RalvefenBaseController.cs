/*
 * Drives a USB HID camera through a command protocol that allows one request at a time, and
 * exposes the results through several camera interfaces. Each public command builds an output
 * report and calls AwaitResponse, which writes the report and blocks until OnInputReportReceived
 * calls FinishResponse with the matching ControllerTaskState. OnInputReportReceived gets each
 * reply already parsed by CreateInputReport. Every reply also carries the camera's state bits,
 * which update OperationState and, through queued work items, raise the state and usage events
 * once the pending request has finished. After a connection, Initialize waits a delay, then
 * queries status, versions, lens position and serial before marking the controller initialized;
 * events stay suppressed until then.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading;
using Evvovik.Diagnostics;
using Evvovik.IO.Usb.Hid;
using IFendenexDeviceAttributes = Evvovik.Camera.OpenInterface.Control.IFendenexDeviceAttributes;
using IFendenexFirmwareUpdate = Evvovik.Camera.OpenInterface.Control.IFendenexFirmwareUpdate;
using IFendenexManualActivation = Evvovik.Camera.OpenInterface.Control.IFendenexManualActivation;
using IFendenexSignalsUsage = Evvovik.Camera.OpenInterface.Control.IFendenexSignalsUsage;
using IFendenexStillImage = Evvovik.Camera.OpenInterface.Control.IFendenexStillImage;
using IFendenexAutoActivationControl = Evvovik.Camera.OpenInterface.Control.IFendenexAutoActivationControl;
using IFendenexControlDevice = Evvovik.Camera.OpenInterface.Control.IFendenexControlDevice;
using ConnectionStateChangedEventArgs = Evvovik.Camera.OpenInterface.Control.ConnectionStateChangedEventArgs;
using OperationStateChangedEventArgs = Evvovik.Camera.OpenInterface.Control.OperationStateChangedEventArgs;
using UsageChangedEventArgs = Evvovik.Camera.OpenInterface.Control.UsageChangedEventArgs;

using Evvovik.Camera.FendeVan.NativeControl;
using Evvovik.Camera.FendeVan.NativeControl.ProtocolReports;

#endregion

namespace Evvovik.Camera.FendeVan
{
	using Version = System.Version;
	/// <summary>
	/// Base for the concrete camera models, which supply ModelName and DeviceId. All device traffic
	/// and interface members are built here on top of HumanInterfaceDevice.
	/// </summary>
	public abstract class RalvefenBaseController : HumanInterfaceDevice,
		IFendenexControlDevice, IFendenexDeviceAttributes, IFendenexManualActivation, IFendenexSignalsUsage, IFendenexStillImage, IFendenexAutoActivationControl, IFendenexFirmwareUpdate
	{
		private static readonly IAppLog Log = AppLogManager.GetLogger(typeof (FendeVanController));
		/// <summary>
		/// True for OS version 6.2 and above: 6.2 or 10.0 gives true, 6.1 gives false. It feeds
		/// only the firmware-update decision and a log line.
		/// </summary>
		public static readonly bool IsWin8OrHigher = System.Environment.OSVersion.Version.Major > 6 || (System.Environment.OSVersion.Version.Major == 6 && System.Environment.OSVersion.Version.Minor >= 2);


		/// <summary>
		/// Tracks which command is waiting for its reply. Nop means nothing is pending; each
		/// Requested value names the command in flight, and its TimeOut counterpart is the same
		/// value plus 16.
		/// </summary>
		protected internal enum ControllerTaskState
		{
			Nop = 0,

			GetHidVersionRequested = 1,
			GetCamVersionsRequested = 2,
			StartAutoFocusRequested = 3,
			SetLensPosRequested = 4,
			GetLensPosRequested = 5,
			GetStillImageRequested = 6,
			SetLedRequested = 7,
			GetStatusRequested = 8,
			SetWhiteBalanceRequested = 9,
			SetImageMirrorRequested = 10,
			SetCameraActiveRequested = 11,
			SetReedContactActiveRequested = 12,
			SetButtonActiveRequested = 13,
			GetSerialRequested = 14,
			ActivateBootloaderRequested = 15,
			SetFocusFrameRequested = 16,

			/// <summary>
			/// The +16 offset keeps every timeout value apart from the request values 1 to 16, e.g.
			/// GetStatusRequested 8 becomes GetStatusTimeOut 24. A reply that arrives after the
			/// timeout therefore no longer matches in FinishResponse.
			/// </summary>
			GetHidVersionTimeOut = GetHidVersionRequested + 16,
			GetCamVersionsTimeOut = GetCamVersionsRequested + 16,
			StartAutoFocusTimeOut = StartAutoFocusRequested + 16,
			SetLensPosTimeOut = SetLensPosRequested + 16,
			GetLensPosTimeOut = GetLensPosRequested + 16,
			GetStillImageTimeOut = GetStillImageRequested + 16,
			SetLedTimeOut = SetLedRequested + 16,
			GetStatusTimeOut = GetStatusRequested + 16,
			SetWhiteBalanceTimeOut = SetWhiteBalanceRequested + 16,
			SetImageMirrorTimeOut = SetImageMirrorRequested + 16,
			SetCameraActiveTimeOut = SetCameraActiveRequested + 16,
			SetReedContactActiveTimeOut = SetReedContactActiveRequested + 16,
			SetButtonActiveTimeOut = SetButtonActiveRequested + 16,
			GetSerialTimeOut = GetSerialRequested + 16,
			ActivateBootloaderTimeout = ActivateBootloaderRequested + 16,
			SetFocusFrameTimeout = SetFocusFrameRequested + 16,
		}

		/// <summary>
		/// Supplied by each model. DeviceId must parse as a Guid for IFendenexDeviceAttributes.Id.
		/// </summary>
		protected abstract string ModelName { get; }
		protected abstract string DeviceId { get; }

		protected internal RalvefenBaseController() : this(null)
		{
		}

		protected internal RalvefenBaseController(NameValueCollection settings) : this(settings, null, null)
		{
		}

		/// <summary>
		/// Creates the synchronisation objects, delay and timeouts before subscribing events and
		/// starting the connection, so any early callback finds them in place.
		/// </summary>
		protected internal RalvefenBaseController(NameValueCollection settings, EventHandler connected, string deviceName)
		{
			_requestLock = new object();
			_responseFinishedEvent = new AutoResetEvent(false);
			_taskStateEvent = new AutoResetEvent(false);

			// The "initializeDelay" setting is read in milliseconds and defaults to 5000 ms.
			// CurrentInitializeDelay starts at the same value and is what Initialize actually
			// waits.
			InitializeDelay = TimeSpan.FromMilliseconds(GetSettingsValue(settings, "initializeDelay", 5000U));
			CurrentInitializeDelay = InitializeDelay;

			// Only the Nop entry and white balance are listed. AwaitResponse falls back to the Nop
			// entry, so every other command waits 2 s and white balance waits 4 s.
			ResponseTimeouts = new Dictionary<ControllerTaskState, TimeSpan>
			{
				{ ControllerTaskState.Nop, TimeSpan.FromSeconds(2) },
				{ ControllerTaskState.SetWhiteBalanceRequested, TimeSpan.FromSeconds(4) },
			};

			AutoConnect = true;
			if (connected != null) {
				Connected += connected;
			}

			// These handlers turn the base connect and disconnect events into
			// ConnectionStateChanged for interface consumers, but only while initialized.
			Connected += FendeVanController_Connected;
			Disconnected += FendeVanController_Disconnected;

			// Placeholder values until the device answers. OperationState 0 is a value here, not
			// null, so bit tests see all flags clear.
			OperationState = 0;
			SerialAttributes = new SerialAttributes(0, 0, 0);
			ProtocolVersion = new Version();
			VersionAttributes = new VersionAttributes(new Version(), new Version(), 0);

			if (!string.IsNullOrEmpty(deviceName)) {
				DeviceName = deviceName;
			}

			// Connect runs in a queued work item, so the constructor returns without waiting on
			// the device; a failure there is only logged as a warning.
			QueueUserWorkItem(state => {
				try {
					Connect();
				} catch (Exception ex) {
					Log.WriteEntry(this, AppLogEntryType.Warning, "Could not connect to device. Reason: " + ex);
				}
			}, state => Log.WriteEntry(this, AppLogEntryType.Error, "Error queueing background operation."), null, 10, 10);
		}

		/// <summary>
		/// Returns defaultValue when settings is null, the key is missing or conversion throws; for
		/// example initializeDelay "abc" logs a warning and yields 5000. It uses the type's
		/// TypeDescriptor converter, else Convert.ChangeType.
		/// </summary>
		private T GetSettingsValue<T>(NameValueCollection settings, string name, T defaultValue = default(T))
		{
			if (settings == null || settings[name] == null) {
				return defaultValue;
			}
			try {
				//ReSharper disable ConvertToLambdaExpression
				var converter = TypeDescriptor.GetConverter(typeof(T));
				return (converter != null)
					? (T)converter.ConvertFrom(settings[name])
					: (T)Convert.ChangeType(settings[name], typeof(T));
				//ReSharper restore ConvertToLambdaExpression
			} catch {
				Log.WriteEntry(this, AppLogEntryType.Warning, "Error reading setting " + name + ". Using default: " + defaultValue);
				return defaultValue;
			}
		}

		/// <summary>
		/// Serialises all requests and initialization. Monitor locks are reentrant, so Initialize
		/// can call the request methods while holding it.
		/// </summary>
		private object _requestLock;
		private CameraOperationState? _operationState;

		private void FendeVanController_Disconnected(object sender, EventArgs e)
		{
			// OnDisconnected calls the base before clearing IsInitialized, so this check still
			// sees true when a previously initialized device drops.
			if (!IsInitialized) {
				return; // we already generated an event, or connection was too close and we never initialized...
			}

			var connectionStateChangedEvent = IFendenexControlDevice_ConnectionStateChanged;
			if (connectionStateChangedEvent != null) {
				connectionStateChangedEvent(this, new ConnectionStateChangedEventArgs(false));
			}
		}

		private void FendeVanController_Connected(object sender, EventArgs e)
		{
			// OnConnected runs Initialize before the base raises Connected, so this check passes
			// only after a successful initialization.
			if (!IsInitialized) {
				return; // we already generated an event, or connection was too close and we never initialized...
			}

			var connectionStateChangedEvent = IFendenexControlDevice_ConnectionStateChanged;
			if (connectionStateChangedEvent != null) {
				connectionStateChangedEvent(this, new ConnectionStateChangedEventArgs(true));
			}
		}

		/// <summary>
		/// Set during each initialization from the firmware version and the OS check.
		/// IFendenexDeviceAttributes.FirmwareUpdateRequired combines it with a version range.
		/// </summary>
		private bool FirmwareUpdateRequired { get; set; }

		#region Initialization

		protected virtual bool IsInitialized { get; set; }

		/// <summary>
		/// Delay that is waited after connecting to the device before doing the initialization.
		/// (Workaround for unstable authentication interface - a longer delay leads to a more stable behavior)
		/// </summary>
		[DefaultValue(typeof (TimeSpan), "50000000")]
		public TimeSpan InitializeDelay { get; [EditorBrowsable(EditorBrowsableState.Advanced)][Browsable(false)] set; }

		protected virtual TimeSpan CurrentInitializeDelay { get; private set; }

		protected virtual void Initialize()
		{
			// A cheap check without the lock. The same condition is tested again inside, so two
			// concurrent connect callbacks cannot both initialize.
			if (IsInitialized || !IsConnected) {
				return;
			}

			lock (_requestLock) {
				if (IsConnected && !IsInitialized) {
					Log.WriteEntry(this, AppLogEntryType.Information, "Initializing in " + CurrentInitializeDelay + "...");
					// Waiting on DisconnectSignal instead of sleeping lets a disconnect end the
					// delay at once. The lock is held throughout, so other requests block until
					// initialization ends.
					if (DisconnectSignal.WaitOne(CurrentInitializeDelay) || !IsConnected) {
						Log.WriteEntry(this, AppLogEntryType.Warning, "Initialization aborted");
						return; // device disconnected, retry later...
					}

					// GetStatus goes first so OperationState holds real bits before the reed
					// contact and camera are switched off. GetCamVersions must run before the
					// firmware check below.
					GetStatus();
					SetReedContactActive(false);
					SetCameraActive(false);

					var versionAttributes = GetCamVersions();
					GetHidVersion();
					GetLensPos();
					GetSerial();

					Log.WriteEntry(this, AppLogEntryType.Information, "Operating System Version: " + Environment.OSVersion);
					if (IsWin8OrHigher) {
						Log.WriteEntry(this, AppLogEntryType.Debug, "Windows 8 or higher detected!");
					}

					// True only on Windows 8 or later with a firmware major of at most 1 and a
					// minor below 16. For example 1.15 and 0.20 give true; 1.16 and 2.0 give
					// false.
					FirmwareUpdateRequired = versionAttributes.FirmwareVersion.Major <= 1 && versionAttributes.FirmwareVersion.Minor < 16 && IsWin8OrHigher;
					Log.WriteEntry(this, AppLogEntryType.Information, "Firmware update required: " + FirmwareUpdateRequired);

					Log.WriteEntry(this, AppLogEntryType.Debug, "Initialized");
					// Set last, so the state and connection events raised by the queries above are
					// suppressed.
					IsInitialized = true;
				}
			}
		}

		protected override void OnDisconnected(EventArgs e)
		{
			base.OnDisconnected(e);
			// Cleared after the base call so the Disconnected handler still reports the loss. The
			// next connection runs Initialize again.
			IsInitialized = false;
		}

		protected override void OnConnected(EventArgs e)
		{
			try {
				Initialize();
				// On success the delay goes back to the configured InitializeDelay.
				CurrentInitializeDelay = InitializeDelay;
			} catch (Exception) {
				// exponential backoff if could not initialized...
				// (obviously there something wrong going on)
				CurrentInitializeDelay = TimeSpan.FromMilliseconds(Math.Min(CurrentInitializeDelay.TotalMilliseconds + 500, 5000));
				// Each failed attempt adds 500 ms to the next delay, capped at 5000 ms: 1000
				// becomes 1500, then 2000. With the default 5000 ms it stays 5000. The rethrow
				// skips base.OnConnected, so Connected is not raised.
				throw;
			}
			base.OnConnected(e);
		}

		#endregion

		public CameraOperationState? OperationState {
			[DebuggerStepThrough]
			get { return _operationState; }
			// A change is detected by comparing the CamActive and ReedContact bits before and
			// after the assignment; a null state counts as inactive and not in use.
			set {
				if (_operationState == value) {
					return;
				}

				var wasActive = _operationState.HasValue && (_operationState.Value & CameraOperationState.CamActive) == CameraOperationState.CamActive;
				// The in-use flags use the same inverted reed contact test as
				// IFendenexSignalsUsage.InUse, so the usage event agrees with that property.
				var wasInUse = _operationState.HasValue && (_operationState.Value & CameraOperationState.ReedContact) != CameraOperationState.ReedContact;

				_operationState = value;

				var isActive = _operationState.HasValue && (_operationState.Value & CameraOperationState.CamActive) == CameraOperationState.CamActive;
				var isInUse = _operationState.HasValue && (_operationState.Value & CameraOperationState.ReedContact) != CameraOperationState.ReedContact;


				// The argument is true when no request is pending, so events fire at once.
				// Otherwise the work item waits up to ResponseTimeout for AwaitResponse to signal
				// _responseFinishedEvent, so handlers run only after the request completes. If
				// that wait runs out, no event is raised for this change.
				QueueUserWorkItem(signaled => {
					if ((bool)signaled || _responseFinishedEvent.WaitOne(ResponseTimeout)) {
						OnOperationStateChanged(EventArgs.Empty);

						if (IsInitialized) {
							if (wasActive != isActive) {
								var operationStateChangedEvent = IFendenexControlDevice_OperationStateChanged;
								if (operationStateChangedEvent != null) {
									operationStateChangedEvent(this, new OperationStateChangedEventArgs(isActive));
								}
							}

							if (wasInUse != isInUse) {
								var usageChangedEvent = ISignalsUsage_UsageChanged;
								if (usageChangedEvent != null) {
									usageChangedEvent(this, new UsageChangedEventArgs(isInUse));
								}
							}
						}
					}
				}, state => Log.WriteEntry(this, AppLogEntryType.Warning, "Error queuing background operation."), TaskState == ControllerTaskState.Nop, 10, 10);
			}
		}

		/// <summary>
		/// Occurs when the camera state changes.
		/// </summary>
		public event EventHandler OperationStateChanged;

		/// <summary>
		/// Raises the <see cref="OperationStateChanged"/> event.
		/// </summary>
		/// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
		protected virtual void OnOperationStateChanged(EventArgs e)
		{
			// Fires only once initialized, matching the interface events raised from the setter.
			if (IsInitialized && OperationStateChanged != null) {
				OperationStateChanged(this, e);
			}
		}

		public Version ProtocolVersion { get; private set; }

		public VersionAttributes VersionAttributes { get; private set; }

		public ushort LensPosition { get; private set; }

		public SerialAttributes SerialAttributes { get; private set; }

		/// <summary>
		/// Parses data as a plain InputReport to read the event code, then parses it again as the
		/// matching subtype; other events stay plain. The three lens commands share
		/// LensPosInputReport.
		/// </summary>
		public override HidInputReport CreateInputReport(byte[] data)
		{
			var inputReport = new InputReport(data);

			switch (inputReport.Event) {
				case ProtocolCommand.StartAutoFocus:
				case ProtocolCommand.SetLensPos:
				case ProtocolCommand.GetLensPos:
					inputReport = new LensPosInputReport(data);
					break;
				case ProtocolCommand.GetSerial:
					inputReport = new SerialInputReport(data);
					break;
				case ProtocolCommand.GetHidVersion:
					inputReport = new HidVersionInputReport(data);
					break;
				case ProtocolCommand.GetCamVersions:
					inputReport = new CamVersionsInputReport(data);
					break;
			}
			
			return inputReport;
		}

		protected override void OnInputReportReceived(InputReportReceivedEventArgs e)
		{
			var inputReport = e.InputReport as InputReport;
			if (inputReport != null) {
				// The state is updated before FinishResponse, so the Set methods, woken by that
				// signal, already see the reply's bits when they compute their result.
				OperationState = inputReport.CameraState;
				
				switch(inputReport.Event)
				{
					// Unsolicited device events only update OperationState above; no request waits
					// on them.
					case ProtocolCommand.CameraActivated:
					case ProtocolCommand.CameraDeactivated:
					case ProtocolCommand.ButtonDown:
					case ProtocolCommand.ButtonUp:
					case ProtocolCommand.ReedContactClosed:
					case ProtocolCommand.ReedContactOpen:
						break;
					case ProtocolCommand.GetCamVersions:
						// Relies on CreateInputReport having built a CamVersionsInputReport for
						// this event code.
						var camVersionsInputReport = inputReport as CamVersionsInputReport;
						VersionAttributes = new VersionAttributes(camVersionsInputReport.HardwareVersion, camVersionsInputReport.FirmwareVersion, camVersionsInputReport.CameraType);
						FinishResponse(ControllerTaskState.GetCamVersionsRequested);
						break;
					case ProtocolCommand.GetHidVersion:
						var hidVersionInputReport = inputReport as HidVersionInputReport;
						if (hidVersionInputReport != null) {
							ProtocolVersion = hidVersionInputReport.HidVersion;
						}
						FinishResponse(ControllerTaskState.GetHidVersionRequested);
						break;
					case ProtocolCommand.GetLensPos:
						var getLensPosInputReport = inputReport as LensPosInputReport;
						if (getLensPosInputReport != null) {
							LensPosition = getLensPosInputReport.Value;
						}
						FinishResponse(ControllerTaskState.GetLensPosRequested);
						break;
					case ProtocolCommand.SetLensPos:
						var setLensPosInputReport = inputReport as LensPosInputReport;
						if (setLensPosInputReport != null) {
							LensPosition = setLensPosInputReport.Value;
						}
						FinishResponse(ControllerTaskState.SetLensPosRequested);
						break;
					case ProtocolCommand.GetSerial:
						var serialInputReport = inputReport as SerialInputReport;
						if (serialInputReport != null) {
							SerialAttributes = serialInputReport.SerialAttributes;
						}
						FinishResponse(ControllerTaskState.GetSerialRequested);
						break;
					case ProtocolCommand.GetStatus:
						FinishResponse(ControllerTaskState.GetStatusRequested);
						break;
					case ProtocolCommand.GetStillImage:
						FinishResponse(ControllerTaskState.GetStillImageRequested);
						break;
					case ProtocolCommand.SetButtonActive:
						FinishResponse(ControllerTaskState.SetButtonActiveRequested);
						break;
					case ProtocolCommand.SetCameraActive:
						FinishResponse(ControllerTaskState.SetCameraActiveRequested);
						break;
					case ProtocolCommand.SetImageMirror:
						FinishResponse(ControllerTaskState.SetImageMirrorRequested);
						break;
					case ProtocolCommand.SetLED:
						FinishResponse(ControllerTaskState.SetLedRequested);
						break;
					case ProtocolCommand.SetReedContactActive:
						FinishResponse(ControllerTaskState.SetReedContactActiveRequested);
						break;
					case ProtocolCommand.SetWhiteBalance:
						FinishResponse(ControllerTaskState.SetWhiteBalanceRequested);
						break;
					case ProtocolCommand.StartAutoFocus:
						var lensPosInputReport = inputReport as LensPosInputReport;
						if (lensPosInputReport != null) {
							LensPosition = lensPosInputReport.Value;
						}
						FinishResponse(ControllerTaskState.StartAutoFocusRequested);
						break;
					case ProtocolCommand.SetFocusFrame:
						FinishResponse(ControllerTaskState.SetFocusFrameRequested);
						break;
					default:
						break;
				}
			}
			base.OnInputReportReceived(e);
		}
		
		/// <summary>
		/// Per-command wait limits consulted by AwaitResponse. ResponseTimeout holds the value
		/// chosen for the latest request and also bounds the wait in the OperationState setter.
		/// </summary>
		protected internal IDictionary<ControllerTaskState, TimeSpan> ResponseTimeouts { get; [EditorBrowsable(EditorBrowsableState.Advanced)][Browsable(false)] set; }
		protected virtual TimeSpan ResponseTimeout { get; set; }

		/// <summary>
		/// _taskStateEvent wakes the waiting request when its reply arrives. _responseFinishedEvent
		/// tells queued state notifications that the request is over.
		/// </summary>
		private AutoResetEvent _responseFinishedEvent;
		private AutoResetEvent _taskStateEvent;

		/// <summary>
		/// Sends one request and blocks until OnInputReportReceived calls FinishResponse with the
		/// matching state or the timeout runs out. The timeout comes from ResponseTimeouts for this
		/// state, else the Nop entry, else 2 s. For example, SetWhiteBalanceRequested waits 4 s and
		/// GetStatusRequested waits 2 s. Holding _requestLock keeps at most one request in flight, so
		/// TaskState always names the single pending command.
		/// </summary>
		private void AwaitResponse(HidOutputReport outputReport, ControllerTaskState stateBeforeTimeout, ControllerTaskState stateAfterTimeout)
		{
			lock (_requestLock) {
				ResponseTimeout = ResponseTimeouts.ContainsKey(stateBeforeTimeout) ? ResponseTimeouts[stateBeforeTimeout] : ResponseTimeouts.ContainsKey(ControllerTaskState.Nop) ? ResponseTimeouts[ControllerTaskState.Nop] : TimeSpan.FromSeconds(2);
				// Both events are reset before TaskState is set, so a signal left over from an
				// earlier reply cannot satisfy this wait.
				_taskStateEvent.Reset();
				_responseFinishedEvent.Reset();

				TaskState = stateBeforeTimeout;
				try {
					Write(outputReport);
					if (!_taskStateEvent.WaitOne(ResponseTimeout, false)) {
						// Switching to the TimeOut state makes a late reply miss in
						// FinishResponse, which then logs a warning instead of waking a later
						// request.
						TaskState = stateAfterTimeout;
						_responseFinishedEvent.Set();
						throw new TimeoutException();
					}
				} catch (Exception ex) {
					// For the bootloader command, any exception, timeout included, is swallowed
					// and the method returns normally.
					if (stateBeforeTimeout == ControllerTaskState.ActivateBootloaderRequested) {
						// ignore timeouts for ActivateBootloader - without is we can simply reconnect to device, because of already called bootloader...
						TaskState = stateAfterTimeout;
						_responseFinishedEvent.Set();
					} else {
						Log.WriteEntry(this, AppLogEntryType.Error, "Error awaiting response to " + stateBeforeTimeout + ". Reason: " + ex);
						throw;
					}
				} finally {
					// signal that waiting has finished
					_responseFinishedEvent.Set();
				}
			}
		}

		/// <summary>
		/// Only a reply that matches the pending state clears TaskState and wakes AwaitResponse.
		/// Replies that arrive while idle or after a timeout are logged and dropped.
		/// </summary>
		private void FinishResponse(ControllerTaskState stateExpected)
		{
			if (TaskState == stateExpected) {
				TaskState = ControllerTaskState.Nop;
				_taskStateEvent.Set();
			} else {
				Log.WriteEntry(this, AppLogEntryType.Warning, "Camera disregards protocol handshake");
			}
		}

		private ControllerTaskState TaskState { get; set; }

		public Version GetHidVersion()
		{
			// Each command returns a default without sending anything when not connected; here
			// that default is an empty Version.
			if (!IsConnected) {
				return new Version();
			}

			var outputReport = new OutputReport(OutputReportLength, ProtocolCommand.GetHidVersion);
			AwaitResponse(outputReport, ControllerTaskState.GetHidVersionRequested, ControllerTaskState.GetHidVersionTimeOut);

			// Returns the value OnInputReportReceived stored from the reply. On a timeout
			// AwaitResponse throws, so this line is not reached.
			return ProtocolVersion;
		}

		public VersionAttributes GetCamVersions()
		{
			if (!IsConnected) {
				return new VersionAttributes(new Version(), new Version(), 0);
			}

			var outputReport = new OutputReport(OutputReportLength, ProtocolCommand.GetCamVersions);
			AwaitResponse(outputReport, ControllerTaskState.GetCamVersionsRequested, ControllerTaskState.GetCamVersionsTimeOut);

			return VersionAttributes;
		}

		public ushort StartAutoFocus()
		{
			if (!IsConnected) {
				return 0;
			}

			var outputReport = new OutputReport(OutputReportLength, ProtocolCommand.StartAutoFocus);// -> 0x03
			AwaitResponse(outputReport, ControllerTaskState.StartAutoFocusRequested, ControllerTaskState.StartAutoFocusTimeOut);

			// The reply carries the lens position after focusing, which OnInputReportReceived
			// stored in LensPosition.
			return LensPosition;
		}

		public ushort SetLensPos(ushort lensPos)
		{
			if (!IsConnected) {
				return 0;
			}

			var outputReport = new LensPosOutputReport(OutputReportLength, lensPos);// -> 0x04
			AwaitResponse(outputReport, ControllerTaskState.SetLensPosRequested, ControllerTaskState.SetLensPosTimeOut);

			return LensPosition;
		}

		public ushort GetLensPos()
		{
			if (!IsConnected) {
				return 0;
			}

			var outputReport = new OutputReport(OutputReportLength, ProtocolCommand.GetLensPos);// -> 0x05
			AwaitResponse(outputReport, ControllerTaskState.GetLensPosRequested, ControllerTaskState.GetLensPosTimeOut);

			return LensPosition;
		}

		public void SetFocusFrame(bool visible)
		{
			if (!IsConnected) {
				return;
			}
			
			var outputReport = new FlagOutputReport(OutputReportLength, ProtocolCommand.SetFocusFrame, visible);// -> 0x54
			AwaitResponse(outputReport, ControllerTaskState.SetFocusFrameRequested, ControllerTaskState.SetFocusFrameTimeout);
		}

		public void GetStillImage()
		{
			if (!IsConnected) {
				return;
			}

			var outputReport = new OutputReport(OutputReportLength, ProtocolCommand.GetStillImage);// -> 0x06
			AwaitResponse(outputReport, ControllerTaskState.GetStillImageRequested, ControllerTaskState.GetStillImageTimeOut);
		}

		public bool SetLed(bool activateLed)
		{
			if (!IsConnected) {
				return false;
			}

			var outputReport = new FlagOutputReport(OutputReportLength, ProtocolCommand.SetLED, activateLed);// -> 0x07
			AwaitResponse(outputReport, ControllerTaskState.SetLedRequested, ControllerTaskState.SetLedTimeOut);
			
			// Evaluates as ((state & Led) == Led) == activateLed, so the result is true when the
			// reply shows the LED in the requested state. With a null state the bit test is false,
			// so the result equals !activateLed.
			return (OperationState & CameraOperationState.Led) == CameraOperationState.Led == activateLed;
		}

		public CameraOperationState GetStatus()
		{
			if (!IsConnected) {
				return 0;
			}

			var outputReport = new OutputReport(OutputReportLength, ProtocolCommand.GetStatus);// -> 0x08
			AwaitResponse(outputReport, ControllerTaskState.GetStatusRequested, ControllerTaskState.GetStatusTimeOut);

			// 0 when no state has been received.
			return OperationState ?? 0;
		}

		public void SetWhiteBalance()
		{
			if (!IsConnected) {
				return;
			}
			
			var outputReport = new OutputReport(OutputReportLength, ProtocolCommand.SetWhiteBalance);// -> 0x09
			AwaitResponse(outputReport, ControllerTaskState.SetWhiteBalanceRequested, ControllerTaskState.SetWhiteBalanceTimeOut);
		}

		public bool SetImageMirror(bool activateMirror)
		{
			if (!IsConnected) {
				return false;
			}

			var outputReport = new FlagOutputReport(OutputReportLength, ProtocolCommand.SetImageMirror, activateMirror);// -> 0x0a
			AwaitResponse(outputReport, ControllerTaskState.SetImageMirrorRequested, ControllerTaskState.SetImageMirrorTimeOut);

			// Same pattern as SetLed, checking the Mirror bit; the other Set methods below check
			// their own bits the same way.
			return (OperationState & CameraOperationState.Mirror) == CameraOperationState.Mirror == activateMirror;
		}

		public bool SetCameraActive(bool activateCamera)
		{
			if (!IsConnected) {
				return false;
			}

			var outputReport = new FlagOutputReport(OutputReportLength, ProtocolCommand.SetCameraActive, activateCamera);// -> 0x0b
			AwaitResponse(outputReport, ControllerTaskState.SetCameraActiveRequested, ControllerTaskState.SetCameraActiveTimeOut);

			return (OperationState & CameraOperationState.CamActive) == CameraOperationState.CamActive == activateCamera;
		}

		public bool SetReedContactActive(bool activateReedContact)
		{
			if (!IsConnected) {
				return false;
			}

			var outputReport = new FlagOutputReport(OutputReportLength, ProtocolCommand.SetReedContactActive, activateReedContact);// -> 0x0c
			AwaitResponse(outputReport, ControllerTaskState.SetReedContactActiveRequested, ControllerTaskState.SetReedContactActiveTimeOut);

			return (OperationState & CameraOperationState.ReedContactActive) == CameraOperationState.ReedContactActive == activateReedContact;
		}

		public bool SetButtonActive(bool activateButton)
		{
			if (!IsConnected) {
				return false;
			}

			var outputReport = new FlagOutputReport(OutputReportLength, ProtocolCommand.SetButtonActive, activateButton);// -> 0x0d
			AwaitResponse(outputReport, ControllerTaskState.SetButtonActiveRequested, ControllerTaskState.SetButtonActiveTimeOut);

			return (OperationState & CameraOperationState.ButtonActive) == CameraOperationState.ButtonActive == activateButton;
		}

		public SerialAttributes GetSerial()
		{
			if (!IsConnected) {
				return new SerialAttributes(0, 0, 0);
			}

			var outputReport = new OutputReport(OutputReportLength, ProtocolCommand.GetSerial);// -> 0x0e
			AwaitResponse(outputReport, ControllerTaskState.GetSerialRequested, ControllerTaskState.GetSerialTimeOut);

			return SerialAttributes;
		}

		/// <summary>
		/// AwaitResponse swallows exceptions for this command, so a timeout, expected once the
		/// device switches to its bootloader, still yields true.
		/// </summary>
		public bool ActivateBootLoader()
		{
			if (!IsConnected) {
				return false;
			}

			try {
				var outputReport = new OutputReport(OutputReportLength, ProtocolCommand.ActivateBootloader);// -> 0x5e
				AwaitResponse(outputReport, ControllerTaskState.ActivateBootloaderRequested, ControllerTaskState.ActivateBootloaderTimeout);
				return true;
			} catch {
				return false;
			}
		}

		#region IFendenexControlDevice Members

		bool IFendenexControlDevice.IsActivated
		{
			// The lifted & on a null state compares as false, so an unknown state reads as not
			// activated.
			get { return (OperationState & CameraOperationState.CamActive) == CameraOperationState.CamActive; }
		}

		bool IFendenexControlDevice.IsConnected
		{
			get { return IsConnected; }
		}

		private event EventHandler<OperationStateChangedEventArgs> IFendenexControlDevice_OperationStateChanged;

		event EventHandler<OperationStateChangedEventArgs> IFendenexControlDevice.OperationStateChanged
		{
			add { IFendenexControlDevice_OperationStateChanged += value; }
			remove { IFendenexControlDevice_OperationStateChanged -= value; }
		}

		private event EventHandler<ConnectionStateChangedEventArgs> IFendenexControlDevice_ConnectionStateChanged;

		event EventHandler<ConnectionStateChangedEventArgs> IFendenexControlDevice.ConnectionStateChanged
		{
			add { IFendenexControlDevice_ConnectionStateChanged += value; }
			remove { IFendenexControlDevice_ConnectionStateChanged -= value; }
		}

		#endregion

		#region IFendenexDeviceAttributes Members

		Evvovik.Camera.OpenInterface.Version IFendenexDeviceAttributes.HardwareVersion
		{
			get
			{
				// A missing VersionAttributes or version reads as 0.0 instead of throwing.
				var hardwareVersion = VersionAttributes != null ? VersionAttributes.HardwareVersion : null;
				return new Evvovik.Camera.OpenInterface.Version(hardwareVersion != null ? hardwareVersion.Major : 0, hardwareVersion != null ? hardwareVersion.Minor : 0);
			}
		}

		Evvovik.Camera.OpenInterface.Version IFendenexDeviceAttributes.FirmwareVersion
		{
			get
			{
				var firmwareVersion = VersionAttributes != null ? VersionAttributes.FirmwareVersion : null;
				return new Evvovik.Camera.OpenInterface.Version(firmwareVersion != null ? firmwareVersion.Major : 0, firmwareVersion != null ? firmwareVersion.Minor : 0);
			}
		}

		string IFendenexDeviceAttributes.SerialNumber
		{
			get
			{
				return SerialAttributes.SerialNumber.ToString();
			}
		}

		string IFendenexDeviceAttributes.Manufacturer
		{
			get { return "Example Imaging Corp"; }
		}

		string IFendenexDeviceAttributes.Model
		{
			get { return ModelName; }
		}

		DateTime IFendenexDeviceAttributes.ManufactureDate
		{
			get
			{
				// An unset serial yields DateTime.MinValue. Otherwise ProductionYear is an offset
				// from 2000, so year 14 and month 3 give 1 March 2014; a month above 12 makes the
				// DateTime constructor throw.
				if (SerialAttributes.ProductionMonth == 0 || SerialAttributes.ProductionYear == 0) {
					return DateTime.MinValue;
				}
				return new DateTime(2000 + SerialAttributes.ProductionYear, SerialAttributes.ProductionMonth, 1);
			}
		}

		bool IFendenexDeviceAttributes.FirmwareUpdateRequired
		{
			get
			{
				var firmwareVersion = VersionAttributes != null ? VersionAttributes.FirmwareVersion : null;
				// True for firmware above 0.0 and below 0.96 (e.g. 0.50), or when Initialize set
				// the flag. The 0.0 placeholder used before versions are read gives false unless
				// the flag is set.
				return firmwareVersion != null && firmwareVersion > new Version(0, 0) && firmwareVersion < new Version(0, 96)
					|| FirmwareUpdateRequired;
			}
		}

		Guid IFendenexDeviceAttributes.Id
		{
			// Throws FormatException if DeviceId is not a GUID string.
			get { return new Guid(DeviceId); }
		}

		#endregion

		#region IFendenexManualActivation Members

		void IFendenexManualActivation.Activate()
		{
			// Checks the cached state first, so an already active camera costs no round trip;
			// Deactivate does the same in reverse.
			if (!((IFendenexControlDevice)this).IsActivated) {
				SetCameraActive(true);
			}
		}

		void IFendenexManualActivation.Deactivate()
		{
			if (((IFendenexControlDevice)this).IsActivated) {
				SetCameraActive(false);
			}
		}

		#endregion

		#region ISignalsUsage Members

		bool IFendenexSignalsUsage.InUse
		{
			// In use when the ReedContact bit is clear.
			get { return (OperationState & CameraOperationState.ReedContact) != CameraOperationState.ReedContact; }
		}

		private event EventHandler<UsageChangedEventArgs> ISignalsUsage_UsageChanged;

		event EventHandler<UsageChangedEventArgs> IFendenexSignalsUsage.UsageChanged
		{
			add { ISignalsUsage_UsageChanged += value; }
			remove { ISignalsUsage_UsageChanged -= value; }
		}

		#endregion

		#region IFendenexStillImage Members

		void IFendenexStillImage.TakePicture()
		{
			// Blocks until the device confirms and throws on a timeout; does nothing when
			// disconnected.
			GetStillImage();
		}

		#endregion

		#region IFendenexAutoActivationControl Members

		bool IFendenexAutoActivationControl.IsAutoActivated
		{
			// Reflects the ReedContactActive bit from the last reply.
			get { return (OperationState & CameraOperationState.ReedContactActive) == CameraOperationState.ReedContactActive; }
		}

		void IFendenexAutoActivationControl.SetAutoActivation(bool active)
		{
			// The boolean result of SetReedContactActive is discarded.
			SetReedContactActive(active);
		}

		#endregion
	}
}
