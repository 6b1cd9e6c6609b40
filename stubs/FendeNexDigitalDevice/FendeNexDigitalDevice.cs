// Stand-in for the FendeNex digital camera's serial controller (a device that isn't here). It answers,
// on one end of a pseudo-terminal pair (socat makes one), the commands that the native control
// Evvovik.Camera.FendeNexDigital.NativeControl.FendeNexDigital sends, and sends picked up ('m') or put
// down ('M') when asked. Run: FendeNexDigitalDevice.exe PTY; then a line "m" or "M" on standard input
// sends that event; the commands received are printed. Its end of the pty is opened through the
// serial library stand-in (CommStudio), as 016 opens the other end.
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using CommStudio.Connections;

namespace Evvovik.Stubs
{
    public class FendeNexDigitalDevice : IDisposable
    {
        private readonly SerialConnection Connection;

        // A command byte that waits for its argument byte ('d' or 'a'), else 0.
        private byte PendingCommand;

        public FendeNexDigitalDevice(string path)
        {
            Connection = new SerialConnection { Options = new SerialOptions(path, 9600, Parity.Even) };
            Connection.DataAvailable += (sender, e) => Read();
            Connection.Open();
        }

        public string Signature { get; set; } = "FendeNex digital";

        public byte FirmwareMajor { get; set; } = 2;

        public byte FirmwareMinor { get; set; } = 18;

        public byte LedDimValue { get; set; } = 14;

        public bool ClawDetectionActive { get; set; }

        public bool CameraActive { get; set; }

        public bool LedsOn { get; private set; } = true;

        /// <summary>
        /// Raised with each complete command received (its bytes).
        /// </summary>
        public event Action<byte[]> CommandReceived;

        public void PickUp()
        {
            Send((byte)'m');
        }

        public void PutDown()
        {
            Send((byte)'M');
        }

        public void Send(params byte[] data)
        {
            lock (Connection)
                Connection.Write(data, 0, data.Length);
        }

        private void Read()
        {
            var buffer = new byte[Connection.Available];
            Connection.Read(buffer, 0, buffer.Length);
            foreach (var b in buffer)
                Handle(b);
        }

        private void Handle(byte b)
        {
            var command = PendingCommand;
            PendingCommand = 0;

            switch (command == 0 ? b : command)
            {
                case (byte)'v':
                    // The signature starts with "\n\r"; its end "\n" comes in a later piece.
                    Send(Encoding.ASCII.GetBytes("\n\r" + Signature));
                    Thread.Sleep(50);
                    Send((byte)'\r', (byte)'\n');
                    break;
                case (byte)'4':
                    Send(FirmwareMajor, FirmwareMinor, 0x01);
                    break;
                case (byte)'D':
                    Send(LedDimValue);
                    break;
                case (byte)'d':
                    if (command == 0)
                    {
                        PendingCommand = b;
                        return;
                    }

                    LedDimValue = b;
                    Send(0x01);
                    break;
                case (byte)'A':
                    Send(ClawDetectionActive ? (byte)0x00 : (byte)0x01);
                    break;
                case (byte)'a':
                    if (command == 0)
                    {
                        PendingCommand = b;
                        return;
                    }

                    ClawDetectionActive = b == 0x00;
                    Send(0x01);
                    break;
                case (byte)'o':
                    CameraActive = true;
                    LedsOn = true;
                    Send(0x01);
                    break;
                case (byte)'p':
                    CameraActive = false;
                    Send(0x01);
                    break;
                case 0xF6: // 'ö': LEDs off, no answer
                    LedsOn = false;
                    break;
                default:
                    return;
            }

            CommandReceived?.Invoke(command == 0 ? new[] { b } : new[] { command, b });
        }

        public void Dispose()
        {
            Connection.Dispose();
        }

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: FendeNexDigitalDevice.exe PTY   (then lines \"m\" = picked up, \"M\" = put down)");
                return 2;
            }

            using (var device = new FendeNexDigitalDevice(args[0]))
            {
                device.CommandReceived += command => Console.WriteLine("received " + BitConverter.ToString(command) + ", camera " + (device.CameraActive ? "on" : "off"));

                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Trim() == "m")
                        device.PickUp();
                    else if (line.Trim() == "M")
                        device.PutDown();
                }
            }

            return 0;
        }
    }
}
