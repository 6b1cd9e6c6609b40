// Stand-in for SerialConnection of the commercial serial library that 016 uses (it can't be had):
// only the members Evvovik.IO.Ports.SerialPort calls. The work is handed to System.IO.Ports.SerialPort.
// A thread polls for received bytes and raises DataAvailable, because Mono's DataReceived event is
// unreliable. Mono's SerialPort can't open a pseudo-terminal (it sets DTR, and a pty has no modem
// lines: "Inappropriate ioctl for device"); such a port is opened as a plain device file instead.
using System;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Threading;

namespace CommStudio.Connections
{
    public class SerialConnection : IDisposable
    {
        private const int PollInterval = 5;

        // Linux ioctl request that returns the number of bytes waiting to be read.
        private const int FIONREAD = 0x541B;

        private readonly object SyncRoot = new object();

        private System.IO.Ports.SerialPort Port;

        private FileStream Device;

        private Thread PollThread;

        private volatile bool Polling;

        public event EventHandler DataAvailable;

        /// <summary>
        /// DataAvailable is raised once at least this many bytes are waiting.
        /// </summary>
        public int DataAvailableThreshold { get; set; } = 1;

        public SerialOptions Options { get; set; }

        public int ReadTimeOut { get; set; } = SerialPort.InfiniteTimeout;

        public int WriteTimeOut { get; set; } = SerialPort.InfiniteTimeout;

        public bool IsOpen
        {
            get { return Polling && (Device != null || (Port != null && Port.IsOpen)); }
        }

        /// <summary>
        /// Number of received bytes that can be read without waiting.
        /// </summary>
        public int Available
        {
            get
            {
                var device = Device;
                if (device != null)
                {
                    int count;
                    return ioctl(device.SafeFileHandle.DangerousGetHandle().ToInt32(), FIONREAD, out count) == -1 ? 0 : count;
                }

                var port = Port;
                return port != null && port.IsOpen ? port.BytesToRead : 0;
            }
        }

        public void Open()
        {
            lock (SyncRoot)
            {
                if (IsOpen)
                    throw new InvalidOperationException("Already open");

                var options = Options;
                var port = new System.IO.Ports.SerialPort(options.PortName, options.BaudRate, options.Parity, options.DataBits,
                    options.StopBits == CommStopBits.One ? StopBits.One : options.StopBits == CommStopBits.OnePointFive ? StopBits.OnePointFive : StopBits.Two)
                {
                    Handshake = options.FlowControlXonXoff
                        ? (options.FlowControlCtsRts ? Handshake.RequestToSendXOnXOff : Handshake.XOnXOff)
                        : (options.FlowControlCtsRts ? Handshake.RequestToSend : Handshake.None),
                    DtrEnable = options.EnableDtr,
                    RtsEnable = options.EnableRts,
                    ReadTimeout = ReadTimeOut,
                    WriteTimeout = WriteTimeOut
                };

                try
                {
                    port.Open();
                    Port = port;
                }
                catch (IOException) when (File.Exists(options.PortName))
                {
                    // A pseudo-terminal: read and write the device file itself.
                    port.Dispose();
                    Device = new FileStream(options.PortName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
                }

                Polling = true;
                PollThread = new Thread(Poll) { IsBackground = true, Name = "SerialConnection " + options.PortName };
                PollThread.Start();
            }
        }

        /// <summary>
        /// Reads count bytes, waiting up to ReadTimeOut for those not yet received.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            var read = 0;

            while (read < count)
            {
                var device = Device;
                var port = Port;

                if (device != null)
                    read += device.Read(buffer, offset + read, count - read);
                else if (port != null)
                    read += port.Read(buffer, offset + read, count - read);
                else
                    throw new InvalidOperationException("Not open");
            }

            return read;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            var device = Device;
            var port = Port;

            if (device != null)
            {
                device.Write(buffer, offset, count);
                device.Flush();
            }
            else if (port != null)
            {
                port.Write(buffer, offset, count);
            }
            else
            {
                throw new InvalidOperationException("Not open");
            }
        }

        private void Poll()
        {
            while (Polling)
            {
                var available = 0;

                try
                {
                    available = Available;

                    if (available >= Math.Max(1, DataAvailableThreshold))
                        DataAvailable?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception)
                {
                    // The handler reports its own errors; polling goes on until the connection is closed.
                }

                // A handler that left the bytes unread is not called again at once.
                if (available == 0 || Available >= available)
                    Thread.Sleep(PollInterval);
            }
        }

        public void Dispose()
        {
            Thread pollThread;

            lock (SyncRoot)
            {
                Polling = false;
                pollThread = PollThread;
                PollThread = null;
            }

            if (pollThread != null && pollThread != Thread.CurrentThread)
                pollThread.Join(1000);

            var port = Port;
            Port = null;
            if (port != null)
                port.Dispose();

            var device = Device;
            Device = null;
            if (device != null)
                device.Dispose();
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int ioctl(int fd, int request, out int count);
    }
}
