namespace Evvovik.SivisionConnect.Client
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.Threading;
    using Evvovik.SivisionConnect.Client.Diagnostics;


    /// <summary>
    /// Provides the connection class for SivisionConnect clients using WCF within a .NET Application.
    /// </summary>
    /// <typeparam name="TService">The type of service, for which the reqeust and response is handled.</typeparam>
    /// <typeparam name="TServiceCallbackHandler">The type of service callback handler, which handles the response.</typeparam>
    [DefaultProperty("ClientKey")]
    [DefaultEvent("Connected")]
    public abstract class SivisionConnectClientBase<TService, TServiceCallbackHandler> : Component
        where TService : class, ISivisionConnectServiceBase
        where TServiceCallbackHandler : class, ISivisionConnectServiceBaseCallbackHandler
    {
        private static Diagnostics.LoggerDelegate _Log;
        /// <summary>Closing a channel may hang (under Mono until the timeout), so it is closed with a short timeout like the open.</summary>
        private static readonly TimeSpan ChannelCloseTimeout = TimeSpan.FromSeconds(2);

        private ClientKey           _ClientKey   = new ClientKey(Guid.NewGuid(), "Client " + DateTime.Now.ToString("HH:mm:ss"));
        private ChannelFactory<TService> _ServiceChannelFactory;
        private Nullable<int>       _PortNumber         = null;
        private Nullable<int>       _EffectivePortNumber = null;
        private SivisionConnectServiceCallbackHandlerBase _ServiceCallback;
        private ClientState         _State;

        /// <summary>Gets or sets the logger.</summary>
        /// <value>The logger.</value>
        private static Diagnostics.LoggerDelegate Log
        {
            get { return _Log ?? LoggerDelegateHelper.Default; }
            set { _Log = value; }
        }
        
        protected SivisionConnectClientBase(TimeSpan defaultReconnectInterval, TimeSpan maxReconnectInterval)
        {
            this.DefaultReconnectInterval = defaultReconnectInterval;
            this.MaxReconnectInterval = maxReconnectInterval;
            this.ReconnectInterval = defaultReconnectInterval;
        }

        
        /// <summary>Gets or sets the client key.</summary>
        /// <value>The client key.</value>
        [Localizable(true)]
        public ClientKey ClientKey
        {
            get { return _ClientKey; }
            set
            {
                AssertNotDisposed();

                // A reference comparison: an equal but distinct key is still assigned, and it is
                // rejected only while Connected.
                if (!object.ReferenceEquals(value, _ClientKey))
                {
                    lock (SyncRoot)
                    {
                        AssertNotConnected();

                        _ClientKey = value;
                    }
                }
            }
        }

        #region "Connection"

        /// <summary>Gets or sets the port number to be used by the pipe name.</summary>
        /// <value>The port number.</value>
        public int? PortNumber 
        { 
            // Reports the port actually in use (possibly the alternate one) ahead of the
            // configured one; it is null when neither is set.
            get { return _EffectivePortNumber ?? _PortNumber; } 
            set
            {
                AssertNotDisposed();

                // Compared with the effective port, so setting the configured value while an
                // alternate port is in use still rebuilds the factory.
                if ((value != PortNumber))
                {
                    lock (SyncRoot)
                    {
                        AssertNotConnected();

                        // A new factory is built before the field is stored, so if creation
                        // throws, the old port and factory stay unchanged.
                        this.ServiceChannelFactory = CreateServiceChannelFactory(value, out _EffectivePortNumber);
                        _PortNumber = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the instance context.
        /// </summary>
        /// <value>The InstanceContext.</value>
        protected virtual InstanceContext InstanceContext { get; set; }

        /// <summary>
        /// Gets or sets the ServiceChannelFactory.
        /// </summary>
        /// <value>The ServiceChannelFactory.</value>
        protected virtual ChannelFactory<TService> ServiceChannelFactory
        {
            get
            {
                if (_ServiceChannelFactory == null)
                {
                    lock (SyncRoot)
                    {
                        if (_ServiceChannelFactory == null)
                        {
                            _ServiceChannelFactory = CreateServiceChannelFactory(PortNumber, out _EffectivePortNumber);
                        }
                    }
                }

                return _ServiceChannelFactory;
            }
            set { _ServiceChannelFactory = value; }
        }

        #region Abstract population

        /// <summary>
        /// Creates the service channel factory.
        /// </summary>
        /// <param name="portNumber">The port number.</param>
        /// <param name="effectivePortNumber">The effective port number.</param>
        /// <returns></returns>
        protected abstract ChannelFactory<TService> CreateServiceChannelFactory(Nullable<int> portNumber, out Nullable<int> effectivePortNumber);

        /// <summary>
        /// Gets the service channel of the client.
        /// </summary>
        /// <value>The service channel.</value>
        protected internal virtual ICommunicationObject ServiceChannel 
        { 
            get { return this.Service as ICommunicationObject; }
        }

        /// <summary>
        /// Gets the service callback.
        /// </summary>
        /// <returns></returns>
        protected internal virtual SivisionConnectServiceCallbackHandlerBase ServiceCallback
        {
            get
            {
                if (object.ReferenceEquals(_ServiceCallback, null)) // Double Check Pattern here...
                {
                    // Locks on the instance rather than on SyncRoot, because SyncRoot itself
                    // depends on this property.
                    lock(this)
                    {
                        if (object.ReferenceEquals(_ServiceCallback, null))
                        {
                            _ServiceCallback = CreateServiceCallback();
                        }
                    }
                }

                return _ServiceCallback;
            }
            set { _ServiceCallback = value; }
        }

        /// <summary>
        /// Creates the service callback.
        /// </summary>
        /// <returns></returns>
        protected abstract SivisionConnectServiceCallbackHandlerBase CreateServiceCallback(); 

        #endregion

        /// <summary>Gets the service.</summary>
        /// <value>The service.</value>
        [Browsable(false)]
        public virtual TService Service 
        {
            get 
            {
                AssertNotDisposed();

                return this.ServiceCallback.Service as TService;
            }
            internal set
            {
                this.ServiceCallback.Service = value;
            }
        }


        /// <summary>Gets the callback.</summary>
        /// <value>The callback.</value>
        [Browsable(false)]
        public virtual TServiceCallbackHandler Callback
        {
            get
            {
                AssertNotDisposed();

                return this.ServiceCallback as TServiceCallbackHandler;
            }
        }

        /// <summary>
        /// Gets an object which is used for synchronizing the client instance.
        /// </summary>
        /// <value>The synchronization root.</value>
        [Browsable(false)]
        public object SyncRoot
        {
            // The callback handler doubles as the lock object, so reading SyncRoot creates the
            // callback if it is not there yet.
            get { return this.ServiceCallback; }
        }

        #endregion

        #region State Management
        #region State Definition
        /// <summary>Gets the state of the current pipe client.</summary>
        /// <value>The state.</value>
        public virtual ClientState State
        {
            get { return _State; }
            protected set
            {
                if (value != _State)
                {
                    try
                    {
                        LoggerDelegateHelper.Log(Log, this, TraceLevel.Verbose, () => "Changing Client State: " + _State + " => " + value);

                        // Check state transition
                        if (((_State == ClientState.Disconnected) && (value != ClientState.Connecting)) ||
                            ((_State == ClientState.Connecting) && (value != ClientState.Disconnecting && value != ClientState.Connected)) ||
                            ((_State == ClientState.Connected) && (value != ClientState.Disconnecting)) ||
                            ((_State == ClientState.Disconnecting) && (value != ClientState.Disconnected)))
                        {
                            throw new InvalidOperationException("Invalid state transition: " + _State + " => " + value);
                        }


                        LoggerDelegateHelper.Log(Log, this, TraceLevel.Info, () => "Client State Changed: " + _State + " => " + value);

                        _State = value;
                        // The StateChanged event also wakes a waiting reconnect, so each real
                        // transition cancels a pending retry.
                        this.OnStateChanged(new ClientStateChangedEventArgs(value));
                    }
                    catch (Exception ex)
                    {
                        LoggerDelegateHelper.Log(Log, this, TraceLevel.Error, () => "Error changing client state: " + _State + " => " + value + ". Reason: " + ex);
                        throw;
                    }
                }
            }
        }

        /// <summary>Occurs when state is changed.</summary>
        internal event EventHandler<ClientStateChangedEventArgs> StateChanged;

        /// <summary>Called when state is changed.</summary>
        /// <param name="e">The <see cref="Evvovik.SivisionConnect.Client.ClientStateChangedEventArgs"/> instance containing the event data.</param>
        internal virtual void OnStateChanged(ClientStateChangedEventArgs e)
        {
            try
            {
                EventHandler<ClientStateChangedEventArgs> handler = StateChanged;
                if (handler != null) handler(this, e);
            }
            catch
            {
            }
        }

        #endregion

        #region Assertion
        /// <summary>Assert that the client is disconnected.</summary>
        protected virtual void AssertDisconnected()
        {
            if (this.State != ClientState.Disconnected)
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>Asserts that the client is connecting.</summary>
        protected virtual void AssertConnecting()
        {
            if (this.State != ClientState.Connecting)
            {
                throw new InvalidOperationException("Invalid Client State. Expected " + ClientState.Connecting + ", but is " + this.State);
            }
        }

        /// <summary>Asserts that the client is connected.</summary>
        protected virtual void AssertConnected()
        {
            if (this.State != ClientState.Connected)
            {
                throw new InvalidOperationException("Invalid Client State. Expected " + ClientState.Connected + ", but is " + this.State);
            }
        }

        /// <summary>Asserts that the client is connecting or connected.</summary>
        protected virtual void AssertConnectingOrConnected()
        {
            if ((this.State != ClientState.Connected) && (this.State != ClientState.Connecting))
            {
                throw new InvalidOperationException("Invalid Client State. Expected " + ClientState.Connecting + " or " + ClientState.Connected + ", but is " + this.State);
            }
        }

        /// <summary>Asserts that the client is not connected.</summary>
        protected virtual void AssertNotConnected()
        {
            if (this.State == ClientState.Connected)
            {
                throw new InvalidOperationException("Invalid Client State. Expected not " + ClientState.Connected + ", but is " + this.State);
            }
        }
        #endregion
        #endregion

        #region Connect
        #region Connect Methods
        /// <summary>Connects the client using the specified client key.</summary>
        /// <param name="clientKey">The client key.</param>
        /// <param name="autoConnect">if set to <c>true</c> enables automatically reconnect.</param>
        public void Connect(ClientKey clientKey, bool autoConnect = true)
        {
            this.ClientKey = clientKey;
            this.Connect(autoConnect);
        }

        /// <summary>Connects this client instance.</summary>
        /// <param name="autoConnect">if set to <c>true</c> enables automatic reconnect.</param>
        public virtual void Connect(bool autoConnect = true)
        {
            AssertNotDisposed();
            // Checked before and again under the lock, since a reconnect or fault handler may
            // change the state between the two.
            AssertDisconnected();

            lock (SyncRoot)
            {
                AssertNotDisposed();
                AssertDisconnected();

                // Drops any leftover channel, handlers and effective port from an earlier session
                // before the new attempt.
                Cleanup();

                State = ClientState.Connecting;
            }
            this.InternConnect(autoConnect);
        }

        /// <summary>Gets a value indicating whether an internal connection attempt is in progress.</summary>
        protected bool IsInternConnecting { get; private set; }

        /// <summary>Internals connection method.</summary>
        /// <param name="autoConnect">if set to <c>true</c> enables automatic reconnect.</param>
        /// <param name="isReconnecting">if set to <c>true</c> the client is reconnecting.</param>
        private void InternConnect(bool autoConnect, bool isReconnecting = false)
        {
            // Unlocked check first and a second check under the lock: only one attempt runs at a
            // time, and a second caller (for example a queued retry) returns silently instead of
            // opening a parallel channel.
            if (this.IsInternConnecting)
                return;

            this.AssertNotDisposed();
            this.AssertConnecting();

            lock (SyncRoot)
            {
                if (this.IsInternConnecting)
                    return;

                this.AssertNotDisposed();
                this.AssertConnecting();

                this.IsInternConnecting = true;
            }

            LoggerDelegateHelper.Log(Log, this, TraceLevel.Verbose, () => "InternConnect. autoConnect=" + autoConnect + ", isReconnecting=" + isReconnecting);

            // Seeded with the current port so that logs and _EffectivePortNumber hold a value on
            // the configured-port path, which does not set it through the out parameter.
            Nullable<int> effectivePortNumber = this.PortNumber;

            try
            {
                try
                {
                    // With no configured port, a fresh factory is created on every attempt instead
                    // of the cached one, so the effective port is chosen again each time.
                    ChannelFactory<TService> serviceChannelFactory = _PortNumber != null ? 
                        this.ServiceChannelFactory :
                        this.CreateServiceChannelFactory(null, out effectivePortNumber);

                    LoggerDelegateHelper.Log(Log, this, TraceLevel.Verbose, () => "Connecting to " + (this.PortNumber != null ? string.Empty : "alternate ") + "port 0x" + effectivePortNumber.Value.ToString("X4"));


                    // Instantiate the SivisionConnect WCF Service
                    TService service        = serviceChannelFactory.CreateChannel();
                    ICommunicationObject serviceChannel 
                                            = service as ICommunicationObject;

                    this.Service = this.WireUpService(service, serviceChannel);


                    // The effective port is stored only after registration has succeeded, so
                    // PortNumber reports the port that was actually reached.
                    _EffectivePortNumber = effectivePortNumber;
                    this.OnConnected(EventArgs.Empty);

                    LoggerDelegateHelper.Log(Log, this, TraceLevel.Info, () => "Connected to " + (this.PortNumber != null ? string.Empty : "alternate ") + "port 0x" + effectivePortNumber.Value.ToString("X4"));
                }
                catch (Exception ex)
                {
                    Boolean reconnect = false;
                
                    if (this.PortNumber != null)
                    {
                        try
                        {
                            // connect to the alternative pipe         
                            ChannelFactory<TService> alternativeServiceChannelFactory = this.CreateServiceChannelFactory(null, out effectivePortNumber);
                            LoggerDelegateHelper.Log(Log, this, TraceLevel.Verbose, () => "Connecting to alternate port 0x" + effectivePortNumber.Value.ToString("X4"));

                            // Instantiate the SivisionConnect WCF Service (a duplex channel under Mono connects here already)
                            TService alternativeService         = alternativeServiceChannelFactory.CreateChannel();
                            ICommunicationObject alternativeServiceChannel 
                                                                = alternativeService as ICommunicationObject;

                            this.Service = this.WireUpService(alternativeService, alternativeServiceChannel);
                            

                            _EffectivePortNumber = effectivePortNumber;
                            this.OnConnected(EventArgs.Empty); 

                            LoggerDelegateHelper.Log(Log, this, TraceLevel.Info, () => "Connected to alternate port 0x" + effectivePortNumber.Value.ToString("X4"));

                            // Returning here skips the rethrow below, so a successful fallback
                            // hides the failure on the configured port from the caller.
                            return;
                        }
                        catch (Exception alternativeException)
                        {
                            reconnect = autoConnect && (!(ex is FaultException<ClientRegistrationFault>) || ((ex as FaultException<ClientRegistrationFault>).Detail.Code == ClientRegistrationFaultCode.NotUnique));

                            LoggerDelegateHelper.Log(Log, this, TraceLevel.Error, () => "Error connecting to alternate port 0x" + effectivePortNumber.Value.ToString("X4") + " (reconnect=" + reconnect + "). Reason: " + alternativeException);
                        }
                    }
                    else
                    {
                        // Same retry rule as for the alternate path: any non-registration
                        // exception, or a registration fault with code NotUnique, retries when
                        // autoConnect is set; any other registration fault does not.
                        reconnect = autoConnect && (!(ex is FaultException<ClientRegistrationFault>) || ((ex as FaultException<ClientRegistrationFault>).Detail.Code == ClientRegistrationFaultCode.NotUnique));

                        LoggerDelegateHelper.Log(Log, this, TraceLevel.Error, () => "Error connecting to " + (this.PortNumber != null ? string.Empty : "alternate ") + "port 0x" + effectivePortNumber.Value.ToString("X4") + " (reconnect=" + reconnect + "). Reason: " + ex);
                    }

                    // When a retry is scheduled the state stays Connecting so the queued attempt
                    // can proceed. When this call is itself a retry (isReconnecting), the state is
                    // also left at Connecting, because the retry loop raises the interval and
                    // queues the next attempt from its catch block.
                    if (reconnect) // Reconnect in case of an inconvienent ConnectAsync prozess.
                    {
                        ReconnectAsync();
                    }
                    else if (!isReconnecting) 
                    {
                        State = ClientState.Disconnecting;
                        this.State = ClientState.Disconnected;
                    }

                    // The original exception is rethrown even after a retry was queued, so the
                    // caller of Connect sees the failure while the reconnect proceeds in the
                    // background.
                    throw;
                }
            }
            finally
            {
                // Reset in finally so that a failed attempt does not block later reconnects.
                this.IsInternConnecting = false;
            }
        }

        /// <summary>Wires up the service.</summary>
        /// <param name="service">The service.</param>
        /// <returns></returns>
        protected TService WireUpService(TService service, ICommunicationObject serviceChannel)
        {
            try
            {
                // Opening has a fixed 2-second timeout, so a missing server fails fast and the
                // port fallback or retry can take over.
                if (serviceChannel != null) serviceChannel.Open(TimeSpan.FromSeconds(2));

                // Register
                service.Register(this.ClientKey);

                // Attach the service event handlers
                if ((serviceChannel != null) && (serviceChannel.State == CommunicationState.Opened))
                {
                    serviceChannel.Closed += ServiceClosed;
                    serviceChannel.Faulted += ServiceFaulted;
                }
            }
            catch (Exception ex)
            {
                LoggerDelegateHelper.Log(Log, this, TraceLevel.Warning, () => "Client registration issue. Reason: " + ex);

                try
                {
                    if (serviceChannel != null)
                    {
                        // A faulted channel must be aborted, since Close on a faulted channel
                        // throws; opening or opened channels are closed cleanly.
                        if (serviceChannel.State == CommunicationState.Faulted) serviceChannel.Abort();
                        else if ((serviceChannel.State == CommunicationState.Opening) || (serviceChannel.State == CommunicationState.Opened)) serviceChannel.Close(ChannelCloseTimeout);
                    }
                    else service.Unregister();
                }
                catch (Exception anotherException)
                {
                    LoggerDelegateHelper.Log(Log, this, TraceLevel.Error, () => "Error finalizing intermediate channel. Reason: " + anotherException);
                }

                // Cleanup errors are only logged; the original registration exception is what gets
                // rethrown.
                throw;
            }

            return service;
        }

        /// <summary>Occurs when client is connected.</summary>
        public event EventHandler Connected;

        /// <summary>Called when client is connected.</summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnConnected(EventArgs e)
        {
            // Reset the recconect interval
            this.ReconnectInterval = this.DefaultReconnectInterval;

            try
            {
                // Setting the state before the handler runs means Connected subscribers already
                // see State equal to Connected. Errors from the transition or the handlers are
                // swallowed.
                this.State = ClientState.Connected;

                EventHandler handler = Connected;
                if (handler != null) handler(this, e);
            }
            catch
            {
            }
        }
        #endregion

        #region Disconnect
        /// <summary>Closes the conneciton to the server.</summary>
        public void Disconnect()
        {
            AssertNotDisposed();
            AssertConnectingOrConnected();

            ICommunicationObject serviceChannel;
            TService service;

            lock (this.SyncRoot)
            {
                AssertNotDisposed();
                AssertConnectingOrConnected();

                service                 = this.Service;
                serviceChannel          = this.ServiceChannel;

                State = ClientState.Disconnecting;
                
                if (serviceChannel != null)
                {
                    // Handlers are removed before closing so that the intended close does not fire
                    // ServiceClosed and start an automatic reconnect.
                    serviceChannel.Closed   -= ServiceClosed;
                    serviceChannel.Faulted  -= ServiceFaulted;
                }

                // The service is unregistered only on an opened channel (or a non-channel
                // service); if unregister or dispose fails, the channel is aborted so it does not
                // linger.
                if ((serviceChannel == null) || (serviceChannel.State == CommunicationState.Opened))
                {
                    try
                    {
                        service.Unregister();
                        IDisposable disposable = service as IDisposable;
                        if (serviceChannel != null) serviceChannel.Close(ChannelCloseTimeout);
                        else if (disposable != null) disposable.Dispose();
                    }
                    catch (Exception)
                    {
                        if (serviceChannel != null) serviceChannel.Abort();
                    }
                }


                this.Service = null;
            }

            // Raised outside the lock with reconnect set to false, so no automatic reconnect
            // follows.
            this.OnDisconnected(new DisconnectedEventArgs(false));
        }
        /// <summary>Occurs when pipe client disconnects.</summary>
        public event EventHandler<DisconnectedEventArgs> Disconnected;

        /// <summary>Called when pipe client is disconnected.</summary>
        /// <param name="e">The <see cref="Evvovik.SivisionConnect.Client.DisconnectedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnDisconnected(DisconnectedEventArgs e)
        {
            try
            {
                this.State = ClientState.Disconnected;

                EventHandler<DisconnectedEventArgs> handler = Disconnected;
                if (handler != null) handler(this, e);
            }
            catch (Exception exception)
            {
                LoggerDelegateHelper.Log(Log, this, TraceLevel.Warning, () => "Error in Disconnected handler. Reason: " + exception);
            }
            finally
            {
                // Runs in finally so that a fault-triggered reconnect starts even when a
                // Disconnected handler throws.
                if (e.IsReconnecting)
                {
                    try
                    {
                        lock (this.SyncRoot)
                        {
                            this.AssertNotDisposed();
                            // The client may have connected again on another thread in the
                            // meantime; the resulting exception is caught below and logged only
                            // when the state is not Connected.
                            this.AssertNotConnected();

                            this.Cleanup();
                            // Disconnected to Connecting is the only allowed way out of
                            // Disconnected, so the retry loop sees Connecting and proceeds.
                            this.State = ClientState.Connecting;

                            this.ReconnectAsync();
                        }
                    }
                    catch (Exception exception2)
                    {
                        if (this.State != ClientState.Connected) LoggerDelegateHelper.Log(Log, this, TraceLevel.Error, () => "Unexpected client state: " + this.State + ". Context: " + exception2);
                    }
                }
            }
        }
        #endregion

        #region Reconnect
        /// <summary>
        /// Gets the default reconnect interval.
        /// </summary>
        /// <value>The default reconnect interval.</value>
        protected virtual TimeSpan DefaultReconnectInterval { get; private set; }

        /// <summary>Gets the maximum reconnect interval.</summary>
        /// <value>The maximum reconnect interval.</value>
        protected virtual TimeSpan MaxReconnectInterval { get; private set; }

        /// <summary>Gets the current reconnect interval.</summary>
        /// <value>The reconnect interval.</value>
        protected virtual TimeSpan ReconnectInterval { get; private set; }

        /// <summary>Reconnects asynchronously.</summary>
        private void ReconnectAsync()
        {
            // Loop in case of an inconvenient reconnect situation.
            Boolean async = false;
            Int32 i = 0;
            // QueueUserWorkItem is tried at most 11 times with a 10 ms pause between tries; if it
            // never succeeds no retry is scheduled and the client stays in Connecting.
            while ((i++ < 11) && !async)
            {
                async = ThreadPool.QueueUserWorkItem((state) =>
                {
                    try
                    {
                        AutoResetEvent signal = new AutoResetEvent(false);
                        EventHandler<ClientStateChangedEventArgs> stateChanged = (s, e) =>
                        {
                            // The handle may already be disposed when a late state change arrives,
                            // so Set is skipped on a closed handle.
                            if (!signal.SafeWaitHandle.IsClosed && !signal.SafeWaitHandle.IsInvalid) signal.Set();
                        };

                        this.StateChanged += stateChanged;

                        LoggerDelegateHelper.Log(Log, this, TraceLevel.Verbose, () => "Reconnecting in " + this.ReconnectInterval);
                        // Waits one interval; any state change during the wait (Disconnect,
                        // Dispose path, or a connect from another thread) sets the signal and
                        // cancels this retry. The retry also runs only if the client is still
                        // Connecting and not disposing or disposed.
                        Boolean reconnect = !signal.WaitOne(this.ReconnectInterval) && !this.IsDisposing && !this.IsDisposed && (this.State == ClientState.Connecting);

                        // The handle is disposed before the handler is removed; the IsClosed check
                        // above covers a state change that lands between these two steps.
                        signal.Dispose();
                        this.StateChanged -= stateChanged;

                        if (reconnect)
                        {
                            this.InternConnect(false, true);
                        }
                    }
                    catch (Exception)
                    {
                        // A failure is followed by another retry only while still Connecting;
                        // after a Disconnect or Dispose the chain ends.
                        if (this.State == ClientState.Connecting)
                        {
                            // Linear back-off: each failed retry adds the default interval, capped
                            // at the maximum. For example, with a default of 5s and a maximum of
                            // 30s the waits go 5, 10, 15, 20, 25, 30, 30 and so on. OnConnected
                            // resets it to the default.
                            this.ReconnectInterval += this.DefaultReconnectInterval;
                            if (this.ReconnectInterval > this.MaxReconnectInterval) this.ReconnectInterval = this.MaxReconnectInterval;
                            this.ReconnectAsync();
                        }
                    }
                });

                if (!async) Thread.Sleep(10); // Cedes execution to alternate threads, because the threadpool is running out of threads.
            }
        }
        #endregion
        #endregion

        #region Disposable

        #region Service
        /// <summary>
        /// Cleanups this instance.
        /// </summary>
        private void Cleanup()
        {
            try
            {
                if (ServiceChannel != null)
                {
                    lock (SyncRoot)
                    {
                        ICommunicationObject serviceChannel = ServiceChannel;
                        if (serviceChannel != null)
                        {
                            LoggerDelegateHelper.Log(Log, this, TraceLevel.Verbose, () => "Cleaning up...");
                            serviceChannel.Closed -= this.ServiceClosed;
                            serviceChannel.Faulted -= this.ServiceFaulted;
                            if (serviceChannel.State == CommunicationState.Faulted) serviceChannel.Abort();

                            LoggerDelegateHelper.Log(Log, this, TraceLevel.Verbose, () => "Cleaned up...");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LoggerDelegateHelper.Log(Log, this, TraceLevel.Warning, () => "Error cleaning up. Reason: " + exception);
            }
            finally
            {
                // Always clears the service and the effective port, even if detaching fails, so
                // PortNumber falls back to the configured port.
                Service = null;
                _EffectivePortNumber = null;
            }
        }

        /// <summary>Called when service is faulted.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ServiceFaulted(object sender, EventArgs e)
        {
            LoggerDelegateHelper.Log(Log, this, TraceLevel.Warning, () => "Service faulted...");
            // Cleanup runs first so that the handlers are removed and a faulted channel is aborted
            // before the reconnect path calls Cleanup again.
            this.Cleanup();

            // A fault or close after Disconnect has started is ignored here, so Disconnect drives
            // the state itself. Otherwise it moves through Disconnecting and announces a
            // disconnect with reconnect set to true.
            if ((State != ClientState.Disconnecting) && (State != ClientState.Disconnected))
            {
                State = ClientState.Disconnecting;
                OnDisconnected(new DisconnectedEventArgs(true));
            }
        }

        /// <summary>Called when service is closed.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ServiceClosed(object sender, EventArgs e)
        {
            LoggerDelegateHelper.Log(Log, this, TraceLevel.Warning, () => "Service closed...");
            this.Cleanup();

            if ((State != ClientState.Disconnecting) && (State != ClientState.Disconnected))
            {
                State = ClientState.Disconnecting;
                this.OnDisconnected(new DisconnectedEventArgs(true));
            }
        }
        #endregion

        #region Custom methods

        /// <summary>Convertes the current instance into a string.</summary>
        /// <returns>The corresponding <see cref="System.String"/> representation.</returns>
        /// <seealso cref="Object.ToString()"/>
        public override string ToString()
        {
            return this.ClientKey.ToString();
        }
        #endregion

        #region Custom properties

        /// <summary>Gets a value indicating whether this instance is disposing.</summary>
        /// <value><c>true</c> if this instance is disposing; otherwise, <c>false</c>.</value>
        protected internal virtual Boolean IsDisposing { get; private set; }

        /// <summary>Gets a value indicating whether this instance is disposed.</summary>
        /// <value><c>true</c> if this instance is disposed; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        public virtual Boolean IsDisposed { get; protected set; }

        /// <summary>Asserts the that the current is not disposed yet, and throws an <see cref="System.ObjectDisposedException"/> otherwise.</summary>
        protected void AssertNotDisposed()
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException(this.ToString());
            }
        }

        /// <summary>Finalizes an instance of the <see cref="SivisionConnectClientBase{TService, TServiceCallbackHandler}"/> class.</summary>
        ~SivisionConnectClientBase()
        {
            try
            {
                this.Dispose(false);
            }
            catch
            {
            }
        }
        #endregion

        #region Custom methods

        /// <summary>Releases unmanaged and - optionally - managed resources.</summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        /// <exception cref="System.Exception">Error disposing. Reason: " + exception</exception>
        protected override void Dispose(Boolean disposing)
        {
            // Checked again under the lock so that only one thread disposes; the flags are set in
            // finally, so the instance counts as disposed even after an error.
            if (this.IsDisposing || this.IsDisposed) return;

            lock (this.SyncRoot)
            {
                if (this.IsDisposing || this.IsDisposed) return;

                this.IsDisposing = true;
            }

            LoggerDelegateHelper.Log(Log, this, TraceLevel.Verbose, () => "Disposing");
            try
            {
                if ((this.State == ClientState.Connected) || (this.State == ClientState.Connecting))
                {
                    // Disconnect raises Disconnected with reconnect set to false, and IsDisposing
                    // is already set, so a pending retry will not connect again.
                    this.Disconnect();
                }

                // Dispose the Component itself...
                base.Dispose(disposing);

                LoggerDelegateHelper.Log(Log, this, TraceLevel.Info, () => "Disposed");
            }
            catch (Exception exception)
            {
                LoggerDelegateHelper.Log(Log, this, TraceLevel.Error, () => "Error disposing. Reason: " + exception);
                // Errors are swallowed on explicit Dispose but rethrown on the finalizer path,
                // where the finalizer's own catch absorbs them.
                if (!disposing) throw;
            }
            finally
            {
                this.IsDisposing = false;
                this.IsDisposed  = true;
            }
        }
        #endregion
        #endregion
    }
}
