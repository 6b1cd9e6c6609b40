// Stand-in: a FendeVanController whose device file is the simulated FendeVan camera
// (SimulatedFendeVanDevice) instead of a USB HID device opened through the Windows API.
namespace Evvovik.Stubs.FendeVanDevice
{
    using System;
    using System.Collections.Specialized;
    using System.Threading;
    using Evvovik.Camera.FendeVan;
    using Evvovik.Diagnostics;
    using Evvovik.IO.Usb.Hid;

    /// <summary>
    /// The FendeVan controller, unchanged, on the simulated camera. It appears as the
    /// "SDK SimuCam" device (E3E96D5F-BD61-4636-9940-77AA5E7C58CD). Settings are the controller's
    /// own (initializeDelay in milliseconds); without a device handed in it uses
    /// <see cref="SimulatedFendeVanDevice.Default"/>.
    /// </summary>
    public class SimulatedFendeVanController : FendeVanController
    {
        private static readonly IAppLog Log = AppLogManager.GetLogger(typeof(SimulatedFendeVanController));

        private readonly object _ConnectLock = new object();
        private SimulatedFendeVanDevice _Device;

        public SimulatedFendeVanController()
            : this(null)
        {
        }

        public SimulatedFendeVanController(NameValueCollection settings)
            : this(settings, SimulatedFendeVanDevice.Default)
        {
        }

        public SimulatedFendeVanController(NameValueCollection settings, SimulatedFendeVanDevice device)
            : base(settings, null, VidPid)
        {
            _Device = device;
            device.Arrived += Device_Arrived;
            // The base constructor's connect attempt may have run before the device was known.
            Device_Arrived(device, EventArgs.Empty);
        }

        protected override string DeviceId
        {
            get { return "E3E96D5F-BD61-4636-9940-77AA5E7C58CD"; }
        }

        protected override string ModelName
        {
            get { return "SDK SimuCam"; }
        }

        public SimulatedFendeVanDevice Device
        {
            get { return _Device; }
        }

        /// <summary>
        /// Opens the simulated device file in place of the Windows device file, then goes on as
        /// the HID device does: the read loop, Connected (which initializes the controller).
        /// </summary>
        public override void Connect(string deviceName)
        {
            lock (_ConnectLock)
            {
                AssertNotDisposed(true);
                if (IsConnected)
                    return;
                var device = _Device;
                var stream = device == null ? null : device.Open(SimulatedDeviceMode.Camera);
                if (stream == null)
                    throw new HidException("Device '" + deviceName + "' not found.", new ArgumentException(deviceName));

                DisconnectSignal.Reset();
                FullDeviceName = SimulatedFendeVanDevice.GetDevicePath(SimulatedDeviceMode.Camera);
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

        /// <summary>
        /// Reconnects when the camera attaches, as the device change notifier does on Windows.
        /// </summary>
        private void Device_Arrived(object sender, EventArgs e)
        {
            var device = (SimulatedFendeVanDevice)sender;
            if (!AutoConnect || IsDisposed || IsConnected || device.Mode != SimulatedDeviceMode.Camera)
                return;
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    Connect();
                }
                catch (Exception exc)
                {
                    Log.WriteEntry(this, AppLogEntryType.Warning, "Could not connect to the simulated camera. Reason: " + exc.Message);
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
