// Stand-in: a FendeVanController whose device file is the simulated FendeVan camera
// (SimulatedFendeVanDevice) instead of a USB HID device opened through the Windows API.
namespace Evvovik.Stubs.FendeVanDevice
{
    using System;
    using System.Collections.Specialized;
    using System.IO;
    using Evvovik.Camera.FendeVan;

    /// <summary>
    /// The FendeVan controller, unchanged, on the simulated camera. It appears as the
    /// "SDK SimuCam" device (E3E96D5F-BD61-4636-9940-77AA5E7C58CD). Settings are the controller's
    /// own (initializeDelay in milliseconds); the server's constructor uses
    /// <see cref="SimulatedFendeVanDevice.Default"/>.
    /// </summary>
    public class SimulatedFendeVanController : FendeVanController
    {
        private readonly SimulatedDeviceLink _Link;

        public SimulatedFendeVanController(NameValueCollection settings)
            : this(settings, SimulatedFendeVanDevice.Default)
        {
        }

        public SimulatedFendeVanController(NameValueCollection settings, SimulatedFendeVanDevice device)
            : base(settings, null, VidPid)
        {
            _Link = new SimulatedDeviceLink(this, device, SimulatedDeviceMode.Camera, Attach, () => Disconnect(false));
        }

        protected override string DeviceId
        {
            get { return "E3E96D5F-BD61-4636-9940-77AA5E7C58CD"; }
        }

        protected override string ModelName
        {
            get { return "SDK SimuCam"; }
        }

        public override void Connect(string deviceName)
        {
            // Null while the base constructor's first attempt runs; the link connects once made.
            if (_Link != null)
                _Link.Connect(deviceName);
        }

        /// <summary>
        /// Goes on as the HID device does once its file is open: the read loop, then Connected
        /// (which initializes the controller).
        /// </summary>
        private void Attach(Stream file, string path)
        {
            DisconnectSignal.Reset();
            FullDeviceName = path;
            InputReportLength = OutputReportLength = SimulatedFendeVanDevice.ReportLength;
            File = file;
            BeginRead(true);
            OnConnected(EventArgs.Empty);
        }
    }
}
