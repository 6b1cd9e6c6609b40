using System;
using Evvovik.Net.TcpIp;
using Evvovik.Win32;

namespace Evvovik.DentalUnitControl.CanoIP
{
    /// <summary>
    /// CAN-over-IP TCP/IP client stream.
    /// </summary>
    internal class AlternatingPortTcpIpClient : TcpIpClient
    {
        /// <summary>
        /// Initialize new instance.
        /// </summary>
        public AlternatingPortTcpIpClient(DucpServicePort defaultPort = DucpServicePort.CanIp, string serviceName = "SivisionConnectCanoIpService")
            : base(defaultPort, true, AutoReconnect.Always)
        {
            // Null gets its own exception type before the blank check below.
            if (serviceName == null) throw new ArgumentNullException("serviceName");
            if (String.IsNullOrWhiteSpace(serviceName)) throw new ArgumentException("Service name must not be empty.", "serviceName");

            // The enum value is stored as a port number for comparison with the registry value.
            this.DefaultPort = (UInt16)defaultPort;
            this.ServiceName = serviceName;
        }

        /// <summary>
        /// The default port used to connect to the DUC Controller.
        /// </summary>
        public UInt16 DefaultPort { get; private set; }

        /// <summary>
        /// The name used to register this service/endpoint on UPnP.
        /// </summary>
        public virtual String ServiceName { get; private set; }

        /// <summary>
        /// 0 while on the default port, 1 while on the alternate; starts at 0.
        /// </summary>
        private int PortIndex;

        protected override TimeSpan GetRetryTimeSpan(EndpointConnectionState? connectionState)
        {
            // on the default port use the normal timeout of the base class
            if (this.PortIndex == 0)
                return base.GetRetryTimeSpan(connectionState);

            // retry quickly while on the alternate port
            return TimeSpan.FromMilliseconds(10);
        }

        protected override void OnConnectionStateChanged(ConnectionStateChangedEventArgs e)
        {
            // The base handler runs first, so the port changes only after it has seen the state.
            base.OnConnectionStateChanged(e);

            switch (e.ConnectionState)
            {
                case EndpointConnectionState.ConnectedServer:
                case EndpointConnectionState.ConnectFailed:
                case EndpointConnectionState.DetachedServer:
                    // On the alternate port the next target is the default; on the default port
                    // the registry is asked for an alternate.
                    UInt16? altPort = this.PortIndex != 0 ? this.DefaultPort : Registry.GetAlternatePortNumber(this.ServiceName, this.DefaultPort, "Evvovik Dental Systems", "SIVISION connect");

                    // Use alternative port number only with first try of new connection
                    if ((this.PortIndex == 1) || ((PortIndex == 0) && altPort.HasValue && (altPort.Value != this.DefaultPort)))
                    {
                        // Toggles between 0 (default port) and 1 (alternate), so a failed
                        // alternate attempt always falls back to the default.
                        this.PortIndex ^= 1;
                        base.Port = this.PortIndex == 0 ? this.DefaultPort : altPort.Value;
                    }
                    break;
            }
        }
    }
}
