using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Evvovik.Diagnostics;

namespace Evvovik.Net.TcpIp
{
    /// <summary>
    /// A TCP connection: either a socket accepted by a TcpIpServer, or an outgoing connection that
    /// OpenAsync starts on a background thread and that reconnects as AutoReconnectMode allows.
    /// Received bytes are raised unframed through DataReceived and IDataProducer.Data.
    /// </summary>
    /// <remarks>
    /// States of an outgoing connection: NotConnected, Connect (first attempt), Connected; a failed
    /// round of attempts gives ConnectFailed, a lost connection ClosedByRemoteStation or
    /// Interrupted. With the matching AutoReconnect flag (a failed connect counts as an interrupt)
    /// it waits GetRetryTimeSpan and tries again (ConnectRetry), otherwise it goes NotConnected.
    /// CloseAsync passes Disconnect and ends in NotConnected.
    /// </remarks>
    public class TcpIpClient : TcpIpEndpoint, ITcpIpClient
    {
        private static readonly TimeSpan DefaultRetryTimeSpan = TimeSpan.FromSeconds(1);
        private const Int32 ReceiveBufferSize = 8192;

        /// <summary>
        /// Bumped by every open and close, so connect loops of an earlier open end.
        /// </summary>
        private Int32 _OpenCount;
        private readonly Object _SendSyncRoot = new Object();
        private readonly Object _SendTaskSyncRoot = new Object();
        private Task _SendTask = Task.FromResult(0);

        #region ctors...

        /// <summary>
        /// Wraps a socket accepted by a listener; it never reconnects. Call BeginReceive to start
        /// receiving.
        /// </summary>
        public TcpIpClient(TcpClient tcpClient, String name)
            : base(((IPEndPoint)tcpClient.Client.RemoteEndPoint).Port, (Int32)tcpClient.Client.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive) != 0)
        {
            Name = name;
            AutoReconnectMode = AutoReconnect.Off;
            _TcpClient = tcpClient;
            _IPAddress = ((IPEndPoint)tcpClient.Client.RemoteEndPoint).Address;
            if (tcpClient.Connected)
                TrySetConnectionState(EndpointConnectionState.Connected);
        }

        /// <summary>
        /// An outgoing connection to the service port; OpenAsync(IPAddress) connects it.
        /// </summary>
        public TcpIpClient(DucpServicePort servicePort, Boolean keepAlive, AutoReconnect autoReconnect)
            : base((Int32)servicePort, keepAlive)
        {
            Name = servicePort.ToString();
            AutoReconnectMode = autoReconnect;
        }

        #endregion

        #region Properties...

        public AutoReconnect AutoReconnectMode { get; private set; }

        public IPAddress IPAddress
        {
            get { return _IPAddress; }
        }

        public String HostName { get; private set; }

        #endregion

        #region OpenAsync

        public override void OpenAsync()
        {
            OpenAsync(1);
        }

        public void OpenAsync(IPAddress ipAddress)
        {
            if (ipAddress == null)
                throw new ArgumentNullException("ipAddress");
            _IPAddress = ipAddress;
            HostName = null;
            OpenAsync(1);
        }

        public void OpenAsync(IPAddress ipAddress, Int32 port)
        {
            Port = port;
            OpenAsync(ipAddress);
        }

        public void OpenAsync(String hostName, Int32 connectRetries)
        {
            if (String.IsNullOrEmpty(hostName))
                throw new ArgumentNullException("hostName");
            HostName = hostName;
            _IPAddress = null;
            OpenAsync(connectRetries);
        }

