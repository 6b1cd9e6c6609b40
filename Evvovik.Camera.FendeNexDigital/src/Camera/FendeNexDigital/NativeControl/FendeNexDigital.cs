/*
 * Drives a serial-attached controller and its companion imaging device. Connect locates the
 * controller's port through a WMI query and opens it. Commands are sent one at a time through
 * AwaitResponse, which sets TaskState and blocks until DataProducer_Data parses the reply and
 * calls FinishResponse. Bytes that arrive while no command is pending are 'm'/'M' pickup events,
 * and SwitchOnAsync/SwitchOffAsync queue 'A'/'a'/'ä' switch requests; the ConsumeBuffers loop
 * debounces both buffers by ClawDelay and acts only on the last character. Two
 * DeviceChangeNotifiers reconnect, disconnect and raise Activated/Deactivated, and
 * FinalizeDataIOSignal cuts short the delayed waits when the port is torn down.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Evvovik.Diagnostics;
using Evvovik.IO;
using Evvovik.IO.Ports;
using Evvovik.IO.Usb;
using System;
using System.Management;
using System.Text;
using System.Threading;

namespace Evvovik.Camera.FendeNexDigital.NativeControl
{
    using Version = System.Version;
    /// <summary>
    /// Provides a .NET class to interface with FendeNex digital controller.
    /// </summary>
    public class FendeNexDigital : IDisposable
    {
        /// <summary>
        /// Each command has a Requested state, set while AwaitResponse waits for its reply, and a
        /// Timeout state, set when the wait expires. DataProducer_Data dispatches incoming bytes on
        /// the current value. Nop means no command is pending, so the bytes are treated as pickup
        /// data. The Timeout states have no case there, so bytes that arrive in one of them are
        /// dropped.
        /// </summary>
        protected internal enum ControllerTaskState
        {
            Nop,
            GetSignatureRequested,
            GetVersionRequested,
            GetLedDimValueRequested,
            SetLedDimValueRequested,
            SetCameraActiveRequested,
            GetClawDetectionActiveRequested,
            SetClawDetectionActiveRequested,
            GetSignatureTimeout,
            GetVersionTimeout,
            GetLedDimValueTimeout,
            SetLedDimValueTimeout,
            SetCameraActiveTimeout,
            GetClawDetectionActiveTimeout,
            SetClawDetectionActiveTimeout,
        }

        #region Fields

        /// <summary>
        /// Written by AssertOperationalLedDimValue whenever the read value is 0xFF or outside
        /// 6..22; 14 lies inside that accepted range.
        /// </summary>
        protected internal const byte DefaultLedDimValue = 14;

        /// <summary>
        /// Doubles as the "no valid reading" marker. GetLedDimValue returns it when no reply result
        /// exists, and AssertOperationalLedDimValue starts from it, so a failed read leads to a
        /// reset to the default.
        /// </summary>
        protected internal const byte MaxLedDimValue = 0xFF;

        private static IAppLog Log = AppLogManager.GetLogger(typeof(FendeNexDigital));

        /// <summary>
        /// True when the OS version is 6.1 or above. For example, 6.0 gives false, while 6.1 and
        /// 10.0 give true. Initialize uses it when computing FirmwareUpdateRequired.
        /// </summary>
        public static readonly bool IsWin7OrHigher = Environment.OSVersion.Version.Major > 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor >= 1);

        /// <summary>
        /// Manual-reset event that FinalizeDataIO sets on teardown. Each delayed wait (initialize,
        /// reconnect, activation, deactivation, enqueue retry) resets it and then waits on it with
        /// a timeout. A teardown during the wait therefore returns true early and the waiter gives
        /// up instead of acting on a dead port.
        /// </summary>
        protected internal readonly ManualResetEvent FinalizeDataIOSignal = new ManualResetEvent(false);

        /// <summary>
        /// Serializes AwaitResponse so only one command is outstanding, because TaskState,
        /// TaskStateEvent and the reply parsing can track just one request at a time.
        /// </summary>
        private readonly object AwaitSyncRoot = new object();

        /// <summary>
        /// Holds the 'm'/'M' characters received while TaskState is Nop. DataProducer_Data appends
        /// to it and ConsumeBuffers drains it, both under PickUpBufferSync. It starts null, which
        /// string concatenation and IsNullOrEmpty both handle.
        /// </summary>
        private string PickUpBuffer;

        /// <summary>
        /// Holds the 'A' (on), 'a' (off) and 'ä' (off and disconnect) requests appended by
        /// SwitchOnAsync/SwitchOffAsync. ConsumeBuffers drains it under SwitchRequestBufferSync.
        /// </summary>
        private string SwitchRequestBuffer;

        /// <summary>
        /// Time of the last append to PickUpBuffer. ConsumeBuffers waits until more than ClawDelay
        /// has passed since this time before it processes the buffer.
        /// </summary>
        private DateTime PickUpBufferLastUpdate;

        /// <summary>
        /// Same debounce timestamp as above, but for SwitchRequestBuffer.
        /// </summary>
        private DateTime SwitchRequestBufferLastUpdate;

        private object PickUpBufferSync = new object();

        private object SwitchRequestBufferSync = new object();

        private readonly AutoResetEvent ResponseFinishedEvent = new AutoResetEvent(false);

        /// <summary>
        /// Completed replies keyed by request state. FinishResponse writes them and AwaitResponse
        /// reads them after its wait; FinalizeDataIO clears them.
        /// </summary>
        private IDictionary<ControllerTaskState, object> TaskResult = new Dictionary<ControllerTaskState, object>();

        /// <summary>
        /// Partial replies that span several Data events, such as signature text or version bytes,
        /// keyed by request state. AwaitResponse removes the entry before sending and again when it
        /// finishes.
        /// </summary>
        private IDictionary<ControllerTaskState, object> TaskBuffer = new Dictionary<ControllerTaskState, object>();

        /// <summary>
        /// Auto-reset event that FinishResponse sets when a reply is complete. AwaitResponse waits
        /// on it for up to ResponseTimeout.
        /// </summary>
        private AutoResetEvent TaskStateEvent = new AutoResetEvent(false);

        #endregion

        #region Properties

        /// <summary>
        /// Set to the same serial port object as DataProducer by InitializeDataIO and set back to
        /// null by FinalizeDataIO. Send writes through it.
        /// </summary>
        public IDataConsumer DataConsumer { get; protected set; }

        /// <summary>
        /// Its non-null value is what IsConnected reports. DataProducer_Data also compares each
        /// event's sender against it, so events from a previously replaced port are ignored.
        /// </summary>
        public IDataProducer DataProducer { get; protected set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds an instance with every setting at its default, because a null collection makes
        /// GetSettingsValue return the default for each key.
        /// </summary>
        public FendeNexDigital() : this(null)
        {
        }

        /// <summary>
        /// Reads the timing and behaviour settings, given in milliseconds, then wires both device
        /// notifiers and starts ConsumeBuffers on the thread pool. That loop runs from construction
        /// until the object is disposing or disposed, whether or not a connection exists.
        /// </summary>
        public FendeNexDigital(NameValueCollection settings)
        {
            InitializeDelay = TimeSpan.FromMilliseconds(GetSettingsValue(settings, "initializeDelay", 1500U));
            CurrentInitializeDelay = InitializeDelay;
            ClawDelay = TimeSpan.FromMilliseconds(GetSettingsValue(settings, "clawDelay", 100U));
            DeactivateDelay = TimeSpan.FromMilliseconds(GetSettingsValue(settings, "deactivateDelay", 1500U));

            // If either key is present, the larger of the two values wins. For example,
            // wdmDetectDelay=300 and activatedDelay=100 give 300 ms. A missing or unparsable key
            // counts as 0, and when neither key is set the delay is 250 ms.
            if (settings != null && (!string.IsNullOrEmpty(settings["wdmDetectDelay"]) || !string.IsNullOrEmpty(settings["activatedDelay"])))
            {
                var wdmDetectDelay = GetSettingsValue(settings, "wdmDetectDelay", 0U);
                var activatedDelay = GetSettingsValue(settings, "activatedDelay", 0U);
                ActivatedDelay = TimeSpan.FromMilliseconds(Math.Max(wdmDetectDelay, activatedDelay));
            }
            else
            {
                ActivatedDelay = TimeSpan.FromMilliseconds(250);
            }

            AssertOperationalInitialization = GetSettingsValue(settings, "assertOperationalInitialization", true);
            // Only SetCameraActiveRequested has its own timeout of 10 s. Every other request falls
            // back to the Nop entry of 1 s inside AwaitResponse.
            ResponseTimeouts = new Dictionary<ControllerTaskState, TimeSpan>
            {
                { ControllerTaskState.Nop, TimeSpan.FromSeconds(1) },
                { ControllerTaskState.SetCameraActiveRequested, TimeSpan.FromSeconds(10) }
            };

            // ControlNotifier watches the serial controller and VideoNotifier watches the imaging
            // device. Both report to Notifier_DeviceChanged, which tells them apart by sender.
            // Connect enables them and Disconnect and Dispose disable them.
            ControlNotifier = new DeviceChangeNotifier { SearchPattern = @"FTDIBUS\\VID_131E\+PID_0101" };
            ControlNotifier.DeviceChanged += Notifier_DeviceChanged;

            VideoNotifier = new DeviceChangeNotifier { SearchPattern = @"USB\\VID_EB1A.PID_2820" };
            VideoNotifier.DeviceChanged += Notifier_DeviceChanged;

            // If the loop cannot be queued after the retries in QueueUserWorkItem, the failure
            // callback logs and throws, so the constructor fails.
            QueueUserWorkItem(ConsumeBuffers, state =>
                                     {
                                         Log.WriteEntry(this, AppLogEntryType.Error, "Could not start pickup/putdown queue consumer.");
                                         throw new ApplicationException("Error queueing background operation");
                                     });
        }

        /// <summary>
        /// Returns defaultValue when settings is null or the key is absent. Otherwise it converts
        /// the string through the TypeDescriptor converter for T, so "2000" becomes 2000U and
        /// "false" becomes false. Any conversion exception is logged and also yields defaultValue.
        /// </summary>
        private T GetSettingsValue<T>(NameValueCollection settings, string name, T defaultValue = default(T))
        {
            if (settings == null || settings[name] == null)
                return defaultValue;

            try
            {
                var converter = TypeDescriptor.GetConverter(typeof(T));
                return converter != null ? (T)converter.ConvertFrom(settings[name]) : (T)Convert.ChangeType(settings[name], typeof(T));
            }
            catch
            {
                Log.WriteEntry(this, AppLogEntryType.Warning, "Error reading setting " + name + ". Using default: " + defaultValue);
                return defaultValue;
            }
        }

        ~FendeNexDigital()
        {
            // The finalizer runs the same teardown as Dispose, because Dispose(bool) does not
            // branch on its argument.
            Dispose(false);
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Gets whether the object is in the process of disposing.
        /// </summary>
        protected internal bool IsDisposing
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets whether the object is already disposed.
        /// </summary>
        public bool IsDisposed
        {
            get;
            private set;
        }

        /// <summary>
        /// Implements the disposal logic of the pattern.
        /// </summary>
        /// <param name="disposing">Flags whether the method is called inside IDisposable.Dispose()</param>
        protected virtual void Dispose(bool disposing)
        {
            // Returns at once on a second call or on a re-entrant call. Setting IsDisposing first
            // makes ConsumeBuffers exit its loop and makes AssertNotDisposed throw while teardown
            // runs.
            if (IsDisposed || IsDisposing)
                return;

            try
            {
                IsDisposing = true;

                if (!ReferenceEquals(ControlNotifier, null))
                    ControlNotifier.IsEnabled = false;

                if (!ReferenceEquals(VideoNotifier, null))
                    VideoNotifier.IsEnabled = false;

                // Closes the port and sets FinalizeDataIOSignal, which releases any pending
                // delayed waits on pool threads.
                FinalizeDataIO();
            }
            catch (Exception e)
            {
                Log.WriteEntry(this, AppLogEntryType.Warning, "Error disposing. Reason: " + e);
            }
            finally
            {
                // Runs even when teardown threw, so the object is never left half-disposed and
                // open to a retry.
                IsDisposed = true;
                IsDisposing = false;
            }
        }

        /// <summary>
        /// Returns false instead of throwing when throwExceptions is false, and throws
        /// ObjectDisposedException otherwise.
        /// </summary>
        protected internal bool AssertNotDisposed(bool throwExceptions = true)
        {
            var result = !IsDisposing && !IsDisposed;

            if (!result)
                if (throwExceptions)
                    throw new ObjectDisposedException(ToString());

            return result;
        }

        internal static SerialPort CreateSerialPort(string portName)
        {
            // Port settings are 9600 baud, even parity, 8 data bits, one stop bit and no
            // handshake.
            return new SerialPort(portName, 9600, System.IO.Ports.Parity.Even, 8, System.IO.Ports.StopBits.One, System.IO.Ports.Handshake.None, true, true, 10000, 10000);
        }

        /// <summary>
        /// The open and wire flags let a derived class create the port without opening it or
        /// without attaching it. Only a wired port sets DataProducer and DataConsumer, and
        /// therefore only a wired port makes IsConnected true.
        /// </summary>
        protected virtual void InitializeDataIO(string portName, bool open = true, bool wire = true)
        {
            var serialPort = CreateSerialPort(portName);

            if (open) serialPort.Open();

            if (wire)
            {
                DataProducer = serialPort;
                DataConsumer = serialPort;
                ((IDataProducer)serialPort).Data += DataProducer_Data;
            }
        }

        /// <summary>
        /// Tears down the connection. It unhooks the Data handler first so no more bytes reach the
        /// parser, then disposes the producer and the consumer. The finally block resets all
        /// connection state even if disposal throws.
        /// </summary>
        protected virtual void FinalizeDataIO()
        {
            try
            {
                var consumer = DataConsumer;
                var producer = DataProducer;

                if (!ReferenceEquals(producer, null))
                    producer.Data -= DataProducer_Data;

                if (producer is IDisposable)
                    (producer as IDisposable).Dispose();

                if (consumer is IDisposable)
                    (consumer as IDisposable).Dispose();
            }
            catch (Exception e)
            {
                Log.WriteEntry(this, AppLogEntryType.Warning, "Error finalizing communication. Reason: " + e);
            }
            finally
            {
                // Clearing IsInitialized makes the next OnConnected run Initialize again.
                IsInitialized = false;

                // Drops any half-parsed or unread replies, so a later request on a new port cannot
                // pick them up.
                TaskBuffer.Clear();
                TaskResult.Clear();

                // Nulling the producer is what turns IsConnected false for every caller.
                DataConsumer = null;
                DataProducer = null;

                Signature = null;
                Version = null;

                // Sets the signal only while its handle is still usable, so a teardown that runs
                // late does not throw here.
                if (!FinalizeDataIOSignal.SafeWaitHandle.IsClosed && !FinalizeDataIOSignal.SafeWaitHandle.IsInvalid)
                    FinalizeDataIOSignal.Set();
            }
        }

        /// <summary>
        /// Does nothing when no consumer is set, in which case an AwaitResponse caller simply waits
        /// out its timeout. A write failure is handled here: the port is torn down, Disconnected is
        /// raised, and unless the object is disposing a reconnect to any port is scheduled.
        /// </summary>
        private void Send(byte[] data)
        {
            var consumer = DataConsumer;

            if (ReferenceEquals(consumer, null))
                return;

            try
            {
                Log.WriteEntry(this, AppLogEntryType.Debug, "TX " + data.ToString("X2", " "));
                consumer.ProcessData(data);
            }
            catch (Exception e)
            {
                Log.WriteEntry(this, AppLogEntryType.Error, "Error sending data. Reason: " + e);
                FinalizeDataIO();
                OnDisconnected(EventArgs.Empty);

                // ConnectAsync(null) searches every port and uses its default 5000 ms pre-delay.
                // It does nothing if ControlNotifier has been disabled.
                if (!IsDisposing && !IsDisposed)
                    ConnectAsync(null);
            }
        }

        private void DataProducer_Data(object sender, DataEventArgs e)
        {
            // Ignores bytes from a port that is no longer DataProducer, which can happen after a
            // reconnect replaced it, and ignores bytes during or after disposal.
            if (!ReferenceEquals(DataProducer, sender) || IsDisposing || IsDisposed)
                return;

            Log.WriteEntry(this, AppLogEntryType.Debug, "RX " + e.Data.ToString("X2", " "));

            switch (TaskState)
            {
                case ControllerTaskState.Nop:
                    // With no command pending, only 'm' and 'M' are kept and every other byte is
                    // logged and dropped. For example, bytes "xmM" append "mM". The timestamp
                    // moves forward even when every byte was dropped.
                    if (e.Data != null && e.Data.Length > 0)
                    {
                        lock (PickUpBufferSync)
                        {
                            PickUpBufferLastUpdate = DateTime.Now;
                            var line = string.Empty;

                            foreach (var b in e.Data)
                            {
                                var ch = Convert.ToChar(b);

                                if (ch != 'm' && ch != 'M')
                                {
                                    Log.WriteEntry(this, AppLogEntryType.Debug, "Unexpected character: " + ch);
                                }
                                else
                                {
                                    line += Convert.ToChar(b);
                                }
                            }

                            PickUpBuffer += line;
                        }
                    }
                    break;
                // The signature reply may arrive in several chunks. A chunk containing "\n\r"
                // restarts the buffer from that marker. A chunk with neither marker is appended. A
                // later chunk with a '\n' but no "\n\r" completes it. For example, "\n\rABC" then
                // "DEF\n" yields "\n\rABCDEF", which is trimmed to "ABCDEF".
                case ControllerTaskState.GetSignatureRequested:
                    var signature = TaskBuffer.ContainsKey(ControllerTaskState.GetSignatureRequested) ? (string)TaskBuffer[ControllerTaskState.GetSignatureRequested] : null;
                    var serialPort = DataProducer as System.IO.Ports.SerialPort;
                    var encoding = serialPort != null ? serialPort.Encoding : new System.Text.ASCIIEncoding();

                    var result = encoding.GetString(e.Data);
                    var firstIndex = result.IndexOf("\n\r");
                    var lastIndex = result.LastIndexOf("\n");

                    if (firstIndex >= 0)
                    {
                        signature = result.Substring(firstIndex);
                        TaskBuffer[ControllerTaskState.GetSignatureRequested] = signature;
                    }

                    if (lastIndex >= 0 && lastIndex != firstIndex && firstIndex < 0 && !ReferenceEquals(signature, null))
                    {
                        signature += result.Substring(0, lastIndex);
                        TaskBuffer[ControllerTaskState.GetSignatureRequested] = signature;
                        FinishResponse(ControllerTaskState.GetSignatureRequested, signature.Trim('\r', '\n'));
                    }

                    if (firstIndex < 0 && lastIndex < 0)
                    {
                        signature += result;
                        TaskBuffer[ControllerTaskState.GetSignatureRequested] = signature;
                        break;
                    }

                    break;
                // Collects bytes across chunks until at least three have arrived. The first byte
                // is the major number, the second the minor number, and the third must be 1 or the
                // result is null. For example, 02 12 01 gives 2.18.
                case ControllerTaskState.GetVersionRequested:
                    var versionNumber = TaskBuffer.ContainsKey(ControllerTaskState.GetVersionRequested) ? (List<byte>)TaskBuffer[ControllerTaskState.GetVersionRequested] : new List<byte>();
                    versionNumber.AddRange(e.Data);
                    TaskBuffer[ControllerTaskState.GetVersionRequested] = versionNumber;

                    if (versionNumber.Count >= 3)
                    {
                        FinishResponse(ControllerTaskState.GetVersionRequested, versionNumber[2] == 1 ? new Version(versionNumber[0], versionNumber[1]) : null);
                        break;
                    }

                    break;
                case ControllerTaskState.SetCameraActiveRequested:
                    if (e.Data != null && e.Data.Length > 0)
                    {
                        // Only the last byte of the chunk matters, and 0x01 means success. The
                        // first non-empty chunk completes the request.
                        FinishResponse(ControllerTaskState.SetCameraActiveRequested, e.Data[e.Data.Length - 1] == 0x01);
                        break;
                    }

                    break;
                case ControllerTaskState.GetLedDimValueRequested:
                    if (e.Data != null && e.Data.Length > 0)
                    {
                        // The last byte is returned as the raw dim value.
                        FinishResponse(ControllerTaskState.GetLedDimValueRequested, e.Data[e.Data.Length - 1]);
                        break;
                    }

                    break;
                case ControllerTaskState.SetLedDimValueRequested:
                    if (e.Data != null && e.Data.Length > 0)
                    {
                        FinishResponse(ControllerTaskState.SetLedDimValueRequested, e.Data[e.Data.Length - 1] == 0x01);
                        break;
                    }

                    break;
                case ControllerTaskState.SetClawDetectionActiveRequested:
                    if (e.Data != null && e.Data.Length > 0)
                    {
                        FinishResponse(ControllerTaskState.SetClawDetectionActiveRequested, e.Data[e.Data.Length - 1] == 0x01);
                        break;
                    }

                    break;
                // This reply is inverted: a last byte of 0x00 means claw detection is active.
                case ControllerTaskState.GetClawDetectionActiveRequested:
                    if (e.Data != null && e.Data.Length > 0)
                    {
                        FinishResponse(ControllerTaskState.GetClawDetectionActiveRequested, e.Data[e.Data.Length - 1] == 0x00);
                        break;
                    }

                    break;
            }
        }

        /// <summary>
        /// Background loop that debounces both buffers. Each pass snapshots a buffer under its lock
        /// and takes it only when more than ClawDelay has passed since the last append, it is
        /// non-empty, and no switch is in progress. Taken buffers are cleared inside the lock, so
        /// bytes appended after the snapshot are kept for a later pass.
        /// </summary>
        private void ConsumeBuffers(object state)
        {
            while (!IsDisposing && !IsDisposed)
            {
                var delay = ClawDelay;
                var now = DateTime.Now;
                DateTime pickUpLastUpdate;
                DateTime switchRequestLastUpdate;
                string line;
                bool doProcess;

                lock (PickUpBufferSync)
                {
                    var isActivating = IsActivating;
                    var isDeactivating = IsDeactivating;
                    pickUpLastUpdate = PickUpBufferLastUpdate;
                    line = PickUpBuffer;
                    // While IsActivating or IsDeactivating is set, pickup characters stay buffered
                    // and are handled once the switch completes.
                    doProcess = now - pickUpLastUpdate > delay && !string.IsNullOrEmpty(line) && !isActivating && !isDeactivating;

                    if (doProcess)
                        PickUpBuffer = string.Empty;
                }

                if (doProcess)
                {
                    // Only the later of the last 'm' and last 'M' counts. For example, with
                    // ClawDelay 100 ms, "m" at 0 ms and "M" at 50 ms are read as "mM" at about 160
                    // ms, which means put down.
                    var lastPickedUpIndex = line.LastIndexOf("m");
                    var lastPutDownIndex = line.LastIndexOf("M");
                    // A pickup counts only when not already picked up, and a put-down only when
                    // picked up, so repeated characters do not fire the same event twice.
                    var isPickedUp = lastPickedUpIndex >= 0 && lastPickedUpIndex > lastPutDownIndex && !IsPickedUp;
                    var isPutDown = lastPutDownIndex >= 0 && lastPutDownIndex > lastPickedUpIndex && IsPickedUp;
                    // IsPickedUp is updated even while disconnected, but the events fire only when
                    // connected. OnPickedUp/OnPutDown also stay silent until Initialize has
                    // finished.
                    IsPickedUp = isPutDown || isPickedUp ? isPickedUp : IsPickedUp;

                    if (IsConnected)
                    {
                        if (isPickedUp)
                        {
                            OnPickedUp(EventArgs.Empty);
                        }
                        else if (isPutDown)
                        {
                            OnPutDown(EventArgs.Empty);
                        }
                    }
                }

                lock (SwitchRequestBufferSync)
                {
                    var isActivating = IsActivating;
                    var isDeactivating = IsDeactivating;
                    switchRequestLastUpdate = SwitchRequestBufferLastUpdate;
                    line = SwitchRequestBuffer;
                    // The switch buffer is cleared once taken even if IsConnected turns out false
                    // below, so requests made across a disconnect are discarded.
                    doProcess = now - switchRequestLastUpdate > delay && !string.IsNullOrEmpty(line) && !isActivating && !isDeactivating;

                    if (doProcess)
                        SwitchRequestBuffer = string.Empty;
                }

                if (doProcess)
                {
                    Log.WriteEntry(this, AppLogEntryType.Debug, "AaBuffer=" + line);

                    // The latest request wins, and 'a' and 'ä' both mean off. For example, "AaA"
                    // activates. "Aä" deactivates, and because 'ä' comes after any 'a' the
                    // disconnect flag is passed as well.
                    var lastOnIndex = line.LastIndexOf("A");
                    var lastOffIndex = line.LastIndexOf("a");
                    var lastOffAndDisconnectIndex = line.LastIndexOf("ä");
                    var isActivated = lastOnIndex >= 0 && lastOnIndex > Math.Max(lastOffIndex, lastOffAndDisconnectIndex);
                    var isDeactivated = Math.Max(lastOffIndex, lastOffAndDisconnectIndex) >= 0 && Math.Max(lastOffIndex, lastOffAndDisconnectIndex) > lastOnIndex;

                    if (IsConnected)
                    {
                        try
                        {
                            if (isActivated)
                            {
                                // The in-progress flags are set before switching so later passes
                                // hold their buffers. They are cleared when the video notifier
                                // reports the outcome, or in the catch below.
                                IsDeactivating = false;
                                IsActivating = true;
                                SwitchOn();
                            }
                            else if (isDeactivated)
                            {
                                IsActivating = false;
                                IsDeactivating = true;
                                SwitchOff(lastOffAndDisconnectIndex > lastOffIndex);
                            }
                        }
                        catch (Exception e)
                        {
                            // Clearing both flags on failure stops them from blocking every later
                            // buffer pass.
                            IsActivating = false;
                            IsDeactivating = false;
                            Log.WriteEntry(this, AppLogEntryType.Error, (isActivated ? "Error activating device. Reason: " : "Error deactivating device. Reason: ") + e);
                        }
                    }
                }

                now = DateTime.Now;
                var compareDate = switchRequestLastUpdate > pickUpLastUpdate ? switchRequestLastUpdate : pickUpLastUpdate;
                // Sleeps for the time since the latest append, capped at ClawDelay. For example,
                // with a 100 ms delay, an append 30 ms ago gives a 30 ms sleep and one 500 ms ago
                // gives 100 ms.
                var timeToWait = (now - compareDate) > delay ? delay : (now - compareDate);
                Thread.Sleep(timeToWait);
            }
        }

        /// <summary>
        /// Returns the trimmed text between the first '(' and the first ')'. For example, "Port (
        /// COM7 )" gives "COM7". Null or empty input gives an empty string. A missing ')', or one
        /// before the '(', gives null.
        /// </summary>
        internal static string GetPortName(string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName))
                return string.Empty;

            var index1 = string.IsNullOrEmpty(deviceName) ? new int?() : deviceName.IndexOf("(");
            var index2 = string.IsNullOrEmpty(deviceName) ? new int?() : deviceName.IndexOf(")");

            if (index1.HasValue && index2.HasValue && index2.Value > index1.Value)
            {
                return deviceName.Substring(index1.Value + 1, index2.Value - index1.Value - 1).Trim();
            }

            return null;
        }

        /// <summary>
        /// Runs a WMI Win32_PnPEntity query on device ID and name prefixes. It returns the port of
        /// the first match whose port equals portName, or of the first match at all when portName
        /// is empty, and null when nothing matches.
        /// </summary>
        protected internal static string FindFendeNexDigital(string portName)
        {
            var devices = new List<string>();

            using (var deviceManagement = new ManagementObjectSearcher(@"root\CIMV2", @"SELECT * FROM Win32_PnPEntity WHERE PNPDeviceID LIKE 'FTDIBUS\\VID_131E+PID_0101%' AND Name LIKE 'FendeNex digital%'"))
            {
                foreach (ManagementObject win32PnPEntity in deviceManagement.Get())
                {
                    var deviceName = (string)win32PnPEntity["Name"]; // USB Serial Port (COM3)
                    var devicePortName = GetPortName(deviceName);

                    if (string.IsNullOrEmpty(portName) || portName.Trim() == devicePortName.Trim())
                    {
                        devices.Add(devicePortName.Trim()); // COM3
                    }
                }
            }

            if (devices.Count > 0)
            {
                return devices[0];
            }

            return null;
        }

        /// <summary>
        /// Returns the PNP device IDs of every matching imaging entity, or an empty array when none
        /// is present. GetCameraActive only looks at the count.
        /// </summary>
        protected internal static string[] FindFendeNexDigitalImaging()
        {
            var devices = new List<string>();

            using (var deviceManagement = new ManagementObjectSearcher(@"root\CIMV2", @"SELECT * FROM Win32_PnPEntity WHERE PNPDeviceID LIKE 'USB\\VID_EB1A&PID_2820%' AND Name LIKE 'FendeNex digital Imaging%'"))
            {
                foreach (ManagementObject win32PnPEntity in deviceManagement.Get())
                {
                    devices.Add(win32PnPEntity["PNPDeviceID"] as string); // USB\VID_EB1A&PID_2820\5&1886DB64&0&2
                }
            }

            return devices.ToArray();
        }

        protected internal DeviceChangeNotifier ControlNotifier { get; set; }

        protected internal DeviceChangeNotifier VideoNotifier { get; set; }

        /// <summary>
        /// Handles notifications from both notifiers. Any exception is logged and swallowed so it
        /// does not escape into the notifier.
        /// </summary>
        private void Notifier_DeviceChanged(object sender, DeviceChangeEventArgs e)
        {
            try
            {
                Log.WriteEntry(this, AppLogEntryType.Info, "Device Changed: " + e);

                // For the controller, creation or a change to status "OK" starts a connect. A
                // change away from "OK", or deletion, disconnects when it concerns the current
                // port, or when no port is open, or when the port cannot be read from the name.
                if (sender == ControlNotifier)
                {
                    var connecting = false;
                    var delay = 50;
                    var disconnect = false;

                    switch (e.Event)
                    {
                        case DeviceChangeEvent.Creation:
                            connecting = !ReferenceEquals(e.Name, null) && e.Name.StartsWith("FendeNex digital");
                            break;
                        case DeviceChangeEvent.Modification:
                            connecting = !ReferenceEquals(e.Name, null) && e.Name.StartsWith("FendeNex digital") && (string)e.TargetInstance["Status"] == "OK";

                            // A modification that reports "OK" waits 2000 ms before connecting,
                            // while a creation waits only the default 50 ms.
                            if (connecting)
                                delay = 2000;

                            var port = GetPortName(e.Name);
                            var producer = DataProducer as SerialPort;
                            disconnect = !ReferenceEquals(e.Name, null) && e.Name.StartsWith("FendeNex digital") && (string)e.TargetInstance["Status"] != "OK" &&
                                         (ReferenceEquals(producer, null) || string.IsNullOrEmpty(port) || producer.PortName == port);
                            break;
                        case DeviceChangeEvent.Deletion:
                            var removedPort = GetPortName(e.Name);
                            var serialPort = DataProducer as SerialPort;
                            disconnect = !ReferenceEquals(e.Name, null) && e.Name.StartsWith("FendeNex digital") && 
                                         (ReferenceEquals(serialPort, null) || string.IsNullOrEmpty(removedPort) || serialPort.PortName == removedPort);
                            break;
                    }

                    // Connects only when idle, so repeated notifications for one device start just
                    // one connect attempt.
                    if (connecting && !IsConnecting && !IsConnected && !IsDisposing && !IsDisposed)
                    {
                        IsDeactivating = false;
                        IsActivating = false;
                        var portName = GetPortName(e.Name);
                        ConnectAsync(portName, true, delay);
                    }
                    else if (disconnect && (IsConnecting || IsConnected) && !IsDisposed)
                    {
                        // Switch flags are cleared so ConsumeBuffers is not left blocked after the
                        // port disappears.
                        IsDeactivating = false;
                        IsActivating = false;
                        FinalizeDataIO();
                        OnDisconnected(EventArgs.Empty);
                    }
                }
                else if (sender == VideoNotifier)
                {
                    // For the imaging device, creation or a change to status "OK" marks it
                    // activated, and deletion or a change away from "OK" marks it deactivated.
                    var toBeActivated = false;
                    var toBeDeactivated = false;

                    switch (e.Event)
                    {
                        case DeviceChangeEvent.Creation:
                            toBeActivated = !ReferenceEquals(e.Name, null) && e.Name.StartsWith("FendeNex digital Imaging");
                            break;
                        case DeviceChangeEvent.Modification:
                            toBeActivated = !ReferenceEquals(e.Name, null) && e.Name.StartsWith("FendeNex digital Imaging") && (string)e.TargetInstance["Status"] == "OK";
                            toBeDeactivated = !ReferenceEquals(e.Name, null) && e.Name.StartsWith("FendeNex digital Imaging") && (string)e.TargetInstance["Status"] != "OK";
                            break;
                        case DeviceChangeEvent.Deletion:
                            toBeDeactivated = !ReferenceEquals(e.Name, null) && e.Name.StartsWith("FendeNex digital Imaging");
                            break;
                    }

                    if (toBeActivated && !IsDisposing && !IsDisposed)
                    {
                        // A zero ActivatedDelay activates immediately. Otherwise the activation
                        // waits on a pool thread and is abandoned if a teardown occurs or the
                        // connection drops during the wait.
                        if (ActivatedDelay == TimeSpan.Zero)
                        {
                            IsActivated = true;
                            IsActivating = false;
                        }
                        else
                        {
                            QueueUserWorkItem(state =>
                                {
                                    // IsActivating is cleared before the wait, so ConsumeBuffers
                                    // may resume processing while IsActivated is still false.
                                    IsActivating = false;
                                    FinalizeDataIOSignal.Reset();
                                    
                                    if (!FinalizeDataIOSignal.WaitOne(ActivatedDelay) && IsConnected && !IsDisposing && !IsDisposed)
                                        IsActivated = true;
                                }, 
                                state =>
                                {
                                    IsActivating = false;
                                    Log.WriteEntry(this, AppLogEntryType.Warning, "Error queueing background operation");
                                });
                        }
                    }
                    else if (toBeDeactivated && !IsDisposed)
                    {
                        // This is where IsDeactivating ends after a successful SwitchOff. The
                        // IsActivated setter raises Deactivated only if it was previously true.
                        IsDeactivating = false;
                        IsActivated = false;
                        Log.WriteEntry(this, AppLogEntryType.Info, "FendeNex digital Imaging deleted");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteEntry(this, AppLogEntryType.Error, ex.ToString());
            }
        }

        public void Connect(string portName)
        {
            // Public entry point, which always forces reconnect. As a result, a device that is not
            // present leaves the notifiers enabled to connect later instead of throwing.
            Connect(portName, true);
        }

        /// <summary>
        /// Set for the duration of a Connect call. It blocks concurrent Connect calls and makes the
        /// notifier and ConnectAsync skip starting another one.
        /// </summary>
        protected bool IsConnecting { get; private set; }

        protected internal void Connect(string portName, bool forceReconnect = false)
        {
            AssertNotDisposed();

            // The lock on ControlNotifier makes the test-and-set of IsConnecting atomic. A second
            // caller returns silently instead of waiting.
            lock (ControlNotifier)
            {
                if (IsConnecting)
                    return;

                IsActivating = false;
                IsDeactivating = false;

                IsConnecting = true;
            }

            // An existing connection is an error; IsConnecting is cleared before throwing so later
            // attempts are not blocked.
            if (IsConnected)
            {
                IsConnecting = false;
                throw new InvalidOperationException("Already connected");
            }

            Log.WriteEntry(this, AppLogEntryType.Debug, "Connect(" + portName + ", " + forceReconnect + ")");

            // The notifiers are enabled before searching, so a device that appears later still
            // triggers a connect.
            ControlNotifier.IsEnabled = true;
            VideoNotifier.IsEnabled = true;

            try
            {
                try
                {
                    // find device
                    var deviceName = FindFendeNexDigital(portName);

                    if (string.IsNullOrEmpty(deviceName))
                        throw new ArgumentException("No FendeNex digital at " + portName + ".", "portName");

                    // activate device
                    Log.WriteEntry(this, AppLogEntryType.Info, "Connecting to " + deviceName);
                    // The signal is reset before opening the port so the wait in Initialize only
                    // reacts to a teardown of this connection.
                    FinalizeDataIOSignal.Reset();
                    InitializeDataIO(deviceName);

                    // fire event
                    OnConnected(EventArgs.Empty);
                }
                catch (ArgumentException)
                {
                    Log.WriteEntry(this, string.IsNullOrEmpty(portName) ? AppLogEntryType.Warning : AppLogEntryType.Error, "No FendeNex digital detected at " + portName);

                    // An explicit port without forceReconnect turns off automatic detection and
                    // rethrows. In every other case the failure is swallowed and the notifiers
                    // stay armed.
                    if (!string.IsNullOrEmpty(portName) && !forceReconnect)
                    {
                        ControlNotifier.IsEnabled = false;
                        VideoNotifier.IsEnabled = false;
                        throw;
                    }
                }
                catch (Exception e)
                {
                    // Any other failure, including an Initialize failure inside OnConnected, tears
                    // down and retries after ConnectAsync's 5000 ms pre-delay. It retries only
                    // while detection is still enabled.
                    Log.WriteEntry(this, AppLogEntryType.Error, e.ToString());

                    FinalizeDataIO();
                    // IsConnecting is cleared before ConnectAsync because the scheduled attempt
                    // checks it and would otherwise skip.
                    IsConnecting = false;

                    if (ControlNotifier.IsEnabled)
                        ConnectAsync(portName, forceReconnect);
                }
            }
            finally
            {
                IsConnecting = false;
            }
        }

        /// <summary>
        /// Schedules Connect on the thread pool after waiting preDelay milliseconds on
        /// FinalizeDataIOSignal. It does nothing if detection is disabled. The attempt is dropped
        /// if a teardown occurs during the wait, the object is disposing or disposed, detection was
        /// turned off, or a connect is in progress or already done.
        /// </summary>
        protected void ConnectAsync(string portName, bool forceReconnect = false, int preDelay = 5000)
        {
            if (!ControlNotifier.IsEnabled)
                return;

            QueueUserWorkItem(state =>
                    {
                        try
                        {
                            FinalizeDataIOSignal.Reset();

                            if (IsDisposed || IsDisposing || !ControlNotifier.IsEnabled || FinalizeDataIOSignal.WaitOne(preDelay) || IsConnecting || IsConnected)
                                return;

                            // The port name and flag travel as the work item's state array, in the
                            // order given on the final argument below.
                            var args = state as object[];
                            Connect((string)args[0], (bool)args[1]);
                        }
                        catch (Exception e)
                        {
                            Log.WriteEntry(this, AppLogEntryType.Error, "Error reconnecting. Reason: " + e);
                        }
                    },
                    state =>
                    {
                        // A queueing failure throws on the thread that called ConnectAsync, not on
                        // the pool.
                        throw new ApplicationException("Error queueing background operation");
                    }, new object[] { portName, forceReconnect });
        }

        /// <summary>
        /// Disables both notifiers first so nothing reconnects automatically. An activated camera
        /// is switched off through the deferred path with the disconnect flag set: ConsumeBuffers
        /// later runs SwitchOff(true), which waits DeactivateDelay, turns the camera off and then
        /// tears down. Otherwise the port is closed at once.
        /// </summary>
        public void Disconnect()
        {
            // Check if it isn't necessary to proceed
            if (!IsConnected && !ControlNotifier.IsEnabled && !VideoNotifier.IsEnabled)
                return;

            // target/reset state!
            Log.WriteEntry(this, AppLogEntryType.Debug, "Disabling device detection...");
            ControlNotifier.IsEnabled = false;
            VideoNotifier.IsEnabled = false;

            if (IsConnected)
            {
                Log.WriteEntry(this, AppLogEntryType.Debug, "Disconnecting...");

                var isActivated = IsActivated;

                if (isActivated)
                {
                    SwitchOffAsync(true);
                }
                else
                {
                    FinalizeDataIO();
                    OnDisconnected(EventArgs.Empty);
                }
            }
        }

        public bool IsConnected
        {
            // True as soon as InitializeDataIO wires the port, which is before Initialize
            // completes.
            get { return !ReferenceEquals(DataProducer, null); }
        }

        /// <summary>
        /// Throws InvalidOperationException, with the ToString text as its message, unless the
        /// object is live and connected. With throwExceptions false it returns the result instead.
        /// </summary>
        protected internal bool AssertConnected(bool throwExceptions = true)
        {
            var result = !IsDisposing && !IsDisposed && IsConnected;

            if (!result)
                if (throwExceptions)
                    throw new InvalidOperationException(ToString());

            return result;
        }

        public event EventHandler Connected;

        /// <summary>
        /// Runs Initialize before raising Connected. Each failure adds 500 ms to the next
        /// initialize wait, capped at 5000 ms, and rethrows into Connect's retry path; a success
        /// restores InitializeDelay. For example, 1500 ms becomes 2000, then 2500, and so on up to
        /// 5000.
        /// </summary>
        protected virtual void OnConnected(EventArgs e)
        {
            try
            {
                Initialize();
                CurrentInitializeDelay = InitializeDelay;
            }
            catch (Exception)
            {
                CurrentInitializeDelay = TimeSpan.FromMilliseconds(Math.Min(CurrentInitializeDelay.TotalMilliseconds + 500, 5000));
                throw;
            }

            Log.WriteEntry(this, AppLogEntryType.Info, "Connected");

            try
            {
                // Handler exceptions are logged and not propagated, so a faulty subscriber cannot
                // fail the connect.
                var handler = Connected;

                if (handler != null)
                    handler(this, e);
            }
            catch (Exception ex)
            {
                Log.WriteEntry(this, AppLogEntryType.Warning, "Error handling 'Connected' event. Reason: " + ex);
            }
        }

        public event EventHandler Disconnected;

        protected virtual void OnDisconnected(EventArgs e)
        {
            Log.WriteEntry(this, AppLogEntryType.Info, "Disconnected");

            try
            {
                // Handler exceptions are logged only.
                Disconnected?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Log.WriteEntry(this, AppLogEntryType.Warning, "Error handling 'Disconnected' event. Reason: " + ex);
            }
        }

        protected virtual bool IsInitialized { get; private set; }

        /// <summary>
        /// The wait used by the next Initialize call. OnConnected adjusts it after each outcome.
        /// </summary>
        protected virtual TimeSpan CurrentInitializeDelay { get; private set; }

        /// <summary>
        /// Checked again under lock(this) so concurrent callers initialize only once. It first
        /// waits CurrentInitializeDelay and throws if a teardown occurs meanwhile. It then reads
        /// the signature and version, applies or reads the claw detection setting, and finishes
        /// with LEDs off and the camera off.
        /// </summary>
        protected virtual void Initialize()
        {
            if (IsInitialized || !IsConnected)
                return;

            lock (this)
            {
                if (IsConnected && !IsInitialized)
                {
                    Log.WriteEntry(this, AppLogEntryType.Debug, "Initializing...");

                    FinalizeDataIOSignal.Reset();
                    
                    if (FinalizeDataIOSignal.WaitOne(CurrentInitializeDelay) || !IsConnected || IsDisposing || IsDisposed)
                        throw new InvalidOperationException();

                    Log.WriteEntry(this, AppLogEntryType.Debug, "Operating System Version: " + Environment.OSVersion);

                    if (IsWin7OrHigher)
                        Log.WriteEntry(this, AppLogEntryType.Info, "Windows 7 or higher detected!");

                    var signature = GetSignature();
                    var version = GetVersion();
                    // For example, on OS 6.1, version 2.16 gives true, 2.18 gives false and 3.5
                    // gives false. On OS 6.0 it is always false.
                    var firmwareUpdateRequired = version.Major <= 2 && version.Minor < 18 && IsWin7OrHigher;

                    Signature = signature;
                    Version = version;
                    FirmwareUpdateRequired = firmwareUpdateRequired;

                    var clawDetectionActive = false;

                    // Version must already be assigned at this point, because both operational
                    // checks read the Version property.
                    if (AssertOperationalInitialization)
                    {
                        AssertOperationalLedDimValue();
                        clawDetectionActive = AssertOperationalClawDetectionActive();
                    }
                    else
                    {
                        try
                        {
                            clawDetectionActive = GetClawDetectionActive();
                        }
                        catch (Exception)
                        {
                            Log.WriteEntry(this, AppLogEntryType.Info, "Error reading claw detection activity. Assuming it is activated...");
                            IsClawDetectionActive = true;
                        }
                    }

                    IsClawDetectionActive = clawDetectionActive;
                    // IsInitialized is still false here, so resetting IsActivated raises no
                    // Deactivated event to subscribers.
                    IsPickedUp = false;
                    IsActivated = false;

                    SwitchLedOff();
                    SetCameraActive(false);
                    Log.WriteEntry(this, AppLogEntryType.Info, $"{signature} {version} initialized. FirmwareUpdateRequired={firmwareUpdateRequired}, IsClawDetectionActive={clawDetectionActive}");
                    // Set last, so PickedUp, PutDown, Activated and Deactivated stay silent until
                    // the device state above is settled.
                    IsInitialized = true;
                }
            }
        }

        /// <summary>
        /// Reads the dim value and rewrites it with DefaultLedDimValue when it is 0xFF or outside
        /// 6..22. For example, 0x20 (32) is reset to 14 and 0x10 (16) is kept. A
        /// NotSupportedException suppresses the log messages, and any other read failure counts as
        /// 0xFF.
        /// </summary>
        internal void AssertOperationalLedDimValue()
        {
            AssertNotDisposed();
            AssertConnected();

            Log.WriteEntry(this, AppLogEntryType.Info, "Asserting operational LED dimming value...");

            var dimValue = MaxLedDimValue;
            var ledDimValueSupported = true;

            try
            {
                dimValue = GetLedDimValue();
            }
            catch (Exception e)
            {
                ledDimValueSupported = !(e is NotSupportedException);

                if (ledDimValueSupported)
                    Log.WriteEntry(this, AppLogEntryType.Debug, "Could not get LED dimming value. Assuming LEDs are fully dimmed...");
            }

            if (dimValue == MaxLedDimValue || dimValue < 6 || dimValue > 22)
            {
                if (ledDimValueSupported)
                    Log.WriteEntry(this, AppLogEntryType.Warning, "LED's dimmed down to off. Camera seems to be defect. Reset to default value!");

                try
                {
                    SetLedDimValue(DefaultLedDimValue);
                }
                catch (Exception e)
                {
                    // Timeouts and NotSupportedException while writing are silent; any other write
                    // error is logged and then swallowed.
                    if (!(e is TimeoutException) && !(e is NotSupportedException))
                        Log.WriteEntry(this, AppLogEntryType.Error, "Error setting operational LED dimming value");
                }
            }
        }

        /// <summary>
        /// Forces claw detection on for versions with major up to 2 and minor below 17. It forces
        /// it off when major is at least 2 and minor is at least 17. A failed read counts as off.
        /// For example, 2.16 off is enabled, 2.18 on is disabled, and 3.5 is left unchanged.
        /// </summary>
        internal bool AssertOperationalClawDetectionActive()
        {
            // evaluate operational claw detection setting
            var version = Version;

            var claimObjectExists = false;

            try
            {
                claimObjectExists = GetClawDetectionActive();
            }
            catch
            {
            }

            // enforce right state
            var needEnable = version.Major <= 2 && version.Minor < 17 && !claimObjectExists;
            var needDisable = !(version.Major < 2 || version.Minor < 17) && claimObjectExists;

            if (needEnable || needDisable)
            {
                Log.WriteEntry(this, AppLogEntryType.Info, "Override claw detection setting: " + needEnable);

                if (needEnable)
                {
                    claimObjectExists = SetClawDetectionActive(true);
                }
                else
                {
                    // After a disable request, the result is false when the set reply reported
                    // success and stays as read otherwise.
                    claimObjectExists = !SetClawDetectionActive(false) && claimObjectExists;
                }
            }

            return claimObjectExists;
        }

        public event EventHandler PickedUp;

        /// <summary>
        /// The event is logged first, but raised only after initialization and before disposal.
        /// Handler exceptions are logged only.
        /// </summary>
        protected virtual void OnPickedUp(EventArgs e)
        {
            Log.WriteEntry(this, AppLogEntryType.Info, "Picked up");

            if (!IsInitialized || IsDisposed)
                return;

            try
            {
                PickedUp?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Log.WriteEntry(this, AppLogEntryType.Warning, "Error handling 'PickedUp' event. Reason: " + ex);
            }
        }

        public event EventHandler PutDown;

        /// <summary>
        /// Same gating as OnPickedUp.
        /// </summary>
        protected virtual void OnPutDown(EventArgs e)
        {
            Log.WriteEntry(this, AppLogEntryType.Info, "Put down");

            if (!IsInitialized || IsDisposed)
                return;

            try
            {
                PutDown?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Log.WriteEntry(this, AppLogEntryType.Warning, "Error handling 'PutDown' event. Reason: " + ex);
            }
        }

        /// <summary>
        /// Set by ConsumeBuffers from the last pickup character and reset to false by Initialize.
        /// </summary>
        public bool IsPickedUp { get; private set; }

        private bool _IsActivated;

        public bool IsActivated
        {
            get { return _IsActivated; }
            // Raises Activated or Deactivated only on an actual change, so assigning the current
            // value has no effect.
            private set
            {
                if (value != _IsActivated)
                {
                    _IsActivated = value;
                    Log.WriteEntry(this, AppLogEntryType.Info, value ? "FendeNex digital Imaging activated" : "FendeNex digital Imaging deactivated");

                    if (value)
                        OnActivated(EventArgs.Empty);
                    else
                        OnDeactivated(EventArgs.Empty);
                }
            }
        }

        public event EventHandler Activated;

        protected virtual void OnActivated(EventArgs e)
        {
            // Suppressed before initialization, which hides the state changes made inside
            // Initialize.
            if (!IsInitialized)
                return;

            try
            {
                Activated?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Log.WriteEntry(this, AppLogEntryType.Warning, "Error handling 'Activated' event. Reason: " + ex);
            }
        }

        public event EventHandler Deactivated;

        protected virtual void OnDeactivated(EventArgs e)
        {
            if (!IsInitialized)
                return;

            try
            {
                Deactivated?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Log.WriteEntry(this, AppLogEntryType.Warning, "Error handling 'Deactivated' event. Reason: " + ex);
            }
        }

        /// <summary>
        /// Return True = ok, False = error
        /// </summary>
        /// <param name="activateCamera"></param>
        /// <returns></returns>
        public bool SetCameraActive(bool activateCamera)
        {
            // Sends "o" to turn the camera on or "p" to turn it off, with the 10 s timeout from
            // ResponseTimeouts. A timeout throws TimeoutException. IsActivated is not changed
            // here; it follows the video notifier.
            AssertNotDisposed();
            AssertConnected();

            Log.WriteEntry(this, AppLogEntryType.Info, activateCamera ? "Activating FendeNex digital Imaging" : "Deactivating FendeNex digital Imaging");

            var result = AwaitResponse(activateCamera ? "o" : "p", ControllerTaskState.SetCameraActiveRequested, ControllerTaskState.SetCameraActiveTimeout);
            return !ReferenceEquals(result, null) && (bool)result;
        }

        /// <summary>
        /// Return True = ok, False = not ok
        /// </summary>
        /// <returns></returns>
        public bool GetCameraActive()
        {
            // Does not talk to the controller; it reports whether WMI currently lists any matching
            // imaging device.
            AssertNotDisposed();
            AssertConnected();

            var deviceIDSet = FindFendeNexDigitalImaging();
            return deviceIDSet.Length > 0;
        }

        public string GetSignature()
        {
            AssertNotDisposed();
            AssertConnected();

            // Sends "v" and returns the assembled text, parsed as shown in DataProducer_Data.
            var response = AwaitResponse("v", ControllerTaskState.GetSignatureRequested, ControllerTaskState.GetSignatureTimeout);
            return (string)response;
        }

        public virtual string Signature { get; private set; }

        public Version GetVersion()
        {
            AssertNotDisposed();
            AssertConnected();

            // Sends "4". The result is null when the third reply byte is not 1.
            var response = AwaitResponse("4", ControllerTaskState.GetVersionRequested, ControllerTaskState.GetVersionTimeout);
            return (Version)response;
        }

        public virtual Version Version { get; private set; }

        /// <summary>
        /// Range is 0x06 (totally undimmed) - 0x16 (totally dimmed) so inverse
        /// 255 (0xFF) = ERROR
        /// </summary>
        /// <returns>Byte 0x06-0x16</returns>
        public byte GetLedDimValue()
        {
            AssertNotDisposed();
            AssertConnected();

            // Relies on the Version property set by Initialize. Versions with major up to 2 and
            // minor below 17 throw NotSupportedException before anything is sent.
            if (Version.Major <= 2 && Version.Minor < 17)
                throw new NotSupportedException();

            var response = AwaitResponse("D", ControllerTaskState.GetLedDimValueRequested, ControllerTaskState.GetLedDimValueTimeout);
            return !ReferenceEquals(response, null) ? (byte)response : MaxLedDimValue;
        }

        /// <summary>
        /// Range is actually 0x06 (totally undimmed) - 0x16 (totally dimmed) so inverse
        /// 0xFF = error
        /// </summary>
        /// <param name="value"> </param>
        public bool SetLedDimValue(byte value)
        {
            AssertNotDisposed();
            AssertConnected();

            Log.WriteEntry(this, AppLogEntryType.Info, "Setting LED Dimming value: 0x" + value.ToString("X2"));

            // A two-byte request: 'd' followed by the raw dim value.
            var request = new byte[] { Convert.ToByte('d'), value };
            var response = AwaitResponse(request, ControllerTaskState.SetLedDimValueRequested, ControllerTaskState.SetLedDimValueTimeout);

            return !ReferenceEquals(response, null) && (bool)response;
        }

        public void SwitchLedOff()
        {
            AssertNotDisposed();
            AssertConnected();

            Log.WriteEntry(this, AppLogEntryType.Debug, "Switching LEDs off...");

            //'ö'Total off
            Send(new[] { Convert.ToByte('ö') });
        }

        /// <summary>
        /// Returns status of camera object (True = attached/not deactivated/(interference)-blocked, False = present/not activated/(inteference)-not-blocked)
        /// </summary>
        /// <returns></returns>
        public bool GetClawDetectionActive()
        {
            AssertNotDisposed();
            AssertConnected();

            // Sends "A" to the controller. This is unrelated to the 'A' characters in
            // SwitchRequestBuffer, which never leave the process.
            var response = AwaitResponse("A", ControllerTaskState.GetClawDetectionActiveRequested, ControllerTaskState.GetClawDetectionActiveTimeout);
            return !ReferenceEquals(response, null) && (bool)response;
        }

        /// <summary>
        /// Claw detection enable / disable
        /// </summary>
        /// <param name="isActive">True/False</param>
        public bool SetClawDetectionActive(bool isActive)
        {
            AssertNotDisposed();
            AssertConnected();

            Log.WriteEntry(this, AppLogEntryType.Info, isActive ? "Activating FendeNex digital Claw Detection" : "Deactivating FendeNex digital Claw Detection");

            // Sends 'a' followed by 0x00 to enable or 0x01 to disable. The reply counts as success
            // when its last byte is 0x01.
            var request = new[] { Convert.ToByte('a'), isActive ? (byte)0x00 : (byte)0x01 };
            var response = AwaitResponse(request, ControllerTaskState.SetClawDetectionActiveRequested, ControllerTaskState.SetClawDetectionActiveTimeout);

            // The cached flag changes only when a reply arrived; a timeout throws before this
            // point.
            if (!ReferenceEquals(response, null))
            {
                IsClawDetectionActive = (bool)response;
            }

            return !ReferenceEquals(response, null) && (bool)response;
        }

        public bool IsClawDetectionActive { get; private set; }

        private bool _AssertOperationalInitialization;

        public bool AssertOperationalInitialization
        {
            get { return _AssertOperationalInitialization; }
            set
            {
                // Assigning the current value is always accepted, but a different value throws
                // once initialized.
                if (value != _AssertOperationalInitialization)
                {
                    if (IsInitialized)
                        throw new InvalidOperationException("Operation invalid once initialized. Please disconnect and try again.");

                    _AssertOperationalInitialization = value;
                }
            }
        }

        /// <summary>
        /// Base wait before Initialize queries the controller. A successful connect resets
        /// CurrentInitializeDelay to it.
        /// </summary>
        [DefaultValue(typeof(TimeSpan), "15000000")]
        public TimeSpan InitializeDelay { get; set; }

        /// <summary>
        /// Quiet period that ConsumeBuffers needs before it processes a buffer, and also the
        /// longest sleep between its passes.
        /// </summary>
        [DefaultValue(typeof(TimeSpan), "1000000")]
        public TimeSpan ClawDelay { get; set; }

        /// <summary>
        /// Wait after the imaging device appears before IsActivated becomes true; zero activates
        /// immediately.
        /// </summary>
        [DefaultValue(typeof(TimeSpan), "2500000")]
        public TimeSpan ActivatedDelay { get; set; }

        /// <summary>
        /// Wait in SwitchOff after the LEDs go off and before the camera is deactivated.
        /// </summary>
        [DefaultValue(typeof(TimeSpan), "15000000")]
        public TimeSpan DeactivateDelay { get; set; }

        public bool FirmwareUpdateRequired { get; private set; }

        /// <summary>
        /// True while a debounced switch-on is in progress. While true, ConsumeBuffers leaves both
        /// buffers untouched.
        /// </summary>
        public bool IsActivating { get; private set; }

        /// <summary>
        /// Deferred: the request is appended to SwitchRequestBuffer and carried out by ConsumeBuffers after
        /// ClawDelay of quiet.
        /// </summary>
        public void SwitchOnAsync()
        {
            AssertNotDisposed();
            AssertConnected();

            if (IsDisposing)
                return;

            lock (SwitchRequestBufferSync)
            {
                Log.WriteEntry(this, AppLogEntryType.Info, "Activation scheduled for deferred execution");
                SwitchRequestBufferLastUpdate = DateTime.Now;
                // Several calls within one quiet window collapse into a single action chosen by
                // the last character in the buffer.
                SwitchRequestBuffer += "A";
            }
        }

        /// <summary>
        /// Runs on the ConsumeBuffers thread. If the imaging device is already present it marks the
        /// camera activated directly. Otherwise it sends the camera-on command and leaves
        /// IsActivating set until the video notifier reports the device.
        /// </summary>
        protected void SwitchOn()
        {
            Log.WriteEntry(this, AppLogEntryType.Info, "Switching on FendeNex digital Imaging...");

            if (AssertOperationalInitialization)
            {
                AssertOperationalLedDimValue();
                IsClawDetectionActive = AssertOperationalClawDetectionActive();
            }
            
            var cameraActive = GetCameraActive();

            if (!cameraActive)
            {
                Log.WriteEntry(this, AppLogEntryType.Debug, "Activating camera...");
                SetCameraActive(true);
            }
            else
            {
                IsActivated = true;
                IsActivating = false;
            }
        }

        public bool IsDeactivating { get; private set; }

        public void SwitchOffAsync(bool andDisconnect = false)
        {
            AssertNotDisposed();
            AssertConnected();

            lock (SwitchRequestBufferSync)
            {
                Log.WriteEntry(this, AppLogEntryType.Info, "Activation scheduled for deferred execution");
                SwitchRequestBufferLastUpdate = DateTime.Now;
                // 'ä' makes ConsumeBuffers pass andDisconnect to SwitchOff, provided it is the
                // last off character in the buffer.
                SwitchRequestBuffer += andDisconnect ? "ä" : "a";
            }
        }

        /// <summary>
        /// Turns the LEDs off at once. When the imaging device is present, a pool thread clears
        /// IsActivated, waits DeactivateDelay, sends camera-off and optionally tears down.
        /// IsDeactivating then stays set until the video notifier reports the device gone. When the
        /// device is absent, both flags are cleared here.
        /// </summary>
        protected void SwitchOff(bool andDisconnect = false)
        {
            Log.WriteEntry(this, AppLogEntryType.Info, "Switching off FendeNex digital Imaging...");
            SwitchLedOff();

            var cameraActive = GetCameraActive();

            if (cameraActive)
            {
                QueueUserWorkItem(state =>
                                  {
                                        try
                                        {
                                            IsActivated = false;
                                            FinalizeDataIOSignal.Reset();

                                            // A teardown during the wait, or a lost connection,
                                            // ends the work item without sending camera-off.
                                            if (FinalizeDataIOSignal.WaitOne(DeactivateDelay) || !IsConnected || IsDisposing || IsDisposed)
                                                return;
                                            
                                            Log.WriteEntry(this, AppLogEntryType.Debug, "Deactivating camera...");
                                            SetCameraActive(false);

                                            if (andDisconnect)
                                            {
                                                Log.WriteEntry(this, AppLogEntryType.Debug, "Disconnecting...");

                                                FinalizeDataIO();
                                                OnDisconnected(EventArgs.Empty);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            // On failure only IsDeactivating is cleared, so
                                            // ConsumeBuffers can resume.
                                            IsDeactivating = false;
                                            Log.WriteEntry(this, AppLogEntryType.Error, "Error deactivating FendeNex digital Imaging. Reason: " + e);
                                        }
                                  }, 
                                  state =>
                                  {
                                      // A queueing failure throws on the ConsumeBuffers thread,
                                      // where the catch in the loop clears both switch flags.
                                      throw new ApplicationException("Error queueing background operation");
                                  });
            }
            else
            {
                IsDeactivating = false;
                IsActivated = false;
            }
        }

        #endregion

        #region Protected Methods

        public override string ToString()
        {
            // Includes the port name while connected. The Assert methods use this text as their
            // exception message.
            var serialPort = DataProducer as SerialPort;
            return !ReferenceEquals(serialPort, null) ? "FendeNex digital (" + serialPort.PortName + ")" : "FendeNex digital";
        }

        /// <summary>
        /// Per-request reply timeouts. The Nop entry serves as the fallback for requests without
        /// their own entry.
        /// </summary>
        protected internal IDictionary<ControllerTaskState, TimeSpan> ResponseTimeouts { get; [EditorBrowsable(EditorBrowsableState.Advanced)][Browsable(false)]set; }

        /// <summary>
        /// Holds the timeout chosen for the most recent request.
        /// </summary>
        protected virtual TimeSpan ResponseTimeout { get; set; }

        private object AwaitResponse(string request, ControllerTaskState stateBeforeTimeout, ControllerTaskState stateAfterTimeout)
        {
            var consumer = DataConsumer as System.IO.Ports.SerialPort;
            var encoding = consumer != null ? consumer.Encoding : new ASCIIEncoding();
            // Encodes the command text with the port's encoding when the port is a
            // System.IO.Ports.SerialPort and with ASCII otherwise, so "v" becomes one byte.
            return AwaitResponse(encoding.GetBytes(request), stateBeforeTimeout, stateAfterTimeout);
        }

        private object AwaitResponse(byte[] request, ControllerTaskState stateBeforeTimeout, ControllerTaskState stateAfterTimeout)
        {
            lock (AwaitSyncRoot)
            {
                // The timeout is the request's own entry if present, else the Nop entry, else 1 s.
                ResponseTimeout = ResponseTimeouts.ContainsKey(stateBeforeTimeout) ? ResponseTimeouts[stateBeforeTimeout] : ResponseTimeouts.ContainsKey(ControllerTaskState.Nop) ? ResponseTimeouts[ControllerTaskState.Nop] : TimeSpan.FromSeconds(1);

                TaskStateEvent.Reset();
                ResponseFinishedEvent.Reset();
                // TaskState is set before sending so reply bytes reach the matching parser case.
                // Stale results and buffers for this request are removed first.
                TaskState = stateBeforeTimeout;
                TaskResult.Remove(stateBeforeTimeout);
                TaskBuffer.Remove(stateBeforeTimeout);

                try
                {
                    // Send swallows write errors and tears the port down itself, so a failed write
                    // shows up here as a timeout.
                    Send(request);

                    if (!TaskStateEvent.WaitOne(ResponseTimeout, false))
                    {
                        // On timeout TaskState moves to the timeout state and stays there until
                        // the next request. Bytes arriving meanwhile match no case and are
                        // dropped, including pickup characters.
                        TaskState = stateAfterTimeout;
                        ResponseFinishedEvent.Set();
                        throw new TimeoutException();
                    }
                }
                catch (Exception e)
                {
                    Log.WriteEntry(this, AppLogEntryType.Error, "Error awaiting response to " + stateBeforeTimeout + ". Reason: " + e);
                    throw;
                }
                finally
                {
                    TaskBuffer.Remove(stateBeforeTimeout);
                    ResponseFinishedEvent.Set();
                }
            }

            // The result is read after the lock is released; a missing entry gives null, which the
            // callers map to false, 0xFF or null.
            return !TaskResult.ContainsKey(stateBeforeTimeout) ? null : TaskResult[stateBeforeTimeout];
        }

        /// <summary>
        /// Stores the result only while TaskState still equals the expected request, and logs a
        /// warning otherwise. It switches back to Nop before signalling, so bytes that follow are
        /// treated as pickup data again.
        /// </summary>
        private void FinishResponse(ControllerTaskState stateExpected, object result)
        {
            if (TaskState == stateExpected)
            {
                TaskResult[stateExpected] = result;
                TaskState = ControllerTaskState.Nop;
                TaskStateEvent.Set();
            }
            else
            {
                Log.WriteEntry(this, AppLogEntryType.Warning, "Camera disregards protocol handshake");
            }
        }

        private ControllerTaskState TaskState { get; set; }

        /// <summary>
        /// Makes up to retries queueing attempts and waits retryInterval ms on FinalizeDataIOSignal
        /// between failures. A teardown stops the retries early. If no attempt succeeds,
        /// enqueueFailed is invoked with state. With the defaults that is at most 10 tries about 10
        /// ms apart.
        /// </summary>
        private void QueueUserWorkItem(WaitCallback callBack, Action<object> enqueueFailed = null, object state = null, int retries = 10, int retryInterval = 10)
        {
            var retry = 0;
            var result = false;

            while (retry++ < retries && !result)
            {
                result = ThreadPool.QueueUserWorkItem(callBack, state);

                if (!result && FinalizeDataIOSignal.WaitOne(retryInterval))
                    break;
            }

            if (!result && !ReferenceEquals(enqueueFailed, null))
                enqueueFailed(state);
        }
        #endregion
    }
}
