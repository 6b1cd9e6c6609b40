// Stand-in: a FendeVanBootLoader whose device file is the simulated FendeVan camera in boot loader
// mode (SimulatedFendeVanDevice) instead of a USB HID device opened through the Windows API.
namespace Evvovik.Stubs.FendeVanDevice
{
    using System;
    using System.IO;
    using Evvovik.Camera.FendeVan;

    /// <summary>
    /// The boot loader client, unchanged, on the simulated device: it connects whenever the
    /// device attaches as the boot loader.
    /// </summary>
    public class SimulatedFendeVanBootLoader : FendeVanBootLoader
    {
        private readonly SimulatedDeviceLink _Link;

        public SimulatedFendeVanBootLoader(SimulatedFendeVanDevice device, EventHandler connected)
            : base(connected)
        {
            _Link = new SimulatedDeviceLink(this, device, SimulatedDeviceMode.BootLoader, Attach, () => Disconnect(false));
        }

        public override void Connect(string deviceName)
        {
            // Null while the base constructor's first attempt runs; the link connects once made.
            if (_Link != null)
                _Link.Connect(deviceName);
        }

        /// <summary>
        /// Goes on as the HID device does once its file is open: the read loop, then Connected.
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
