using System;

namespace Evvovik.Net.TcpIp
{
    /// <summary>
    /// Raised by TcpIpServer with the TcpIpClient that wraps an accepted socket.
    /// </summary>
    public class TcpIpClientAcceptedEventArgs : EventArgs
    {
        public TcpIpClientAcceptedEventArgs(TcpIpClient client)
        {
            Client = client;
        }

        public TcpIpClient Client { get; private set; }
    }
}
