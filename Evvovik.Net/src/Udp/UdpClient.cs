/*
 * Wraps a System.Net.Sockets.UdpClient bound to one port, joins a multicast group, and runs a
 * receive loop that raises Data for each non-empty datagram while Enabled is true. Setting
 * InnerUdpClient or Enabled starts the loop through InnerUdpClientBeginReceive, and each
 * completion in InnerUdpClientEndReceive re-arms it; the _ReceivingClient marker keeps one receive
 * outstanding per socket. Outgoing data goes to TransmitEndPoint under SyncRoot. Dispose disables
 * receiving, leaves the group and closes the socket.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Threading;

namespace Evvovik.Net.Udp
{
    public class UdpClient : IUdpClient, IDisposable
    {
        #region Life Cycle ...

        public static readonly UInt16 DefaultPort = 64000;
        public static readonly IPAddress DefaultMulticastAddress = IPAddress.Parse("232.0.1.0");
        /// <summary>
        /// Any address with port 0; the constructor keeps only its address and uses the bound port.
        /// </summary>
        public static readonly IPEndPoint DefaultRemoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
        public static readonly IPEndPoint DefaultTransmitEndPoint = new IPEndPoint(IPAddress.Loopback, DefaultPort);
        public static readonly IPEndPoint DefaultMulticastEndPoint = new IPEndPoint(DefaultMulticastAddress, DefaultPort);

        public UdpClient()
            : this(DefaultPort)
        { }

        public UdpClient(UInt16 port)
            : this(port, DefaultMulticastAddress)
        { }

        public UdpClient(UInt16 port, IPAddress multicastAddress)
            : this(port, null, multicastAddress, null)
        { }

        /// <summary>
        /// Guards the start of Dispose and serializes Send calls.
        /// </summary>
        protected readonly Object SyncRoot = new Object();

        /// <summary>
        /// Binding is retried up to 10 times. After a SocketException, attempts 1 to 9 each sleep a
        /// random 10 to 99 ms, and the 10th failure rethrows. Receiving does not start yet because
        /// Enabled is still false. Null arguments fall back to Any or loopback with the same port
        /// and to the default group; setting MulticastAddress joins that group on the new socket.
        /// </summary>
        public UdpClient(UInt16 port, IPEndPoint remoteEndPoint, IPAddress multicastAddress, IPEndPoint transmitEndPoint)
        {
            int i = 0;
            var rnd = new Random();

            while (i++ < 10)
            {
                try
                {
                    InnerUdpClient = new System.Net.Sockets.UdpClient(port);
                }
                catch (SocketException)
                {
                    if (i < 10)
                        System.Threading.Thread.Sleep(rnd.Next(90) + 10);
                    else
                        throw;
                    continue;
                }
                break;
            }

            RemoteEndPoint = remoteEndPoint ?? new IPEndPoint(DefaultRemoteEndPoint.Address, port);
            MulticastAddress = multicastAddress ?? DefaultMulticastAddress;
            TransmitEndPoint = transmitEndPoint ?? new IPEndPoint(DefaultTransmitEndPoint.Address, port);
        }

        /// <summary>
        /// Adopts an existing socket and keeps null arguments as null, so no group is joined and
        /// Send falls back to the socket's connected remote host.
        /// </summary>
        public UdpClient(System.Net.Sockets.UdpClient innerUdpClient, IPEndPoint remoteEndPoint, IPAddress multicastAddress, IPEndPoint transmitEndPoint)
        {
            InnerUdpClient = innerUdpClient;
            RemoteEndPoint = remoteEndPoint;
            MulticastAddress = multicastAddress;
            TransmitEndPoint = transmitEndPoint;
        }

        #endregion

        #region Properties...

        #region IDisposable - Methods & Properties...

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        #region IsDisposed

        private Boolean _IsDisposed = false;
        /// <summary>
        /// Only a change raises Disposed; the value is set only in Dispose, and only to true.
        /// </summary>
        public Boolean IsDisposed
        {
            get { return _IsDisposed; }
            private set
            {
                if (value != _IsDisposed)
                {
                    _IsDisposed = value;
                    OnDisposed(EventArgs.Empty);
                }
            }
        }

        #endregion

        #region IsDisposing

        private Boolean _IsDisposing = false;
        public Boolean IsDisposing
        {
            get { return _IsDisposing; }
            private set { _IsDisposing = value; }
        }

        #endregion

        #region Disposed

        event EventHandler _Disposed;
        public event EventHandler Disposed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _Disposed += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _Disposed -= value; }
        }
        protected virtual void OnDisposed(EventArgs e)
        {
            EventHandler handler = _Disposed;
            if (handler != null) handler(this, e);
        }

        #endregion

        #region AssertNotDisposed

        /// <summary>
        /// Returns true when the object is disposed and throwException is false, and false when it
        /// is not disposed. When it is disposed and throwException is true, it throws
        /// ObjectDisposedException named after ToString().
        /// </summary>
        protected virtual Boolean AssertNotDisposed(Boolean throwException)
        {
            Boolean assert = !IsDisposed;
            if (!assert)
                if (throwException)
                    throw new ObjectDisposedException(this.ToString());
            return !assert;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposing of the UdpClient class will call Dispose(Boolean)...
        /// </summary>
        /// <remarks>Calling Dispose explicitly excludes this object from finalization.</remarks>
        protected virtual void Dispose(Boolean disposing)
        {
            // If we're already getting disposed or are already disposed, then get outta here...
            if (IsDisposing || IsDisposed) return;

            // lock...
            lock (SyncRoot)
            {
                // If we're already getting disposed or are already disposed, then get outta here...
                if (IsDisposing || IsDisposed) return;

                IsDisposing = true;
            }

            try
            {
                try
                {
                    // Disabling first keeps InnerUdpClientEndReceive from raising Data or
                    // re-arming during teardown.
                    Enabled = false;

                    // Dispose managed resources...
                    System.Net.Sockets.UdpClient udpClient = InnerUdpClient;
                    if (!ReferenceEquals(udpClient, null))
                    {
                        TransmitEndPoint = null;
                        // Setting null makes the setter leave the current multicast group while
                        // the socket is still open.
                        MulticastAddress = null;
                        udpClient.Client.Close();
                        udpClient.Close();
                    }
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                // Runs even if closing threw; the setter's call to InnerUdpClientBeginReceive
                // returns at once for null, and IsDisposed raises Disposed last.
                InnerUdpClient = null;
                IsDisposing = false;
                IsDisposed = true;
            }
        }

        #endregion

        #endregion

        #region InnerUdpClient

        private System.Net.Sockets.UdpClient _InnerUdpClient;

        /// <summary>
        /// Replacing the socket tries at once to start receiving on it, which happens only while
        /// Enabled is true.
        /// </summary>
        public System.Net.Sockets.UdpClient InnerUdpClient
        {
            get { return _InnerUdpClient; }
            [EditorBrowsable(EditorBrowsableState.Advanced)]
            set
            {
                if (!ReferenceEquals(_InnerUdpClient, value))
                {
                    _InnerUdpClient = value;
                    InnerUdpClientBeginReceive();
                }
            }
        }

        #endregion

        #region IPEndPoints

        public IPEndPoint LocalEndPoint
        {
            get
            {
                var innerClient = InnerUdpClient;
                return innerClient != null
                    && innerClient.Client != null
                    ? (IPEndPoint)innerClient.Client.LocalEndPoint
                    : null;
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when there is no local end point, for example after
        /// Dispose.
        /// </summary>
        public UInt16 Port
        {
            get
            {
                var localEP = LocalEndPoint;
                if (localEP == null)
                    throw new InvalidOperationException();
                return (UInt16)localEP.Port;
            }
        }

        private IPEndPoint _RemoteEndPoint;

        /// <summary>
        /// EndReceive also overwrites the backing field with each datagram's sender, bypassing this
        /// setter.
        /// </summary>
        public IPEndPoint RemoteEndPoint
        {
            get { return _RemoteEndPoint; }
            set
            {
                if (!ReferenceEquals(value, _RemoteEndPoint))
                    _RemoteEndPoint = value;
            }
        }

        public static Boolean IsMulticastEndPoint(IPEndPoint ipEndpoint)
        {
            return !ReferenceEquals(ipEndpoint, null) && IsMulticastAddress(ipEndpoint.Address);
        }

        public static Boolean IsMulticastAddress(IPAddress ipAddress)
        {
            // class-D = 224.x.x.x - 239.x.x.x
            if (ReferenceEquals(ipAddress, null))
                return false;
            var addressBytes = ipAddress.GetAddressBytes();

            return (addressBytes[0] >= 224 && addressBytes[0] <= 239);
        }

        IPAddress _MulticastAddress = null;
        /// <summary>
        /// A change leaves the old group and joins the new one, each only when it is a multicast
        /// address and a socket exists; a non-multicast value is only stored.
        /// </summary>
        public IPAddress MulticastAddress
        {
            get
            {
                return _MulticastAddress;
            }
            set
            {
                if (!ReferenceEquals(_MulticastAddress, value))
                {
                    var innerClient = InnerUdpClient;

                    // leave old group first, if possible...
                    if (IsMulticastAddress(_MulticastAddress) && !ReferenceEquals(innerClient, null))
                        innerClient.DropMulticastGroup(_MulticastAddress);

                    _MulticastAddress = value;

                    // join new group, if possible...
                    if (IsMulticastAddress(_MulticastAddress) && !ReferenceEquals(innerClient, null))
                        innerClient.JoinMulticastGroup(_MulticastAddress);
                }
            }
        }

        private IPEndPoint _TransmitEndPoint;

        /// <summary>
        /// Destination for Send; null makes Send use the socket's connected remote host.
        /// </summary>
        public IPEndPoint TransmitEndPoint
        {
            get { return _TransmitEndPoint; }
            set
            {
                if (!ReferenceEquals(value, _TransmitEndPoint))
                    _TransmitEndPoint = value;
            }
        }

        #endregion

        #region IUdpClient Members

        Uri IUdpClient.Uri
        {
            get
            {
                EndPoint localEndPoint = LocalEndPoint;
                IPAddress multicastAddress = MulticastAddress;
                if (localEndPoint != null)
                    return !ReferenceEquals(multicastAddress, null)
                        ? new Uri("udp://" + multicastAddress + ":" + ((IPEndPoint)localEndPoint).Port)
                        : new Uri("udp://" + ((IPEndPoint)localEndPoint).Address + ":" + ((IPEndPoint)localEndPoint).Port);
                else
                    return null;
            }
        }

        #region Enabled

        private Boolean _Enabled = false;

        /// <summary>
        /// Turning on starts receiving. Turning off only stops the loop from re-arming: a receive
        /// already pending still completes, but its data is discarded.
        /// </summary>
        public Boolean Enabled
        {
            get { return _Enabled; }
            set
            {
                if (value != _Enabled)
                {
                    _Enabled = value;
                    if (value)
                        InnerUdpClientBeginReceive();
                }
            }
        }

        private System.Net.Sockets.UdpClient _ReceivingClient;

        /// <summary>
        /// Interlocked.Exchange stores the socket and returns the previous value, and BeginReceive
        /// is called only when that value was not already this socket, so at most one receive is
        /// pending per socket. The Enabled check comes first, so a disabled client never sets the
        /// marker. If BeginReceive throws, the marker is cleared so a later call can retry, and the
        /// exception propagates.
        /// </summary>
        protected void InnerUdpClientBeginReceive()
        {
            var udpClient = InnerUdpClient;
            if (!ReferenceEquals(udpClient, null) && Enabled
                && !ReferenceEquals(Interlocked.Exchange(ref _ReceivingClient, udpClient), udpClient))
            {
                try
                {
                    udpClient.BeginReceive(new AsyncCallback(InnerUdpClientEndReceive), udpClient);
                }
                catch
                {
                    Interlocked.CompareExchange(ref _ReceivingClient, null, udpClient);
                    throw;
                }
            }
        }

        #endregion

        /// <summary>
        /// Completion callback for each receive. The marker is cleared first so that the final
        /// re-arm can issue a new receive. A callback for a socket that is no longer
        /// InnerUdpClient, because it was replaced or disposed, ends here without reading. Data is
        /// raised only while still enabled and only for a non-empty datagram. Any exception is
        /// swallowed, and the finally re-arms the loop for the current socket.
        /// </summary>
        protected void InnerUdpClientEndReceive(IAsyncResult asyncResult)
        {
            var innerUdpClient = InnerUdpClient;
            var udpClient = asyncResult.AsyncState as System.Net.Sockets.UdpClient;
            Interlocked.CompareExchange(ref _ReceivingClient, null, udpClient);
            if(!ReferenceEquals(udpClient, innerUdpClient))
                return;

            try
            {
                Byte[] data = udpClient.EndReceive(asyncResult, ref _RemoteEndPoint);
                var stillValid = Enabled && ReferenceEquals(udpClient, innerUdpClient);
                if (stillValid && data != null && data.Length > 0)
                    OnData(new DataEventArgs(data));
            }
            catch (Exception)
            {
                // no probs... given that UDP is connectionless and datagrams are sent blind. 
                // Socket exceptions can be ignored...
            }
            finally
            {
                if(ReferenceEquals(udpClient, innerUdpClient))
                    InnerUdpClientBeginReceive();
            }
        }

        #region Data

        event DataEventHandler _Data;
        public event DataEventHandler Data
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _Data += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _Data -= value; }
        }
        /// <summary>
        /// Subscriber exceptions are caught here, so they never escape into the receive callback.
        /// </summary>
        protected virtual void OnData(DataEventArgs e)
        {
            try
            {
                var handler = _Data;
                if (handler != null)
                    handler(this, e);
            }
            catch (Exception)
            {
                // Consuming exception: one event handler should not block event raising to other event handlers...
            }
        }

        #endregion

        /// <summary>
        /// Null or empty data is ignored, as is any call made while there is no socket; the lock
        /// serializes concurrent sends on the shared socket.
        /// </summary>
        public void Send(Byte[] data)
        {
            if (ReferenceEquals(data, null) || data.Length == 0)
                return;

            var udpClient = InnerUdpClient;
            if (!ReferenceEquals(udpClient, null))
            {
                var ep = TransmitEndPoint;
                lock (SyncRoot)
                {
                    if (!ReferenceEquals(ep, null))
                        udpClient.Send(data, data.Length, ep);
                    else
                        udpClient.Send(data, data.Length);
                }
            }
        }

        #region IDataConsumer Members

        /// <summary>
        /// Both consumer entry points forward to Send, so this client can be attached to another
        /// producer's Data event.
        /// </summary>
        void IDataConsumer.HandleData(object sender, DataEventArgs e)
        {
            Send(e.Data);
        }

        void IDataConsumer.ProcessData(byte[] data)
        {
            Send(data);
        }

        #endregion

        #endregion

        #endregion
    }
}
