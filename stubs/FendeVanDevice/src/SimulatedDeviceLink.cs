// Stand-in: what the Windows device notifier and device file give a FendeVan HID client, for the
// simulated FendeVan camera (SimulatedFendeVanDevice) in one of its modes.
namespace Evvovik.Stubs.FendeVanDevice
{
    using System;
    using System.IO;
    using System.Threading;
    using Evvovik.Diagnostics;
    using Evvovik.IO.Usb.Hid;

    /// <summary>
    /// Joins a HID client of 015 (the camera's controller or its boot loader) to the simulated
    /// device: opens the device file when the device is attached in the client's mode and hands it
    /// to the client, and connects the client whenever the device attaches in that mode, as the
    /// device change notifier does on Windows.
    /// </summary>
    internal sealed class SimulatedDeviceLink
    {
        private static readonly IAppLog Log = AppLogManager.GetLogger(typeof(SimulatedDeviceLink));

        private readonly object _ConnectLock = new object();
        private readonly HumanInterfaceDevice _Client;
        private readonly SimulatedFendeVanDevice _Device;
        private readonly SimulatedDeviceMode _Mode;
        private readonly Action<Stream, string> _Attach;
        private readonly Action _Detach;

        /// <param name="attach">Goes on as the HID device does once its file is open (the read
        /// loop, Connected), with the file and its device path.</param>
        /// <param name="detach">Closes the file without raising Disconnected.</param>
        public SimulatedDeviceLink(HumanInterfaceDevice client, SimulatedFendeVanDevice device, SimulatedDeviceMode mode, Action<Stream, string> attach, Action detach)
        {
            _Client = client;
            _Device = device;
            _Mode = mode;
            _Attach = attach;
            _Detach = detach;
            device.Arrived += Device_Arrived;
            // The client's constructor may have tried to connect before the device was known.
            Device_Arrived(device, EventArgs.Empty);
        }

        /// <summary>
        /// Connects the client to the simulated device in place of the Windows device file.
        /// </summary>
        public void Connect(string deviceName)
        {
            lock (_ConnectLock)
            {
                if (_Client.IsDisposed)
                    throw new ObjectDisposedException(deviceName);
                if (_Client.IsConnected)
                    return;
                var stream = _Device.Open(_Mode);
                if (stream == null)
                    throw new HidException("Device '" + deviceName + "' not found.", new ArgumentException(deviceName));
                try
                {
                    _Attach(stream, SimulatedFendeVanDevice.GetDevicePath(_Mode));
                    if (!_Client.IsConnected)
                        throw new Exception("Connection closed abnormally while handling OnConnected event");
                }
                catch
                {
                    _Detach();
                    throw;
                }
            }
        }

        private void Device_Arrived(object sender, EventArgs e)
        {
            // A disposed client is let go at the device's next arrival.
            if (_Client.IsDisposed)
                _Device.Arrived -= Device_Arrived;
            if (!_Client.AutoConnect || _Client.IsDisposed || _Client.IsConnected || _Device.Mode != _Mode)
                return;
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    // Not through the client's Connect: its link field may not be set yet.
                    Connect(_Client.DeviceName);
                }
                catch (Exception exc)
                {
                    Log.WriteEntry(this, AppLogEntryType.Warning, "Could not connect to the simulated device (" + _Mode + "). Reason: " + exc.Message);
                }
            });
        }
    }
}
