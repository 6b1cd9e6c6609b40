/*
 * Runs a TCP listener that wraps each accepted socket in a TcpIpClient, keeps those clients in a
 * locked list, and re-arms listening while the client count stays under the maximum (0 means no
 * limit). ListenerClientAccepted and ClientConnectionStateChanged drive the server state: a
 * connected client moves the server to Connected, and a client that reports NotConnected is
 * removed, after which listening is re-armed or the server moves to NotConnected. OpenAsync starts
 * only from NotConnected or Connected. CloseAsync stops the listener and disposes the clients, and
 * Dispose closes the server and then waits briefly for NotConnected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Diagnostics;
using Evvovik.Diagnostics;

namespace Evvovik.Net.TcpIp
{
    #region using...
    #endregion

    public class TcpIpServer : TcpIpEndpoint
    {
        #region Fields...

        /// <summary>
        /// Shared by all instances; a constructor body takes the next value and maps it to a
        /// letter, so value 0 gives A and value 26 gives A again.
        /// </summary>
        private static Int64 _NameCounter = 0;

        private Int32 _MaxNumberOfConnections;

        #endregion

        #region EventHandlers
        #endregion

        #region ctors...

        public TcpIpServer(DucpServicePort servicePort)
            : this(servicePort, true)
        { }

        public TcpIpServer(DucpServicePort servicePort, Boolean keepAlive)
            : this(IPAddress.Any, (Int32)servicePort, keepAlive, 1)
        { }

        public TcpIpServer(IPAddress ipAddress, Int32 port, Boolean keepAlive)
            : this(ipAddress, port, keepAlive, 1)
        {
            // necessary for testing with zero-based-counters...
            Name = ((Char)(_NameCounter++ % 26 + 'A')).ToString();
        }

        /// <summary>
        /// The listener's accept event is subscribed here, before any OpenAsync, so every accept
        /// from this listener reaches ListenerClientAccepted.
        /// </summary>
        public TcpIpServer(IPAddress ipAddress, Int32 port, Boolean keepAlive, UInt16 maxNumberOfConnections)
            : base(port, keepAlive)
        {
            // necessary for testing with zero-based-counters...
            Name = ((Char)(_NameCounter++ % 26 + 'A')).ToString();

            // The maximum given here is read back as MaxNumberOfConnections; a maximum of 0 is
            // treated as unlimited by the limit checks.
            _MaxNumberOfConnections = maxNumberOfConnections;
            // The maximum only sets the list's initial capacity; the limit itself is enforced by
            // the re-listen checks.
            Clients = new List<TcpIpClient>(maxNumberOfConnections);

            _IPAddress = ipAddress;

            Listener = new TcpIpListener(ipAddress, port, keepAlive);
            Listener.ClientAccepted += ListenerClientAccepted;
        }


        #endregion

        #region Properties...

        #region collection/maximum counting

        /// <summary>
        /// Returns the maximum given to the constructor; 0 means unlimited.
        /// </summary>
        protected Int32 MaxNumberOfConnections
        {
            get {
                var clients = Clients;
                return clients == null ? 0 : _MaxNumberOfConnections;
            }
        }

        #endregion

        #region IPAddress/Port

        /// <summary>
        /// Reports the local end point of the socket held by _TcpClient, or null when GetSafeSocket
        /// yields no socket.
        /// </summary>
        public override IPEndPoint Endpoint
        {
            get
            {
                var innerClient = GetSafeSocket(_TcpClient);
                return innerClient == null
                    ? null
                    : (innerClient.LocalEndPoint as IPEndPoint);
            }
        }

        #endregion

        #endregion

        #region Fields...

        protected TcpIpListener Listener = null;
        protected List<TcpIpClient> Clients = null;

        #endregion

        #region Methods...

        #region HandleClientAccepted

        /// <summary>
        /// Backing delegate for ClientAccepted; the Synchronized add and remove accessors lock on
        /// this instance, so concurrent subscriptions do not overwrite each other.
        /// </summary>
        event EventHandler<TcpIpClientAcceptedEventArgs> _ClientAccepted;
        public event EventHandler<TcpIpClientAcceptedEventArgs> ClientAccepted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                _ClientAccepted += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                _ClientAccepted -= value;
            }
        }

        /// <summary>
        /// Source of per-client names: value 0 gives "_a" and 27 gives "_b" (27 % 26 = 1).
        /// </summary>
        Int64 _ClientAcceptedCounter;
        /// <summary>
        /// Runs for each socket the listener accepts; accepts that arrive after the server reaches
        /// NotConnected are ignored. A connected client is tracked and listening is re-armed only
        /// while the count stays under the maximum. With a maximum of 2, the first client (count 1)
        /// re-arms the listener; the second (count 2) leaves it idle until a client drops. A client
        /// that is not connected is discarded, and listening resumes only if the server is still
        /// Listening and no close was requested.
        /// </summary>
        protected void ListenerClientAccepted(object sender, TcpClientAcceptedEventArgs e)
        {
            if (ConnectionState == EndpointConnectionState.NotConnected)
                return;

            TcpClient innerClient = e.TcpClient;
            TcpIpClient client = new TcpIpClient(innerClient, '_' + new string((Char)(_ClientAcceptedCounter++ % 26 + 'a'), 1));

            if (client.ConnectionState == EndpointConnectionState.Connected)
            {
                // Subscribed before the client is listed, so its later NotConnected report removes
                // it again.
                client.ConnectionStateChanged += ClientConnectionStateChanged;

                lock (Clients) { Clients.Add(client); }

                // Must come before OpenAsync, which proceeds only from NotConnected or Connected.
                TrySetConnectionState(EndpointConnectionState.Connected);

                if (MaxNumberOfConnections <= 0 || Clients.Count < MaxNumberOfConnections)
                    OpenAsync();
            }
            else
            {
                client = null;

                var listener = Listener;
                if (_CloseRequested == false && listener != null && ConnectionState == EndpointConnectionState.Listening)
                    listener.ListenAsync();
            }

            if (client != null)
            {
                // Copied to a local so that a concurrent remove cannot null the delegate between
                // the check and the call.
                var handler = _ClientAccepted;
                if(handler != null)
                    handler(this, new TcpIpClientAcceptedEventArgs(client));

                // as these operations may block, we run them on another thread...
                client.BeginReceive();
            }
        }

        /// <summary>
        /// Acts only when a client reaches NotConnected. The client is unsubscribed and removed
        /// under the list lock. While below the maximum, listening is re-armed if the server is
        /// Connected or Listening; in any other server state, such as Disconnect during CloseAsync,
        /// the server moves to NotConnected. If the maximum is still reached or there is no
        /// listener, only a log entry is written.
        /// </summary>
        private void ClientConnectionStateChanged(Object sender, ConnectionStateChangedEventArgs e)
        {
            TcpIpClient client = sender as TcpIpClient;

            if (e.ConnectionState == EndpointConnectionState.NotConnected)
            {
                client.ConnectionStateChanged -= ClientConnectionStateChanged;
                TcpIpListener listener = Listener;

                Int32 remainingClients;
                lock (Clients)
                {
                    Clients.Remove(client);
                    remainingClients = Clients.Count;
                }

                if (MaxNumberOfConnections <= 0 || remainingClients < MaxNumberOfConnections)
                {
                    if (listener != null)
                    {
                        if (ConnectionState == EndpointConnectionState.Connected || ConnectionState == EndpointConnectionState.Listening)
                        {
                            OpenAsync();
                            return;
                        }

                        TrySetConnectionState(EndpointConnectionState.NotConnected);
                        return;
                    }
                }

                Log.Log(this, Evvovik.Diagnostics.AppLogEntryType.Info, "");
            }
        }

        #endregion

        #region OpenAsync

        /// <summary>
        /// Starts or re-arms listening. The state is checked once without the lock and again under
        /// _SyncRoot. Only NotConnected (first open) and Connected (clients served, listener idle)
        /// proceed, so calls made while already Listening do nothing.
        /// </summary>
        public override void OpenAsync()
        {
            EndpointConnectionState state = ConnectionState;

            if (state != EndpointConnectionState.NotConnected && state != EndpointConnectionState.Connected)
                return;

            lock (_SyncRoot)
            {
                state = ConnectionState;
                if (state != EndpointConnectionState.NotConnected && state != EndpointConnectionState.Connected)
                    return;
            }

            try
            {
                var listener = Listener;
                if (listener != null)
                {
                    // TrySetConnectionState returns the resulting state, so listening starts only
                    // if the move to Listening took effect and no close is pending.
                    state = TrySetConnectionState(EndpointConnectionState.Listening);
                    if (_CloseRequested == false && state == EndpointConnectionState.Listening)
                        listener.ListenAsync();
                }
                else
                {
                    System.Diagnostics.Debugger.Break();
                }
            }
            catch (Exception ex)
            {
                // Failures during a close or after reaching NotConnected are dropped; otherwise
                // they are raised through Error and the state becomes ListenFailed.
                if (_CloseRequested == false && ConnectionState != EndpointConnectionState.NotConnected)
                {
                    OnError(new ExceptionEventArgs(ex));
                    TrySetConnectionState(EndpointConnectionState.ListenFailed);
                }
            }
        }

        public void OpenAsync(IPAddress ipAddress)
        {
            OpenAsync(ipAddress, Port);
        }

        /// <summary>
        /// Rebinds to a new address and port and is allowed only from NotConnected; any other state
        /// throws InvalidOperationException.
        /// </summary>
        public void OpenAsync(IPAddress ipAddress, Int32 tcpPort)
        {
            if (ConnectionState != EndpointConnectionState.NotConnected)
                throw new InvalidOperationException();

            _IPAddress = ipAddress;

            var listener = Listener;
            if(listener != null)
            {
                // Unsubscribed before disposal so the old listener can no longer feed accepts into
                // this server; errors from disposal are ignored.
                listener.ClientAccepted -= ListenerClientAccepted;
                try { listener.Dispose(); }
                catch { }
            }

            listener = new TcpIpListener(ipAddress, tcpPort, KeepAlive);
            listener.ClientAccepted += ListenerClientAccepted;
            Listener = listener;

            OpenAsync();
        }

        #endregion

        #region CloseAsync

        /// <summary>
        /// Returns at once when already NotConnected, using the same check under _SyncRoot as
        /// OpenAsync.
        /// </summary>
        public override void CloseAsync()
        {
            if (ConnectionState == EndpointConnectionState.NotConnected)
                return;

            lock (_SyncRoot)
            {
                if (ConnectionState == EndpointConnectionState.NotConnected)
                    return;
            }

            try
            {
                // Set first so that ListenerClientAccepted and OpenAsync stop re-arming the
                // listener while the close runs.
                _CloseRequested = true;
                CloseSignalled.Set();

                TrySetConnectionState(EndpointConnectionState.Disconnect);

                var listener = Listener;
                if (listener != null)
                    listener.Stop();

                // Clients are copied under the lock and disposed outside it.
                // ClientConnectionStateChanged also locks Clients and removes entries, so looping
                // over a copy keeps the list from changing under the loop.
                var clients = new List<TcpIpClient>();
                if (Clients != null)
                {
                    lock (Clients)
                    {
                        if (Clients != null)
                            clients.AddRange(Clients);
                    }
                }

                // With no clients the server goes straight to NotConnected; otherwise the move is
                // left to the clients' NotConnected reports handled in
                // ClientConnectionStateChanged.
                if (clients.Count == 0)
                    TrySetConnectionState(EndpointConnectionState.NotConnected);
                else
                {
                    foreach (var client in clients)
                        client.Dispose();
                }
            }
            catch (Exception ex) {
                OnError(new ExceptionEventArgs(ex));
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Disposing of the TcpIpServer class will call Dispose(bool)...
        /// </summary>
        /// <remarks>
        /// Calling Dispose explicitly excludes this object from finalization.
        /// </remarks>
        protected override void Dispose(bool disposing)
        {
            // If we're already getting disposed or are already disposed, then get outta here...
            if (_IsDisposing || IsDisposed)
                return;

            // lock...
            lock (_SyncRoot)
            {
                // If we're already getting disposed or are already disposed, then get outta here...
                if (_IsDisposing || IsDisposed)
                    return;

                _IsDisposing = true;
            }

            try
            {
                // Make sure that we are disconnected...
                try
                {
                    // Reset before CloseAsync so that the wait below sees only a signal raised by
                    // this close; every error in this block is ignored so the finally always runs.
                    NotConnectedSignalled.Reset();
                    CloseAsync();
                    Listener.Dispose();

                    // WaitOne(100) blocks for at most 100 ms.
                    if (ConnectionState != EndpointConnectionState.NotConnected)
                        // Let's give the system a chance to signal...
                        NotConnectedSignalled.WaitOne(100);
                }
                catch { }
            }
            finally
            {
                // Runs whether or not the close finished in time: the server is marked disposed
                // and NotConnected is forced.
                IsDisposed = true;
                TrySetConnectionState(EndpointConnectionState.NotConnected);
                // Clean up resources...
                try
                {
                    if (NotConnectedSignalled != null)
                        NotConnectedSignalled.Reset();
                }
                catch { }
                finally
                {
                    NotConnectedSignalled = null;
                }
                _IsDisposing = false;
            }
        }

        #endregion

        #region override object.ToString()

        public override String ToString()
        {
            return (Name + '@' + _IPAddress + ':' + Port.ToString() + ' ' + ConnectionState + ". (KA=" + KeepAlive + ", Clients=" + Clients.Count + (MaxNumberOfConnections > 0 ? "/" + MaxNumberOfConnections : "") + ")");
        }

        #endregion

        #endregion
    }
}
