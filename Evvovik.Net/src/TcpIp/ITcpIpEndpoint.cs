/*
 * Declares the members shared by TCP/IP endpoints: port, keep-alive, local and remote end points,
 * connection state, asynchronous open and close, and change and error events.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace Evvovik.Net.TcpIp
{
    public interface ITcpIpEndpoint
    {
        Int32 Port { get; }
        Boolean KeepAlive { get; }
        [Obsolete("Please use LocalEndPoint and RemoteEndPoint respectively...")]
        IPEndPoint Endpoint { get; }

        IPEndPoint LocalEndPoint { get; }
        IPEndPoint RemoteEndPoint { get; }

        /// <summary>
        /// Several EndpointConnectionState names share one value, so Open, Connected and
        /// ConnectedServer compare equal.
        /// </summary>
        EndpointConnectionState ConnectionState { get; }
        String ConnectionStateLocalizedString { get; }

        void OpenAsync();
        void CloseAsync();

        event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;
        event EventHandler<ExceptionEventArgs> Error;
        event EventHandler<ExceptionEventArgs> SocketError;
    }
}
