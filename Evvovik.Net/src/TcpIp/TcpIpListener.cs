using System;
using System.Net;
using System.Net.Sockets;

namespace Evvovik.Net.TcpIp
{
    /// <summary>
    /// Listens on one address and port; each ListenAsync call accepts one client and raises
    /// ClientAccepted for it. Stop closes the listening socket; a later ListenAsync opens it again.
    /// </summary>
    public class TcpIpListener : IDisposable
    {
        private readonly Object _SyncRoot = new Object();
        private TcpListener _Listener;
        private Boolean _IsDisposed;

        public TcpIpListener(IPAddress ipAddress, Int32 port, Boolean keepAlive)
        {
            IPAddress = ipAddress;
            Port = port;
            KeepAlive = keepAlive;
        }

        public IPAddress IPAddress { get; private set; }
        public Int32 Port { get; private set; }
        public Boolean KeepAlive { get; private set; }

        public event EventHandler<TcpClientAcceptedEventArgs> ClientAccepted;

        /// <summary>
        /// Starts listening if needed and posts one accept; a failure to bind throws to the caller.
        /// </summary>
        public void ListenAsync()
        {
            TcpListener listener;
            lock (_SyncRoot)
            {
                if (_IsDisposed)
                    throw new ObjectDisposedException(ToString());
                if (_Listener == null)
                {
                    listener = new TcpListener(IPAddress, Port);
                    // lets a server listen again on its port while closed connections linger in TIME_WAIT...
                    listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    listener.Start();
                    _Listener = listener;
                }
                listener = _Listener;
            }
            listener.BeginAcceptTcpClient(EndAccept, listener);
        }

        private void EndAccept(IAsyncResult asyncResult)
        {
            var listener = (TcpListener)asyncResult.AsyncState;
            TcpClient tcpClient;
            try
            {
                tcpClient = listener.EndAcceptTcpClient(asyncResult);
            }
            catch (Exception)
            {
                // the listener was stopped...
                return;
            }

            if (!ReferenceEquals(listener, _Listener))
            {
                tcpClient.Close();
                return;
            }

            tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, KeepAlive);
            var handler = ClientAccepted;
            if (handler != null)
                handler(this, new TcpClientAcceptedEventArgs(tcpClient));
            else
                tcpClient.Close();
        }

        public void Stop()
        {
            TcpListener listener;
            lock (_SyncRoot)
            {
                listener = _Listener;
                _Listener = null;
            }
            if (listener != null)
                listener.Stop();
        }

        public void Dispose()
        {
            lock (_SyncRoot)
                _IsDisposed = true;
            Stop();
        }

        public override String ToString()
        {
            return "TcpIpListener@" + IPAddress + ':' + Port;
        }
    }
}
