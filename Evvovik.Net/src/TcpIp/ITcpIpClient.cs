/*
 * Declares the contract for a TCP/IP client endpoint that produces received data, consumes data to
 * send, and adds a reconnect mode and several ways to open.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Permissions;

namespace Evvovik.Net.TcpIp
{
    public interface ITcpIpClient : ITcpIpEndpoint, IDataProducer, IDataConsumer
    {
        AutoReconnect AutoReconnectMode { get; }
        void SendData(byte[] data);

        [Obsolete("Please use synchronous SendData instead...")]
        void SendDataAsync(byte[] data);

        [Obsolete("Please use IDataProducer.Data instead...")]
        event EventHandler<DataReceivedEventArgs> DataReceived;

        void OpenAsync(int connectRetries);
        void OpenAsync(IPAddress ipAddress);
        void OpenAsync(IPAddress ipAddress, int port);

        IPAddress IPAddress { get; }

        /// <summary>
        /// Opens by host name, with a count of connection retries.
        /// </summary>
        void OpenAsync(string hostName, int connectRetries);
        string HostName { get; }
    }
}
