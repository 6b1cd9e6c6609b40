/*
 * Manages one HID device opened as an overlapped file. Connect finds the device path in the
 * SetupAPI HID interface list, opens it, reads the report sizes from its capabilities and wraps
 * the handle in an asynchronous FileStream. From then on ReadCompleted raises InputReportReceived
 * and calls BeginRead again, until a read fails or the stream is gone. A failure disconnects, and
 * while AutoConnect is on it either queues another Connect on the thread pool or arms a
 * DeviceChangeNotifier whose events start one. DisconnectSignal is shared by these paths so that
 * Disconnect cancels pending delayed reconnects, and a null Notifier marks the instance as
 * disposed.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using Evvovik.Diagnostics;
using Evvovik.IO.Properties;

#endregion

namespace Evvovik.IO.Usb.Hid
{
    /// <summary>
    ///     A generic HID device.
    /// </summary>
    public class HumanInterfaceDevice : Win32, IDisposable
    {
        private static readonly IAppLog AppLog = AppLogManager.GetLogger(typeof (HumanInterfaceDevice));

        /// <summary>
        /// Backing delegate for Connected; its add and remove accessors update it with a
        /// compare-exchange loop instead of a lock.
        /// </summary>
        private EventHandler _Connected;
        private EventHandler _Disconnected;
        /// <summary>
        /// Backing field for AutoConnect; every failure path reads it to decide whether a reconnect
        /// is scheduled.
        /// </summary>
        private bool _AutoConnect = true;
        /// <summary>
        /// Manual-reset event that Disconnect sets and each queued connect attempt resets. Waiting
        /// on it gives ConnectAsync and QueueUserWorkItem delays that Disconnect can cancel.
        /// </summary>
        protected internal readonly ManualResetEvent DisconnectSignal = new ManualResetEvent(false);
        private EventHandler<ReadFaultedEventArgs> _ReadFaulted;

        /// <summary>
        ///     This class should be instantiated by HidDevices.
        /// </summary>
        public HumanInterfaceDevice() : base()
        {
            var notifier = new DeviceChangeNotifier();
            // Device arrivals and status changes reported by the notifier go to DeviceChanged,
            // which schedules a connect.
            notifier.DeviceChanged += DeviceChanged;

            Notifier = notifier;

            // _AutoConnect already starts true, so the setter sees no change and leaves
            // Notifier.IsEnabled as it is. The notifier is switched on later by a Connect that
            // cannot find the device, or by toggling AutoConnect.
            AutoConnect = true;
        }


        #region IDisposable Members

        /// <summary>
        ///     Releases all unmanaged and managed resources efficiently.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Once Dispose has run, the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        ~HumanInterfaceDevice()
        {
            try
            {
                // Takes the same disconnect-and-release path as Dispose; any exception is logged
                // as a warning instead of escaping the finalizer thread.
                Dispose(false);

            }
            catch (Exception exc)
            {
                AppLog.WriteEntry(this, AppLogEntryType.Warning, "Error finalizing " + DeviceName + ". " + exc);
            }
        }

            
        protected internal bool IsDisposing { get; set; }

        public virtual bool IsDisposed
        {
            // Besides the constructor, only Dispose assigns Notifier, and it sets it to null, so a
            // null notifier means disposed.
            get { return Notifier == null; }
        }

        /// <summary>
        ///     Releases all resources used by this
        ///     <see cref="HumanInterfaceDevice" />
        ///     .
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Returns at once while a dispose is flagged as running; the disposing argument itself
            // is never consulted.
            if (IsDisposing) 
                return;
            try
            {
                // Must run before Notifier is cleared, because Disconnect returns immediately once
                // IsDisposed is true. It raises Disconnected if a device was open.
                Disconnect();
                
                if (Notifier != null)
                {
                    Notifier.Dispose();
                    Notifier = null;
                }
            }
            finally
            {
                IsDisposing = false;
            }
        }

        /// <summary>
        /// Returns true while not disposed. Once disposed it either throws ObjectDisposedException
        /// named after DeviceName or, with throwException false, returns false, which Disconnect
        /// uses to exit quietly.
        /// </summary>
        protected bool AssertNotDisposed(bool throwException = true)
        {
            var result = !IsDisposed;
            if (!result)
            {
                if (throwException)
                {
                    throw new ObjectDisposedException(DeviceName);
                }
            }
            return result;
        }


        #endregion

        /// <summary>
        ///     Gets the length, in bytes, of the input reports.
        /// </summary>
        public virtual int InputReportLength { get; protected set; }

        /// <summary>
        ///     Gets the length, in bytes, of the output reports.
        /// </summary>
        public virtual int OutputReportLength { get; protected set; }

        /// <summary>
        ///     The name of the device to be connected (e.g. "VID_04D8&amp;PID_003F")
        /// </summary>
        public virtual string DeviceName { get; set; }

        /// <summary>
        ///     Gets the full device name to which the device is connected (located automatically by DeviceName).
        /// </summary>
        public virtual string FullDeviceName { get; protected set; }

        /// <summary>
        ///     Gets the open device file handle of the device.
        /// </summary>
        protected virtual SafeFileHandle DeviceHandle { get; set; }

        /// <summary>
        ///     Gets the device file as a stream, compatible with asynchronous I/O.
        /// </summary>
        protected virtual Stream File { get; set; }

        protected virtual DeviceChangeNotifier Notifier { get; private set; }

        public bool AutoConnect
        {
            get { return _AutoConnect; }
            set
            {
                // Only a real change reaches the notifier, so assigning the current value does
                // nothing. The field is still updated when Notifier is null after Dispose.
                if (AutoConnect != value)
                {
                    if (Notifier != null)
                        Notifier.IsEnabled = value;
                    _AutoConnect = value;
                }
            }
        }

        private void DeviceChanged(object sender, DeviceChangeEventArgs e)
        {
            AppLog.WriteEntry(this, AppLogEntryType.Information, "Device Changed: " + e);
            // Creation events, and modifications whose Status reads OK, both count as the device
            // becoming usable; any other event is only logged.
            if (e.Event == DeviceChangeEvent.Creation || 
                (e.Event == DeviceChangeEvent.Modification && (string)e.TargetInstance["Status"] == "OK"))
            {
                // Backslashes in the device ID become '#', e.g. HID\VID_04D8&PID_003F\x becomes
                // HID#VID_04D8&PID_003F#x, the form found in device paths. A Disconnect during the
                // 50 ms delay cancels the attempt.
                ConnectAsync(50, e.DeviceId.Replace("\\", "#"));
            }
        }

        /// <summary>
        ///     Gets a value that indicates whether the device is connecting (asynchronously).
        /// </summary>
        protected bool IsConnecting { get; private set; }


        /// <summary>
        ///     Connects (blocking) to the device using the specified <see cref="DeviceName" />.
        /// </summary>
        public virtual void Connect()
        {
            Connect(DeviceName);
        }

        /// <summary>
        ///     Connects (blocking) to the device using the specified device name.
        /// </summary>
        /// <param name="deviceName">The device name.</param>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="deviceName" /> is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        ///     <paramref name="deviceName" /> is empty.
        /// </exception>
        /// <exception cref="HidException">
        ///     Could not connect to the specified device.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        ///     Already connecting.
        /// </exception>
        public virtual void Connect(string deviceName)
        {
            // Validation and the IsConnecting guard run before the try block, so their exceptions
            // bypass the cleanup and retry logic below.
            AssertNotDisposed(true);

            if (deviceName == null)
                throw new ArgumentNullException("deviceName");

            if (deviceName == string.Empty)
                throw new ArgumentException("deviceName");

            var notifier = Notifier;

            if (IsConnecting)
                throw new InvalidOperationException("Already connecting");

            // Checked once without a lock and again under the notifier's lock, so two threads
            // racing into Connect cannot both claim the connecting state.
            if (notifier != null)
                lock (notifier)
                {
                    if (IsConnecting)
                        throw new InvalidOperationException("Already connecting");
                    IsConnecting = true;
                }

            // Also covers a null notifier, where no lock was taken.
            IsConnecting = true;

            string fullName = null;

            try
            {
                // The first name passed in becomes DeviceName. Later calls with other names search
                // by the argument, but the notifier pattern and parameterless retries keep using
                // this DeviceName.
                if (string.IsNullOrEmpty(DeviceName))
                {
                    DeviceName = deviceName;
                }

                if (notifier != null)
                {
                    // Notifications are paused while connecting; the catch below switches them
                    // back on only after a not-found failure.
                    notifier.IsEnabled = false;

                    if (!DeviceName.StartsWith("HID"))
                    {
                        // A verbatim string, so the pattern holds two backslashes:
                        // VID_04D8&PID_003F yields HID\\VID_04D8&PID_003F.
                        notifier.SearchPattern = @"HID\\" + DeviceName;
                    }
                    else
                    {
                        // A name already in path form, such as HID#VID_04D8&PID_003F, is turned
                        // back into instance form with backslashes.
                        notifier.SearchPattern = DeviceName.Replace("#", "\\");
                    }
                }

                var deviceNames = FindFullDeviceNames(deviceName);

                // Only the first match is used; with several matching devices attached, the choice
                // follows SetupAPI enumeration order.
                fullName = deviceNames != null && deviceNames.Length > 0
                    ? deviceNames[0]
                    : null;

                AppLog.WriteEntry(this, AppLogEntryType.Information, "Connecting to device " + deviceName + " at " + fullName);
                if (string.IsNullOrEmpty(fullName))
                {
                    // The inner ArgumentException is the marker the catch block uses to tell
                    // not-found apart from other failures.
                    throw new HidException(
                        string.Format(CultureInfo.CurrentCulture, Resources.DeviceNotFound, deviceName),
                        new ArgumentException(deviceName));
                }

                // Read/write open with share mode 0 (no sharing) in overlapped mode, which the
                // asynchronous FileStream below needs.
                DeviceHandle = CreateFile(
                    fullName,
                    0xC0000000u, // GENERIC_READ | GENERIC_WRITE
                    0x0,
                    IntPtr.Zero,
                    3u, // OPEN_EXISTING
                    0x40000000u, // FILE_FLAG_OVERLAPPED
                    IntPtr.Zero);

                if (!DeviceHandle.IsInvalid)
                {
                    FullDeviceName = fullName;

                    IntPtr readHandle;
                    // Preparsed data is only needed to read the capabilities; the finally block
                    // frees it whether or not the setup succeeds.
                    if (HidD_GetPreparsedData(DeviceHandle, out readHandle))
                    {
                        try
                        {
                            HIDP_CAPS capabilities;
                            HidP_GetCaps(readHandle, out capabilities);

                            InputReportLength = capabilities.InputReportByteLength;
                            OutputReportLength = capabilities.OutputReportByteLength;

                            // The stream is asynchronous to match FILE_FLAG_OVERLAPPED, and
                            // assigning File is what makes IsConnected true.
                            File = new FileStream(DeviceHandle, FileAccess.ReadWrite, InputReportLength, true);
                            // Passing true lets a failure to start the read loop reach the catch
                            // below. By then BeginRead has already disconnected and queued a 100
                            // ms reconnect, so IsConnecting is false there and no second retry is
                            // scheduled.
                            BeginRead(true);
                            OnConnected(EventArgs.Empty);

                            // A Connected handler may call Disconnect, which clears File; that
                            // case is reported as a failure of this Connect.
                            if (!IsConnected)
                            {
                                throw new Exception("Connection closed abnormally while handling OnConnected event");
                            }

                            AppLog.WriteEntry(this, AppLogEntryType.Information, "Connected to device " + deviceName + " at " + fullName);

                            // Cleared here only on success; the failure paths clear it through
                            // Disconnect.
                            IsConnecting = false;
                            return;
                        }
                        finally
                        {
                            HidD_FreePreparsedData(ref readHandle);
                        }
                    }

                    // capabilities lookup failed.
                    throw new HidException(Resources.GetPreparsedDataFailed, Marshal.GetLastWin32Error());
                }

                // The invalid handle is dropped, so IsConnected and Disconnect see no open device.
                File = null;
                DeviceHandle = null;
                throw new HidException(Resources.FailedToCreateDeviceFile, Marshal.GetLastWin32Error());
            }
            catch (Exception e)
            {
                // Taken before Disconnect resets the flag. A false value means BeginRead or a
                // Connected handler has already torn the connection down, so no cleanup or retry
                // happens here.
                var isConnecting = IsConnecting;
                if (isConnecting)
                {
                    // Passing false keeps Disconnected from being raised for an attempt that
                    // failed; this call also disables the notifier.
                    Disconnect(false);
                }

                AppLog.WriteEntry(this, AppLogEntryType.Error, "Error connecting to/initializing device " + fullName + ". Reason: " + e);

                // try again
                if (isConnecting)
                {
                    var notFound = (e is HidException) && (e.InnerException is ArgumentException);

                    // A missing device waits for the notifier's arrival event instead of polling.
                    // Disconnect just disabled the notifier, so it is switched back on here.
                    if (AutoConnect && notFound && notifier != null)
                    {
                        AppLog.WriteEntry(this, AppLogEntryType.Information, "Enabling automatic reconnection on device arrival.");
                        notifier.IsEnabled = true;
                    }
                    else if (AutoConnect && !notFound)
                    {
                        AppLog.WriteEntry(this, AppLogEntryType.Information, "Trying again in a few seconds...");
                        // Any other failure is retried after the default 5000 ms delay, and the
                        // original exception is still rethrown to the caller.
                        ConnectAsync();
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// Schedules a Connect on the thread pool after preDelay milliseconds; deviceName, when
        /// given, overrides DeviceName for that one attempt only.
        /// </summary>
        private void ConnectAsync(int preDelay = 5000, string deviceName = null)
        {
            if (!AutoConnect)
                return;

            // If the pool refuses the item on every try, the failure callback throws
            // ApplicationException on the calling thread.
            QueueUserWorkItem(state =>
                {
                    try
                    {
                        // The reset happens inside the work item, so only a Disconnect during the
                        // delay cancels this attempt, not one issued before the item started.
                        DisconnectSignal.Reset();
                        // Evaluated left to right: disposal and AutoConnect are checked before the
                        // wait, connection state after it. A connection made elsewhere during the
                        // delay is therefore not repeated. WaitOne returns true only when
                        // DisconnectSignal is set.
                        if (IsDisposing || IsDisposed || !AutoConnect || DisconnectSignal.WaitOne(preDelay) ||
                            IsConnecting || IsConnected)
                        {
                            return;
                        }

                        if (IsDisposing || IsDisposed)
                            return;

                        // A failing Connect has already scheduled its own retry or armed the
                        // notifier, so this catch only logs.
                        Connect(!string.IsNullOrEmpty(deviceName) ? deviceName : DeviceName);
                    }
                    catch (Exception e)
                    {
                        AppLog.WriteEntry(this, AppLogEntryType.Error, "Error reconnecting. Reason: " + e);
                    }
                },
                _ => { throw new ApplicationException("Error queueing background operation"); });
        }

        /// <summary>
        ///     Gets a value that indicates whether the device is connected, or not.
        /// </summary>
        public virtual bool IsConnected
        {
            // File is assigned only after the handle and capabilities are in place, and Disconnect
            // clears it before closing anything.
            get { return File != null; }
        }

        /// <summary>
        ///     Occurs when connected to the device.
        /// </summary>
        public event EventHandler Connected
        {
            add
            {
                EventHandler previousHandler;
                EventHandler currentHandler = this._Connected;
                do
                {
                    previousHandler = currentHandler;
                    EventHandler handler = (EventHandler) Delegate.Combine(previousHandler, value);
                    // Publishes the combined list only if no other thread changed the delegate
                    // since it was read; otherwise the loop retries with the newer list.
                    currentHandler = Interlocked.CompareExchange(ref this._Connected, handler, previousHandler);
                } while (currentHandler != previousHandler);
            }

            remove
            {
                EventHandler previousHandler;
                EventHandler currentHandler = this._Connected;
                do
                {
                    previousHandler = currentHandler;
                    EventHandler handler = (EventHandler) Delegate.Remove(previousHandler, value);
                    // Same loop for removal; removing a handler that is not subscribed leaves the
                    // list unchanged.
                    currentHandler = Interlocked.CompareExchange(ref this._Connected, handler, previousHandler);
                } while (currentHandler != previousHandler);
            }
        }

        /// <summary>
        ///     Raises the <see cref="Connected" /> event.
        /// </summary>
        /// <param name="e">
        ///     The <see cref="EventArgs" /> instance containing the event data.
        /// </param>
        protected virtual void OnConnected(EventArgs e)
        {
            // Copying to a local keeps a concurrent unsubscribe from nulling the delegate between
            // the check and the call.
            var handler = this._Connected;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        ///     Disconnects from the device and releases all resources.
        /// </summary>
        public virtual void Disconnect()
        {
            Disconnect(true);
        }

        /// <summary>
        ///     Disconnects from the device and releases all resources.
        /// </summary>
        protected virtual void Disconnect(bool onDisconnected = true)
        {
            // Returns quietly once disposed, which is why Dispose calls this before clearing
            // Notifier.
            if (!AssertNotDisposed(false))
                return;

            // Resets the connecting state that Connect's catch checks, and lets a later
            // ConnectAsync proceed.
            IsConnecting = false;

            // State is captured and the properties nulled before anything is closed. A concurrent
            // ReadCompleted then finds no File and returns instead of touching a closed stream.
            var wasConnected = IsConnected;
            var file = File;
            var notifier = Notifier;
            var deviceHandle = DeviceHandle;

            // Keeps device events from reconnecting after a disconnect; Connect's catch switches
            // it back on only after a not-found failure.
            if (notifier != null) 
                notifier.IsEnabled = false;

            File = null;
            DeviceHandle = null;

            try
            {
                try
                {
                    // Close errors are swallowed, so the handle release and the signal below still
                    // run.
                    if (file != null)
                        file.Close();
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                // SECONDARY: If the device handle still exists, release it.
                try
                {
                    // Covers a handle that never got a FileStream, such as when the preparsed-data
                    // lookup failed in Connect.
                    if (deviceHandle != null)
                        deviceHandle.Dispose();
                }
                catch
                {
                }
                finally
                {
                    // Wakes any ConnectAsync delay or QueueUserWorkItem retry wait, cancelling
                    // pending reconnects; the checks avoid setting a closed handle.
                    if (!DisconnectSignal.SafeWaitHandle.IsClosed && !DisconnectSignal.SafeWaitHandle.IsInvalid)
                        DisconnectSignal.Set();
                }
            }


            // Only the loss of an open connection is reported, and only when onDisconnected is
            // true; Connect's failure path passes false.
            if (wasConnected)
            {
                // notify disconnected
                if (onDisconnected)
                    this.OnDisconnected(EventArgs.Empty);
            }
        }

        /// <summary>
        ///     Occurs when this instance has been disconnected.
        /// </summary>
        public event EventHandler Disconnected
        {
            add
            {
                EventHandler previousHandler;
                EventHandler currentHandler = this._Disconnected;
                do
                {
                    previousHandler = currentHandler;
                    EventHandler handler = (EventHandler) Delegate.Combine(previousHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref this._Disconnected, handler, previousHandler);
                } while (currentHandler != previousHandler);
            }

            remove
            {
                EventHandler previousHandler;
                EventHandler currentHandler = this._Disconnected;
                do
                {
                    previousHandler = currentHandler;
                    EventHandler handler = (EventHandler) Delegate.Remove(previousHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref this._Disconnected, handler, previousHandler);
                } while (currentHandler != previousHandler);
            }
        }

        /// <summary>
        ///     Raises the <see cref="Disconnected" /> event.
        /// </summary>
        /// <param name="e">
        ///     The <see cref="EventArgs" /> instance containing the event data.
        /// </param>
        protected virtual void OnDisconnected(EventArgs e)
        {
            var handler = this._Disconnected;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        ///     Creates an input report (without sending it) of the specified data.
        /// </summary>
        public virtual HidInputReport CreateInputReport(byte[] data)
        {
            // The report is sized by the device's input length, and data is assigned as given.
            return new HidInputReport(InputReportLength) {Data = data};
        }

        /// <summary>
        ///     Creates an output report (without sending it).
        /// </summary>
        public virtual HidOutputReport CreateOutputReport(byte[] data)
        {
            var report = new HidOutputReport(OutputReportLength);

            // A null argument leaves Data as HidOutputReport's constructor set it.
            if (data != null)
                report.Data = data;
            return report;
        }

        /// <summary>
        ///     Writes the specified output report to the device.
        /// </summary>
        /// <param name="report">The output report.</param>
        public virtual void Write(HidOutputReport report)
        {
            AssertNotDisposed(true);

            if (report == null) 
                throw new ArgumentNullException("report");
            
            if (!IsConnected) 
                throw new InvalidOperationException(Resources.DeviceCurrentlyDisconnected);

            // The report must be built for this device's output length, for example by
            // CreateOutputReport. A report sized 65 against an OutputReportLength of 64 is
            // rejected before any I/O.
            if (report.ReportBufferLength != OutputReportLength)
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.UnexpectedReportLength,
                    OutputReportLength, report.ReportBufferLength), "report");
            }

            try
            {
                AppLog.WriteEntry(this, AppLogEntryType.Debug, report.ToString());

                File.Write(report.Data, 0, report.Data.Length);
            }
            catch (Exception e)
            {
                AppLog.WriteEntry(this, AppLogEntryType.Error, e.ToString());
                // IOExceptions are rethrown as HidException with the exception text in the
                // message; anything else propagates unchanged. Write itself never disconnects or
                // schedules a reconnect.
                if (e is IOException)
                {
                    throw new HidException(string.Format(CultureInfo.CurrentCulture,
                        Resources.CouldNotWriteToDevice, e));
                }

                throw;
            }
        }

        /// <summary>
        ///     Starts the asynchronous read from the device.
        /// </summary>
        protected virtual void BeginRead(bool throwExceptions = false)
        {
            // Each read gets a fresh buffer passed as the async state, so a later read never
            // overwrites a buffer already handed to a report.
            var inputBuffer = new byte[InputReportLength];

            try
            {
                File.BeginRead(inputBuffer, 0, InputReportLength, ReadCompleted, inputBuffer);
            }
            catch (Exception e)
            {
                // A failure outside disposal tears the connection down, raising Disconnected, and
                // with AutoConnect on it queues a reconnect after 100 ms.
                if (!IsDisposing && !IsDisposed)
                {
                    Disconnect();
                    AppLog.WriteEntry(this, AppLogEntryType.Error, "Connection broken. Reason: " + e);

                    if (AutoConnect)
                        ConnectAsync(100);
                }

                // ReadFaulted is raised in every case, even during disposal.
                OnReadFaulted(new ReadFaultedEventArgs(e));

                // Only Connect asks for a rethrow; the read loop's own restarts rely on
                // ReadFaulted and the reconnect instead.
                if (throwExceptions)
                    throw;
            }
        }

        /// <summary>
        ///     Called when an asynchronous read operation is completed.
        /// </summary>
        /// <param name="iResult">The result of the asynchronous operation.</param>
        protected void ReadCompleted(IAsyncResult iResult)
        {
            try
            {
                // make sure the connection still exists.
                var file = File;
                var inputBuffer = (byte[]) iResult.AsyncState;
                // A completion that arrives after Disconnect or Dispose is dropped without calling
                // EndRead, which ends the loop. Otherwise EndRead rethrows any I/O error from the
                // read into the outer catch.
                if (ReferenceEquals(file, null) || IsDisposed || IsDisposing) 
                    return;

                // process the input report
                file.EndRead(iResult);

                try
                {
                    try
                    {
                        // The whole buffer becomes the report; the byte count EndRead returns is
                        // not used.
                        var inputReport = CreateInputReport(inputBuffer);
                        AppLog.WriteEntry(this, AppLogEntryType.Debug, inputReport.ToString());

                        this.OnInputReportReceived(new InputReportReceivedEventArgs(inputReport));
                    }
                    catch (Exception exc)
                    {
                        // A throwing handler is logged as a warning and does not stop the loop.
                        AppLog.WriteEntry(this, AppLogEntryType.Warning, "Error handling input report. Reason: " + exc);
                    }
                }
                finally
                {
                    // schedule the next read operation.
                    BeginRead();
                }
            }
            catch (Exception exception)
            {
                // A failed read outside disposal disconnects, raising Disconnected, and retries
                // after 100 ms; the loop is not restarted here.
                if (!IsDisposing && !IsDisposed)
                {
                    Disconnect();
                    AppLog.WriteEntry(this, AppLogEntryType.Error, "Connection broken. Reason: " + exception);

                    if (AutoConnect)
                        ConnectAsync(100);
                }

                OnReadFaulted(new ReadFaultedEventArgs(exception));
            }
        }

        /// <summary>
        ///     Occurs when an input report is received from the device.
        /// </summary>
        public EventHandler<InputReportReceivedEventArgs> InputReportReceived { get; set; }

        /// <summary>
        ///     Raises the <see cref="InputReportReceived" /> event.
        /// </summary>
        /// <param name="e">
        ///     The <see cref="InputReportReceivedEventArgs" /> instance containing the event data.
        /// </param>
        protected virtual void OnInputReportReceived(InputReportReceivedEventArgs e)
        {
            // InputReportReceived is a settable delegate property, not an event. Assigning it
            // replaces every existing handler, and it has none of the compare-exchange accessors
            // the other events use.
            var handler = this.InputReportReceived;
            if (handler != null)
                handler(this, e);
        }


        /// <summary>
        ///     Occurs when a read operation has faulted.
        /// </summary>
        public event EventHandler<ReadFaultedEventArgs> ReadFaulted
        {
            add
            {
                EventHandler<ReadFaultedEventArgs> previousHandler;
                // Same compare-exchange loop as Connected.
                EventHandler<ReadFaultedEventArgs> currentHandler = this._ReadFaulted;
                do
                {
                    previousHandler = currentHandler;
                    EventHandler<ReadFaultedEventArgs> handler =
                        (EventHandler<ReadFaultedEventArgs>) Delegate.Combine(previousHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref this._ReadFaulted, handler, previousHandler);
                } while (currentHandler != previousHandler);
            }

            remove
            {
                EventHandler<ReadFaultedEventArgs> previousHandler;
                EventHandler<ReadFaultedEventArgs> currentHandler = this._ReadFaulted;
                do
                {
                    previousHandler = currentHandler;
                    EventHandler<ReadFaultedEventArgs> handler =
                        (EventHandler<ReadFaultedEventArgs>) Delegate.Remove(previousHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref this._ReadFaulted, handler, previousHandler);
                } while (currentHandler != previousHandler);
            }
        }

        /// <summary>
        ///     Raises the <see cref="ReadFaulted" /> event.
        /// </summary>
        /// <param name="e">
        ///     The <see cref="ReadFaultedEventArgs" /> instance containing the event data.
        /// </param>
        protected virtual void OnReadFaulted(ReadFaultedEventArgs e)
        {
            var handler = this._ReadFaulted;
            if (handler != null) 
                handler(this, e);
        }

        /// <summary>
        ///     Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        ///     A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            if (String.IsNullOrEmpty(DeviceName))
                return base.ToString();

            // A connected device shows as DeviceName@FullDeviceName, e.g. VID_04D8&PID_003F@
            // followed by the upper-cased path; any other case adds "(Not Connected)" to the name.
            return IsConnected && DeviceName != FullDeviceName
                ? DeviceName + "@" + FullDeviceName
                : DeviceName + "(Not Connected)";
        }

        /// <summary>
        /// Two-step SetupAPI query. The first call, with no buffer, is expected to fail while
        /// reporting the needed size in junk; only then is the fixed-size detail struct filled.
        /// Returns null if the first call succeeds or the second one fails.
        /// </summary>
        private static string GetDevicePath(IntPtr hInfoSet, ref SP_DEVICE_INTERFACE_DATA oInterface)
        {
            uint junk = 0;
            if (!SetupDiGetDeviceInterfaceDetail(hInfoSet, ref oInterface, IntPtr.Zero, 0, ref junk, IntPtr.Zero))
            {
                // build a DevInfo Detail data structure
                var oDetail = new SP_DEVICE_INTERFACE_DETAIL_DATA {Size = SP_DEVICE_INTERFACE_DETAIL_DATA.FixedPartSize};

                if (SetupDiGetDeviceInterfaceDetail(hInfoSet, ref oInterface, ref oDetail,
                    (uint) Marshal.SizeOf(oDetail), ref junk, IntPtr.Zero))
                {
                    // now we can get some more detailed information
                    return oDetail.DevicePath;
                }
            }
            return null;
        }

        /// <summary>
        ///     Finds the full names of all attached devices by the specified name (case-insensitive).
        /// </summary>
        /// <param name="deviceName">Name of the device.</param>
        public string[] FindFullDeviceNames(string deviceName)
        {
            var result = new List<string>();

            var guid = HidGuid;
            // Lists only present devices that expose the HID interface class.
            var hInfoSet = SetupDiGetClassDevs(ref guid, null, IntPtr.Zero,
                0x12u); // DIGCF_PRESENT | DIGCF_DEVICEINTERFACE

            try
            {
                var oInterface = new SP_DEVICE_INTERFACE_DATA();
                oInterface.Size = Marshal.SizeOf(oInterface);
                // Walks interface indices from 0 until the enumeration call returns false, reusing
                // one struct whose Size field must be set before the first call.
                for (var iInterface = 0; SetupDiEnumDeviceInterfaces(hInfoSet, IntPtr.Zero, ref guid, (uint) (iInterface), ref oInterface); iInterface += 1)
                {
                    var deviceFound = (GetDevicePath(hInfoSet, ref oInterface) ?? "").ToUpperInvariant();
                    // Both sides are upper-cased for a case-insensitive substring match, so
                    // VID_04D8&PID_003F matches a path containing vid_04d8&pid_003f. Returned
                    // paths stay upper-cased, and deviceName must not be null.
                    if (deviceFound.IndexOf(deviceName.ToUpperInvariant()) >= 0)
                    {
                        result.Add(deviceFound);
                    }
                }
            }
            finally
            {
                // The info list is released even if enumeration throws.
                SetupDiDestroyDeviceInfoList(hInfoSet);
            }

            // Never null; an empty array means no attached device matched.
            return result.ToArray();
        }

        /// <summary>
        /// Tries up to retries times to queue the callback, waiting retryInterval ms on
        /// DisconnectSignal after each refusal. With the defaults that is at most 10 attempts and
        /// about 100 ms of waiting. A Disconnect during a wait stops the retries, and enqueueFailed
        /// then runs synchronously with state.
        /// </summary>
        protected void QueueUserWorkItem(WaitCallback callBack, Action<object> enqueueFailed = null, object state = null, int retries = 10, int retryInterval = 10)
        {
            var pass = 0;
            var result = false;
            while (pass++ < retries && !result)
            {
                result = ThreadPool.QueueUserWorkItem(callBack, state);
                if (!result && DisconnectSignal.WaitOne(retryInterval)) 
                    break;
            }

            if (!result && !ReferenceEquals(enqueueFailed, null))
                enqueueFailed(state);
        }
    }
}
