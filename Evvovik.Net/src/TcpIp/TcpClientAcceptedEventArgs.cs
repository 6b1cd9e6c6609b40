using System;
using System.Net.Sockets;

namespace Evvovik.Net.TcpIp
{
    /// <summary>
    /// Raised by TcpIpListener for each accepted socket.
    /// </summary>
    public class TcpClientAcceptedEventArgs : EventArgs
    {
        public TcpClientAcceptedEventArgs(TcpClient tcpClient)
        {
            TcpClient = tcpClient;
        }

        public TcpClient TcpClient { get; private set; }
    }
}
