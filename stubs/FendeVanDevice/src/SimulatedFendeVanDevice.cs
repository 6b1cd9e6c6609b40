// Stand-in: a FendeVan intraoral camera on USB (HID, VID 0927) and its boot loader (PID ff00).
namespace Evvovik.Stubs.FendeVanDevice
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using Evvovik.Camera.FendeVan.NativeControl;

    /// <summary>
    /// The role in which the simulated device is attached to the bus.
    /// </summary>
    public enum SimulatedDeviceMode
    {
        Detached,
        Camera,
        BootLoader
    }

    /// <summary>
    /// A simulated FendeVan camera. As a camera it answers each output report with an input
    /// report that echoes the command at byte 1, carries the operation-state word at bytes 2-3 and
    /// the command's data from byte 4 on; picking it up and putting it down send the unsolicited
    /// state reports 0x65, 0x66, 0x69 and 0x6A. On 0x5E it answers, drops off and comes back as the
    /// boot loader, which takes 8-byte packets (after the report ID), answers each with one packet
    /// (an erase with two), flashes the written bytes and, after the end packet, comes back as the
    /// camera. Reports are 9 bytes, report ID included.
    /// </summary>
    public class SimulatedFendeVanDevice
    {
        public const int ReportLength = 9;

        /// <summary>The time the device is away from the bus when it switches between camera and boot loader.</summary>
        private static readonly TimeSpan SwitchDelay = TimeSpan.FromMilliseconds(100);

        private static readonly SimulatedFendeVanDevice _Default = new SimulatedFendeVanDevice();

        private readonly object _SyncRoot = new object();
        private readonly Dictionary<uint, byte> _Flash = new Dictionary<uint, byte>();
        private SimulatedReportStream _Stream;
        private SimulatedDeviceMode _Mode = SimulatedDeviceMode.Camera;
        private CameraOperationState _State = CameraOperationState.ReedContact | CameraOperationState.ReedContactActive | CameraOperationState.ButtonActive;
        private uint _FlashAddress;

        public SimulatedFendeVanDevice()
        {
            HidVersion = new Version(1, 2);
            FirmwareVersion = new Version(1, 20);
            HardwareVersion = new Version(2, 1);
            CameraType = 1;
            SerialNumber = 123456;
            ProductionMonth = 3;
            ProductionYear = 15;
            FocusPosition = 2048;
        }

        /// <summary>
        /// Gets the device that the simulated controllers use when none is handed to them.
        /// </summary>
        public static SimulatedFendeVanDevice Default
        {
            get { return _Default; }
        }

        /// <summary>
        /// Occurs (on the thread pool) when the device attaches to the bus in a new mode.
        /// </summary>
        public event EventHandler Arrived;

        public Version HidVersion { get; set; }
        public Version FirmwareVersion { get; set; }
        public Version HardwareVersion { get; set; }
        public byte CameraType { get; set; }
        /// <summary>The serial number (24 bits are reported).</summary>
        public uint SerialNumber { get; set; }
        public byte ProductionMonth { get; set; }
        /// <summary>Years after 2000.</summary>
        public byte ProductionYear { get; set; }
        /// <summary>The lens position at which the picture is sharp; auto focus moves there.</summary>
        public ushort FocusPosition { get; set; }
        public ushort LensPosition { get; set; }

        public SimulatedDeviceMode Mode
        {
            get { lock (_SyncRoot) return _Mode; }
        }

        public CameraOperationState OperationState
        {
            get { lock (_SyncRoot) return _State; }
        }

        /// <summary>
        /// Gets the device path under which it is attached in the given mode.
        /// </summary>
        public static string GetDevicePath(SimulatedDeviceMode mode)
        {
            return mode == SimulatedDeviceMode.BootLoader
                ? @"\\?\HID#VID_0927&PID_FF00#SIMULATED#{4D1E55B2-F16F-11CF-88CB-001111000030}"
                : @"\\?\HID#VID_0927&PID_701C#SIMULATED#{4D1E55B2-F16F-11CF-88CB-001111000030}";
        }

        /// <summary>
        /// Opens the device file, or returns null when the device is not attached in that mode.
        /// </summary>
        internal SimulatedReportStream Open(SimulatedDeviceMode mode)
        {
            lock (_SyncRoot)
            {
                if (_Mode != mode)
                    return null;
                if (_Stream != null)
                    throw new IOException("The device is already open.");
                return _Stream = new SimulatedReportStream(this);
            }
        }

        internal void Closed(SimulatedReportStream stream)
        {
            lock (_SyncRoot)
            {
                if (_Stream == stream)
                    _Stream = null;
            }
        }

        /// <summary>
        /// Reads back flash memory written by the boot loader (0xFF where erased or never written).
        /// </summary>
        public byte[] ReadFlash(uint address, int length)
        {
            var result = new byte[length];
            lock (_SyncRoot)
            {
                for (var i = 0; i < length; i++)
                {
                    byte value;
                    result[i] = _Flash.TryGetValue(address + (uint)i, out value) ? value : (byte)0xFF;
                }
            }
            return result;
        }

        /// <summary>
        /// The camera is taken out of its holder: the reed contact opens, and with auto activation
        /// on, the camera switches on.
        /// </summary>
        public void PickUp()
        {
            lock (_SyncRoot)
            {
                _State &= ~CameraOperationState.ReedContact;
                Send(0x6A); // ReedContactOpen
                if ((_State & CameraOperationState.ReedContactActive) != 0 && (_State & CameraOperationState.CamActive) == 0)
                {
                    _State |= CameraOperationState.CamActive;
                    Send(0x65); // CameraActivated
                }
            }
        }

        /// <summary>
        /// The camera is put back: the reed contact closes, and with auto activation on, the
        /// camera switches off.
        /// </summary>
        public void PutDown()
        {
            lock (_SyncRoot)
            {
                _State |= CameraOperationState.ReedContact;
                Send(0x69); // ReedContactClosed
                if ((_State & CameraOperationState.ReedContactActive) != 0 && (_State & CameraOperationState.CamActive) != 0)
                {
                    _State &= ~CameraOperationState.CamActive;
                    Send(0x66); // CameraDeactivated
                }
            }
        }

        /// <summary>
        /// Handles an output report written by the host.
        /// </summary>
        internal void Receive(SimulatedReportStream stream, byte[] report)
        {
            lock (_SyncRoot)
            {
                if (stream != _Stream || report.Length < 2)
                    return;
                if (_Mode == SimulatedDeviceMode.BootLoader)
                    ReceivePacket(report);
                else
                    ReceiveCommand(report);
            }
        }

        private void ReceiveCommand(byte[] report)
        {
            var command = report[1];
            var payload = new byte[5];
            switch (command)
            {
                case 0x01: // GetHidVersion
                    payload[0] = (byte)HidVersion.Major;
                    payload[1] = (byte)HidVersion.Minor;
                    break;
                case 0x02: // GetCamVersions
                    payload[0] = (byte)FirmwareVersion.Major;
                    payload[1] = (byte)FirmwareVersion.Minor;
                    payload[2] = (byte)HardwareVersion.Major;
                    payload[3] = (byte)HardwareVersion.Minor;
                    payload[4] = CameraType;
                    break;
                case 0x03: // StartAutoFocus
                    LensPosition = FocusPosition;
                    SetLens(payload);
                    break;
                case 0x04: // SetLensPos
                    LensPosition = (ushort)Math.Min(4096, (report[2] << 8) | report[3]);
                    SetLens(payload);
                    break;
                case 0x05: // GetLensPos
                    SetLens(payload);
                    break;
                case 0x07: // SetLED
                    SetFlag(CameraOperationState.Led, report[2] != 0);
                    break;
                case 0x06: // GetStillImage
                case 0x08: // GetStatus
                case 0x09: // SetWhiteBalance
                case 0x54: // SetFocusFrame
                    break;
                case 0x0A: // SetImageMirror
                    SetFlag(CameraOperationState.Mirror, report[2] != 0);
                    break;
                case 0x0B: // SetCameraActive
                    SetFlag(CameraOperationState.CamActive, report[2] != 0);
                    break;
                case 0x0C: // SetReedContactActive
                    SetFlag(CameraOperationState.ReedContactActive, report[2] != 0);
                    break;
                case 0x0D: // SetButtonActive
                    SetFlag(CameraOperationState.ButtonActive, report[2] != 0);
                    break;
                case 0x0E: // GetSerial
                    payload[0] = (byte)(SerialNumber >> 16);
                    payload[1] = (byte)(SerialNumber >> 8);
                    payload[2] = (byte)SerialNumber;
                    payload[3] = ProductionMonth;
                    payload[4] = ProductionYear;
                    break;
                case 0x5E: // ActivateBootloader
                    Send(command, payload);
                    SwitchTo(SimulatedDeviceMode.BootLoader);
                    return;
                default:
                    return; // unknown commands go unanswered
            }
            Send(command, payload);
        }

        private void SetLens(byte[] payload)
        {
            payload[0] = (byte)(LensPosition >> 8);
            payload[1] = (byte)LensPosition;
        }

        private void SetFlag(CameraOperationState flag, bool on)
        {
            _State = on ? _State | flag : _State & ~flag;
        }

        private void Send(byte command, byte[] payload = null)
        {
            var report = new byte[ReportLength];
            report[1] = command;
            report[2] = (byte)((ushort)_State >> 8);
            report[3] = (byte)_State;
            if (payload != null)
                Array.Copy(payload, 0, report, 4, Math.Min(payload.Length, ReportLength - 4));
            if (_Stream != null)
                _Stream.Enqueue(report);
        }

        private void ReceivePacket(byte[] report)
        {
            var packet = new byte[8];
            Array.Copy(report, 1, packet, 0, Math.Min(8, report.Length - 1));
            var reply = new byte[8];
            reply[0] = packet[0];
            var address = (uint)((packet[2] << 24) | (packet[3] << 16) | (packet[4] << 8) | packet[5]);
            switch (packet[0])
            {
                case 14: // reset: answer with the serial number
                    _FlashAddress = 0;
                    reply[3] = (byte)(SerialNumber >> 16);
                    reply[4] = (byte)(SerialNumber >> 8);
                    reply[5] = (byte)SerialNumber;
                    break;
                case 90: // block header (1, address) or footer (0)
                    if (packet[1] == 1)
                        _FlashAddress = address;
                    break;
                case 92: // write up to six bytes at the current address
                    for (var i = 0; i < Math.Min((int)packet[1], 6); i++)
                        _Flash[_FlashAddress++] = packet[2 + i];
                    break;
                case 93: // erase a 4096-byte sector: answered when started and when done
                    for (uint i = 0; i < 4096; i++)
                        _Flash.Remove(address + i);
                    SendPacket(reply);
                    break;
                case 94: // end: restart as the camera
                    SendPacket(reply);
                    SwitchTo(SimulatedDeviceMode.Camera);
                    return;
                default:
                    reply[1] = 0xFF; // unknown packet
                    break;
            }
            SendPacket(reply);
        }

        private void SendPacket(byte[] packet)
        {
            var report = new byte[ReportLength];
            Array.Copy(packet, 0, report, 1, 8);
            if (_Stream != null)
                _Stream.Enqueue(report);
        }

        /// <summary>
        /// Drops off the bus (the host still reads the replies already sent) and attaches again
        /// in the new mode after <see cref="SwitchDelay"/>.
        /// </summary>
        private void SwitchTo(SimulatedDeviceMode mode)
        {
            var stream = _Stream;
            _Stream = null;
            _Mode = SimulatedDeviceMode.Detached;
            if (stream != null)
                stream.Fail(new IOException("The device has been removed."), false);
            Task.Delay(SwitchDelay).ContinueWith(_ =>
            {
                lock (_SyncRoot)
                {
                    _Mode = mode;
                    if (mode == SimulatedDeviceMode.Camera)
                        _State &= ~CameraOperationState.CamActive;
                }
                var handler = Arrived;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            });
        }
    }
}
