using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Evvovik.Diagnostics;

namespace Evvovik.Net.TcpIp
{
    /// <summary>
    /// Base of TcpIpServer and TcpIpClient: port, keep-alive, the connection state with its event,
    /// the close/not-connected signals, error reporting and disposal.
    /// </summary>
    public abstract class TcpIpEndpoint : ITcpIpEndpoint, IDisposable
    {
        #region Fields...

        protected static readonly IAppLog Log = AppLogManager.GetLogger(typeof(TcpIpEndpoint));

        protected readonly Object _SyncRoot = new Object();
        protected TcpClient _TcpClient;
        protected IPAddress _IPAddress;
        protected volatile Boolean _CloseRequested;
        protected volatile Boolean _IsDisposing;

        /// <summary>
        /// Set by CloseAsync; waits for a retry or a connect end early when it is set.
        /// </summary>
        protected ManualResetEvent CloseSignalled = new ManualResetEvent(false);
        /// <summary>
        /// Set whenever the state becomes NotConnected, reset when it leaves it.
        /// </summary>
        protected ManualResetEvent NotConnectedSignalled = new ManualResetEvent(true);

        private EndpointConnectionState _ConnectionState = EndpointConnectionState.NotConnected;

        #endregion

        protected TcpIpEndpoint(Int32 port, Boolean keepAlive)
        {
            Port = port;
            KeepAlive = keepAlive;
        }

        #region Properties...

        public String Name { get; protected set; }
        public Int32 Port { get; protected set; }
        public Boolean KeepAlive { get; private set; }
        public Boolean IsDisposed { get; protected set; }

        public virtual IPEndPoint Endpoint
        {
            get { return RemoteEndPoint; }
        }

        public IPEndPoint LocalEndPoint
        {
            get
            {
                var socket = GetSafeSocket(_TcpClient);
                try { return socket == null ? null : socket.LocalEndPoint as IPEndPoint; }
                catch (Exception) { return null; }
            }
        }

        public IPEndPoint RemoteEndPoint
        {
            get
            {
                var socket = GetSafeSocket(_TcpClient);
                try { return socket == null ? null : socket.RemoteEndPoint as IPEndPoint; }
                catch (Exception) { return null; }
            }
        }

        public EndpointConnectionState ConnectionState
        {
            get { return _ConnectionState; }
        }

        public String ConnectionStateLocalizedString
        {
            get { return ConnectionState.ToString(); }
        }

        #endregion

        #region Connection state

        /// <summary>
        /// Sets the state and raises ConnectionStateChanged when it changes. A disposed endpoint
        /// only accepts NotConnected. Returns the state that holds afterwards.
        /// </summary>
        protected EndpointConnectionState TrySetConnectionState(EndpointConnectionState connectionState)
        {
            lock (_SyncRoot)
            {
                if (IsDisposed && connectionState != EndpointConnectionState.NotConnected)
                    return _ConnectionState;
                if (_ConnectionState == connectionState)
                    return _ConnectionState;
                _ConnectionState = connectionState;

                var notConnectedSignalled = NotConnectedSignalled;
                if (connectionState == EndpointConnectionState.NotConnected)
                {
                    // a close is complete, the endpoint may be opened again...
                    _CloseRequested = false;
                    if (notConnectedSignalled != null)
                        notConnectedSignalled.Set();
                }
                else if (notConnectedSignalled != null)
                    notConnectedSignalled.Reset();
            }

            Log.Log(this, AppLogEntryType.Debug, () => "Connection state: " + ToString());
            OnConnectionStateChanged(new ConnectionStateChangedEventArgs(connectionState));
            return connectionState;
        }

        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

        /// <summary>
        /// A failing handler is logged; it does not stop the endpoint's own state handling.
        /// </summary>
        protected virtual void OnConnectionStateChanged(ConnectionStateChangedEventArgs e)
        {
            var handler = ConnectionStateChanged;
            if (handler == null)
                return;
            try { handler(this, e); }
            catch (Exception ex)
            {
                Log.Log(this, AppLogEntryType.Error, () => "Error in ConnectionStateChanged handler: " + ex);
            }
        }

        #endregion

        #region Errors

        public event EventHandler<ExceptionEventArgs> Error;
        public event EventHandler<ExceptionEventArgs> SocketError;

        /// <summary>
        /// Raises Error, and SocketError as well when the exception is a SocketException.
        /// </summary>
        protected virtual void OnError(ExceptionEventArgs e)
        {
            Log.Log(this, AppLogEntryType.Debug, () => ToString() + ": " + e.Exception);
            try
            {
                var handler = Error;
                if (handler != null)
                    handler(this, e);
                var socketHandler = SocketError;
                if (socketHandler != null && e.Exception is SocketException)
                    socketHandler(this, e);
            }
            catch (Exception ex)
            {
                Log.Log(this, AppLogEntryType.Error, () => "Error in Error handler: " + ex);
            }
        }

        #endregion

        /// <summary>
        /// The socket of a TcpClient, or null when there is none or it is already closed.
        /// </summary>
        protected static Socket GetSafeSocket(TcpClient tcpClient)
        {
            try
            {
                var socket = tcpClient == null ? null : tcpClient.Client;
                if (socket == null)
                    return null;
                // throws ObjectDisposedException on a closed socket...
                var available = socket.Available;
                return socket;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public abstract void OpenAsync();
        public abstract void CloseAsync();

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion
    }
}
