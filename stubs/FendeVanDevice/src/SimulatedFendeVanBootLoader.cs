// Stand-in: a FendeVanBootLoader whose device file is the simulated FendeVan camera in boot loader
// mode (SimulatedFendeVanDevice) instead of a USB HID device opened through the Windows API.
namespace Evvovik.Stubs.FendeVanDevice
{
    using System;
    using System.Threading;
    using Evvovik.Camera.FendeVan;
    using Evvovik.Diagnostics;
    using Evvovik.IO.Usb.Hid;

    /// <summary>
    /// The boot loader client, unchanged, on the simulated device: it connects whenever the
    /// device attaches as the boot loader.
    /// </summary>
    public class SimulatedFendeVanBootLoader : FendeVanBootLoader
    {
        private static readonly IAppLog Log = AppLogManager.GetLogger(typeof(SimulatedFendeVanBootLoader));

        private readonly object _ConnectLock = new object();
        private SimulatedFendeVanDevice _Device;

        public SimulatedFendeVanBootLoader()
            : this(SimulatedFendeVanDevice.Default, null)
        {
        }

        public SimulatedFendeVanBootLoader(SimulatedFendeVanDevice device, EventHandler connected)
            : base(connected)
        {
            _Device = device;
            device.Arrived += Device_Arrived;
            Device_Arrived(device, EventArgs.Empty);
        }

        public override void Connect(string deviceName)
        {
            lock (_ConnectLock)
            {
                AssertNotDisposed(true);
                if (IsConnected)
                    return;
                var device = _Device;
                var stream = device == null ? null : device.Open(SimulatedDeviceMode.BootLoader);
                if (stream == null)
                    throw new HidException("Device '" + deviceName + "' not found.", new ArgumentException(deviceName));

                DisconnectSignal.Reset();
                FullDeviceName = SimulatedFendeVanDevice.GetDevicePath(SimulatedDeviceMode.BootLoader);
                InputReportLength = SimulatedFendeVanDevice.ReportLength;
                OutputReportLength = SimulatedFendeVanDevice.ReportLength;
                File = stream;
                try
                {
                    BeginRead(true);
                    OnConnected(EventArgs.Empty);
                    if (!IsConnected)
                        throw new Exception("Connection closed abnormally while handling OnConnected event");
                }
                catch
                {
                    Disconnect(false);
                    throw;
                }
            }
        }

        private void Device_Arrived(object sender, EventArgs e)
        {
            var device = (SimulatedFendeVanDevice)sender;
            if (!AutoConnect || IsDisposed || IsConnected || device.Mode != SimulatedDeviceMode.BootLoader)
                return;
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    Connect();
                }
                catch (Exception exc)
                {
                    Log.WriteEntry(this, AppLogEntryType.Warning, "Could not connect to the simulated boot loader. Reason: " + exc.Message);
                }
            });
        }

        protected override void Dispose(bool disposing)
        {
            if (_Device != null)
                _Device.Arrived -= Device_Arrived;
            base.Dispose(disposing);
        }
    }
}
