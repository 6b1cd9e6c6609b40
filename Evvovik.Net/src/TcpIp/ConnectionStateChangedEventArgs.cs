using System;

namespace Evvovik.Net.TcpIp
{
    /// <summary>
    /// Carries the state an endpoint has just entered.
    /// </summary>
    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public ConnectionStateChangedEventArgs(EndpointConnectionState connectionState)
        {
            ConnectionState = connectionState;
        }

        public EndpointConnectionState ConnectionState { get; private set; }
    }
}
