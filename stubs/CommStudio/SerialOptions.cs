// Stand-in for SerialOptions of the commercial serial library that 016 uses (it can't be had):
// the line settings of a SerialConnection, with only the members Evvovik.IO.Ports.SerialPort uses.
using System.IO.Ports;

namespace CommStudio.Connections
{
    public struct SerialOptions
    {
        public SerialOptions(string portName, int baudRate, Parity parity) : this()
        {
            PortName = portName;
            BaudRate = baudRate;
            Parity = parity;
            DataBits = 8;
            StopBits = CommStopBits.One;
        }

        public string PortName { get; private set; }

        public int BaudRate { get; private set; }

        public Parity Parity { get; private set; }

        public int DataBits { get; set; }

        public CommStopBits StopBits { get; set; }

        public bool EnableRts { get; set; }

        public bool EnableDtr { get; set; }

        public bool FlowControlXonXoff { get; set; }

        public bool FlowControlCtsRts { get; set; }

        /// <summary>RS-485 direction control; System.IO.Ports has none, so it is not applied.</summary>
        public bool FlowControlRs485 { get; set; }

        /// <summary>DSR/DTR flow control; System.IO.Ports has none, so it is not applied.</summary>
        public bool FlowControlDsrDtr { get; set; }
    }
}