        /// <summary>
        /// Connects to IPAddress (or HostName) and Port; a round of connectRetries attempts that all
        /// fail reports ConnectFailed. Allowed only from NotConnected.
        /// </summary>
        public void OpenAsync(Int32 connectRetries)
        {
            Int32 openCount;
            lock (_SyncRoot)
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(ToString());
                if (ConnectionState != EndpointConnectionState.NotConnected)
                    throw new InvalidOperationException("Not closed: " + ToString());
                if (_IPAddress == null && HostName == null)
                    throw new InvalidOperationException("No address to connect to: " + ToString());
                _CloseRequested = false;
                CloseSignalled.Reset();
                openCount = ++_OpenCount;
            }
            TrySetConnectionState(EndpointConnectionState.Connect);
            StartConnectLoop(openCount, Math.Max(1, connectRetries), false);
        }

        private void StartConnectLoop(Int32 openCount, Int32 connectRetries, Boolean retry)
        {
            var thread = new Thread(() => ConnectLoop(openCount, connectRetries, retry));
            thread.IsBackground = true;
            thread.Name = "TcpIpClient " + Name;
            thread.Start();
        }

        private Boolean IsStale(Int32 openCount)
        {
            return openCount != _OpenCount || _CloseRequested || IsDisposed;
        }

        private void ConnectLoop(Int32 openCount, Int32 connectRetries, Boolean retry)
        {
            Int32 failures = 0;
            while (!IsStale(openCount))
            {
                if (retry)
                {
                    if (CloseSignalled.WaitOne(GetRetryTimeSpan(ConnectionState)) || IsStale(openCount))
                        return;
                    TrySetConnectionState(EndpointConnectionState.ConnectRetry);
                }
                retry = true;

                if (TryConnect(openCount) || IsStale(openCount))
                    return;

                if (++failures >= connectRetries)
                {
                    failures = 0;
                    TrySetConnectionState(EndpointConnectionState.ConnectFailed);
                    if ((AutoReconnectMode & AutoReconnect.OnInterrupt) == 0)
                    {
                        EndOpen(openCount);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// One connect attempt; returns true when connected (or when a close ended the attempt).
        /// </summary>
        private Boolean TryConnect(Int32 openCount)
        {
            var ipAddress = _IPAddress;
            var tcpClient = ipAddress != null ? new TcpClient(ipAddress.AddressFamily) : new TcpClient();
            try
            {
                tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, KeepAlive);
                var asyncResult = ipAddress != null
                    ? tcpClient.BeginConnect(ipAddress, Port, null, null)
                    : tcpClient.BeginConnect(HostName, Port, null, null);
                WaitHandle.WaitAny(new WaitHandle[] { asyncResult.AsyncWaitHandle, CloseSignalled });
                if (!asyncResult.IsCompleted)
                {
                    tcpClient.Close();
                    return true;
                }
                tcpClient.EndConnect(asyncResult);
            }
            catch (Exception ex)
            {
                tcpClient.Close();
                if (!IsStale(openCount))
                    OnError(new ExceptionEventArgs(ex));
                return false;
            }

            lock (_SyncRoot)
            {
                if (IsStale(openCount))
                {
                    tcpClient.Close();
                    return true;
                }
                _TcpClient = tcpClient;
            }
            TrySetConnectionState(EndpointConnectionState.Connected);
            BeginReceive(tcpClient);
            return true;
        }

        /// <summary>
        /// The wait before the next connect attempt; connectionState is the state that led to it.
        /// </summary>
        protected virtual TimeSpan GetRetryTimeSpan(EndpointConnectionState? connectionState)
        {
            return DefaultRetryTimeSpan;
        }

        #endregion

        #region Receive

        /// <summary>
        /// Starts the receive loop on the current connection.
        /// </summary>
        public void BeginReceive()
        {
            BeginReceive(_TcpClient);
        }

        private void BeginReceive(TcpClient tcpClient)
        {
            var socket = GetSafeSocket(tcpClient);
            if (socket == null)
            {
                HandleConnectionLost(tcpClient, EndpointConnectionState.Interrupted);
                return;
            }
            var buffer = new Byte[ReceiveBufferSize];
            try
            {
                socket.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, EndReceive, new Object[] { tcpClient, buffer });
            }
            catch (Exception ex)
            {
                HandleConnectionLost(tcpClient, EndpointConnectionState.Interrupted, ex);
            }
        }

        private void EndReceive(IAsyncResult asyncResult)
        {
            var state = (Object[])asyncResult.AsyncState;
            var tcpClient = (TcpClient)state[0];
            var buffer = (Byte[])state[1];
            Int32 count;
            try
            {
                count = tcpClient.Client.EndReceive(asyncResult);
            }
            catch (Exception ex)
            {
                HandleConnectionLost(tcpClient, EndpointConnectionState.Interrupted, ex);
                return;
            }

            if (count <= 0)
            {
                HandleConnectionLost(tcpClient, EndpointConnectionState.ClosedByRemoteStation);
                return;
            }

            var data = new Byte[count];
            Array.Copy(buffer, data, count);
            OnDataReceived(new DataReceivedEventArgs(data));

            BeginReceive(tcpClient);
        }

        /// <summary>
        /// Drops the lost connection (unless it was already closed or replaced) and reconnects per
        /// AutoReconnectMode, else goes NotConnected.
        /// </summary>
        private void HandleConnectionLost(TcpClient tcpClient, EndpointConnectionState lostState, Exception exception = null)
        {
            Int32 openCount;
            lock (_SyncRoot)
            {
                if (tcpClient == null || !ReferenceEquals(tcpClient, _TcpClient) || _CloseRequested)
                    return;
                _TcpClient = null;
                openCount = _OpenCount;
            }
            try { tcpClient.Close(); }
            catch (Exception) { }

            if (exception != null)
                OnError(new ExceptionEventArgs(exception));
            TrySetConnectionState(lostState);

            var flag = lostState == EndpointConnectionState.ClosedByRemoteStation ? AutoReconnect.OnCloseByRemoteStation : AutoReconnect.OnInterrupt;
            if ((AutoReconnectMode & flag) != 0 && !IsStale(openCount))
            {
                StartConnectLoop(openCount, 1, true);
                return;
            }
            EndOpen(openCount);
        }

        /// <summary>
        /// Ends the open of openCount and goes NotConnected, unless a close or a later open came first.
        /// </summary>
        private void EndOpen(Int32 openCount)
        {
            lock (_SyncRoot)
            {
                if (IsStale(openCount))
                    return;
                _OpenCount++;
            }
            TrySetConnectionState(EndpointConnectionState.NotConnected);
        }

        event DataEventHandler _Data;
        event DataEventHandler IDataProducer.Data
        {
            add { lock (_SendTaskSyncRoot) _Data += value; }
            remove { lock (_SendTaskSyncRoot) _Data -= value; }
        }

        [Obsolete("Please use IDataProducer.Data instead...")]
        public event EventHandler<DataReceivedEventArgs> DataReceived;

        /// <summary>
        /// Raises DataReceived and IDataProducer.Data; a failing handler is logged and does not end
        /// the receive loop.
        /// </summary>
        protected virtual void OnDataReceived(DataReceivedEventArgs e)
        {
            try
            {
                var dataReceived = DataReceived;
                if (dataReceived != null)
                    dataReceived(this, e);
                var data = _Data;
                if (data != null)
                    data(this, e);
            }
            catch (Exception ex)
            {
                Log.Log(this, AppLogEntryType.Error, () => "Error in data handler: " + ex);
            }
        }

        #endregion

        #region Send

        /// <summary>
        /// Sends all bytes before returning; throws when not connected or when the socket fails
        /// (the failure is raised through Error as well).
        /// </summary>
        public void SendData(Byte[] data)
        {
            if (data == null || data.Length == 0)
                return;
            var socket = GetSafeSocket(_TcpClient);
            if (socket == null || ConnectionState != EndpointConnectionState.Connected)
                throw new InvalidOperationException("Not connected: " + ToString());
            try
            {
                lock (_SendSyncRoot)
                    socket.Send(data);
            }
            catch (Exception ex)
            {
                OnError(new ExceptionEventArgs(ex));
                throw;
            }
        }

        /// <summary>
        /// Queues the send and returns; queued sends go out one after the other in call order, a
        /// failure is reported through Error.
        /// </summary>
        [Obsolete("Please use synchronous SendData instead...")]
        public void SendDataAsync(Byte[] data)
        {
            lock (_SendTaskSyncRoot)
            {
                _SendTask = _SendTask.ContinueWith(task =>
                {
                    try { SendData(data); }
                    catch (Exception) { }
                }, TaskScheduler.Default);
            }
        }

        void IDataConsumer.HandleData(Object sender, DataEventArgs e)
        {
            SendData(e.Data);
        }

        void IDataConsumer.ProcessData(Byte[] data)
        {
            SendData(data);
        }

        #endregion

        #region CloseAsync

        /// <summary>
        /// Ends any connect loop, closes the connection and goes through Disconnect to NotConnected.
        /// </summary>
        public override void CloseAsync()
        {
            TcpClient tcpClient;
            lock (_SyncRoot)
            {
                if (ConnectionState == EndpointConnectionState.NotConnected)
                    return;
                _CloseRequested = true;
                CloseSignalled.Set();
                _OpenCount++;
                tcpClient = _TcpClient;
                _TcpClient = null;
            }

            TrySetConnectionState(EndpointConnectionState.Disconnect);
            if (tcpClient != null)
            {
                try { tcpClient.Close(); }
                catch (Exception ex) { OnError(new ExceptionEventArgs(ex)); }
            }
            TrySetConnectionState(EndpointConnectionState.NotConnected);
        }

        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            lock (_SyncRoot)
            {
                if (_IsDisposing || IsDisposed)
                    return;
                _IsDisposing = true;
            }
            try
            {
                CloseAsync();
            }
            catch (Exception) { }
            finally
            {
                IsDisposed = true;
                _IsDisposing = false;
            }
        }

        #endregion

        public override String ToString()
        {
            return Name + '@' + (_IPAddress != null ? _IPAddress.ToString() : HostName) + ':' + Port + ' ' + ConnectionState + ". (KA=" + KeepAlive + ", AR=" + AutoReconnectMode + ")";
        }
    }
}
