/*
 * Exercises the camera client first against an in-process WCF camera service, then against a real
 * server process that stops and restarts. CameraService keeps the key each session registers and
 * answers device and mount calls with fixed values, pushing a mount callback through the caller's
 * duplex channel. AbortFailingManagementClient swaps in a callback handler whose service channel
 * is wrapped so the first Abort throws, which lets the second test check that the client still
 * reconnects after that failure.
 */
namespace Evvovik.Tests.SivisionConnect.Client
{
    using System;
    using System.IO;
    using System.ServiceModel;
    using System.Threading;
    using Evvovik.SivisionConnect;
    using Evvovik.SivisionConnect.Camera;
    using Evvovik.SivisionConnect.Client;
    using Evvovik.SivisionConnect.Client.Camera;
    using Evvovik.SivisionConnect.Client.Management;
    using Evvovik.SivisionConnect.Configuration;
    using Evvovik.Tests.SivisionConnect.Server;
    using Xunit;

    /// <summary>
    /// The camera client against a camera service on a free loopback port that answers as the server
    /// does: a mount while another client holds the device gets Awaiter and a MountStateChanged
    /// callback, an unknown device a MountFault.
    /// </summary>
    public class CameraClientTests
    {
        /// <summary>
        /// One device ID for the whole test run; MountDevice accepts only this ID, and the device
        /// list reports it.
        /// </summary>
        internal static readonly Guid Device = Guid.NewGuid();

        [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
        public class CameraService : ISivisionConnectCameraService
        {
            /// <summary>
            /// With a per-session instance each connected client gets its own service object, so
            /// this holds the key of the client on this session only.
            /// </summary>
            private ClientKey client;

            public void Register(ClientKey clientKey)
            {
                this.client = clientKey;
            }

            public void Unregister() { }

            /// <summary>
            /// Relies on Register having run on this session; with the test's client named Test,
            /// the device is named "Camera Test".
            /// </summary>
            public DeviceKey[] GetDeviceCollection() { return new[] { new DeviceKey(Device, "Camera " + this.client.Name) }; }

            public MountState MountDevice(Guid deviceId)
            {
                if (deviceId != Device)
                {
                    // Any other ID fails with a typed MountFault, which the client sees as
                    // FaultException<MountFault> with code UnknownDevice.
                    throw new FaultException<MountFault>(new MountFault(MountFaultCode.UnknownDevice), "unknown");
                }

                // The callback is sent back on the caller's own duplex channel before the reply,
                // so the client receives MountStateChanged during or just after this call.
                OperationContext.Current.GetCallbackChannel<ISivisionConnectCameraServiceCallback>().MountStateChanged(new MountStateChangedEventArgs(this.client.Id, deviceId, MountState.Awaiter));
                return MountState.Awaiter;
            }

            public MountState UnmountDevice(Guid deviceId) { return MountState.NotMounted; }
            public MountState GetMountState(Guid deviceId) { return MountState.NotMounted; }
            public OperationState ActivateDevice(Guid deviceId) { return new OperationState(true, true); }
            public OperationState DeactivateDevice(Guid deviceId) { return new OperationState(true, false); }
            public OperationState GetDeviceOperationState(Guid deviceId) { return new OperationState(true, false); }
            public void SetClientConfigurationSettings(ClientConfigurationSettings settings) { }
        }

        /// <summary>
        /// Opens a host for CameraService on the given port, using the configuration's default
        /// binding and camera service endpoint name so the client finds it where it looks by
        /// default; opening may take up to five seconds.
        /// </summary>
        private static ServiceHost Host(int port)
        {
            var host = new ServiceHost(typeof(CameraService));
            var wcf = WcfConfiguration.Instance;
            host.AddServiceEndpoint(typeof(ISivisionConnectCameraService), wcf.DefaultBinding, wcf.GetEndpointAddress(port, wcf.DefaultCameraServiceName).Uri);
            host.Open(TimeSpan.FromSeconds(5));
            return host;
        }

        [Fact]
        public void ConnectsRegistersMountsAndReceivesTheMountStateCallback()
        {
            int port = ServerProcess.FreePort(0);
            var host = Host(port);
            // The client is pointed at the same port and given a fresh key whose name, Test, comes
            // back in the device name.
            var client = new SivisionConnectCameraClient { PortNumber = port, ClientKey = new ClientKey(Guid.NewGuid(), "Test") };
            try
            {
                var changed = new ManualResetEventSlim();
                MountStateChangedEventArgs received = null;
                // The handler runs on a callback thread, so the test waits on the event instead of
                // reading received straight away.
                client.Callback.MountStateChanged += (s, e) => { received = e; changed.Set(); };

                client.Connect(false);
                Assert.Equal(ClientState.Connected, client.State);
                Assert.Equal("Camera Test", client.Synchronized(service => service.GetDeviceCollection())[0].Name);
                // The service answers Awaiter in both the reply and the callback, yet the client
                // reports Mounting in both, so the client maps the server's state before handing
                // it on.
                Assert.Equal(MountState.Mounting, client.Synchronized(service => service.MountDevice(Device)));
                Assert.True(changed.Wait(TimeSpan.FromSeconds(5)));
                Assert.Equal(MountState.Mounting, received.MountState);
                // An unknown ID must surface through Synchronized as the typed exception, with its
                // detail intact.
                var fault = Assert.Throws<FaultException<MountFault>>(() => client.Synchronized(service => service.MountDevice(Guid.NewGuid())));
                Assert.Equal(MountFaultCode.UnknownDevice, fault.Detail.Code);
            }
            finally
            {
                client.Dispose();
                // Abort shuts the host at once without waiting for open sessions to close.
                host.Abort();
            }
        }

        /// <summary>
        /// On the server's ServiceShuttingDown the client unregisters and aborts its channel. Under
        /// Mono that Abort throws when the server has already shut the socket, and the channel stays
        /// open: the client still notices and registers again once the server is back.
        /// </summary>
        [Fact]
        public void ClientWhoseAbortThrowsOnServiceShuttingDownReconnectsToTheRestartedServer()
        {
            // A separate server process; the using block disposes it even when an assertion fails.
            using (var server = new ServerProcess().Start())
            {
                var client = new AbortFailingManagementClient(server.ManagementPort);
                try
                {
                    client.Connect(true);
                    server.Stop();
                    // Stopping the server sends ServiceShuttingDown; the client must leave
                    // Connected within ten seconds, and the flag then shows its Abort was reached
                    // and threw.
                    ServerProcess.WaitFor(() => client.State != ClientState.Connected, "the client to leave the going server", 10);
                    Assert.True(client.AbortThrew);
                    server.Start();
                    // After the restart the client has up to twenty seconds to register again by
                    // itself.
                    ServerProcess.WaitFor(() => client.State == ClientState.Connected, "the client to register again", 20);
                }
                finally
                {
                    // In finally, so the client is taken down whichever wait fails.
                    client.Leave();
                }
            }
        }
    }

    /// <summary>
    /// A management client whose channel's first Abort throws and leaves the channel open, as
    /// Mono's does when the going server has already shut the socket.
    /// </summary>
    public class AbortFailingManagementClient : TestManagementClient
    {
        public AbortFailingManagementClient(int port) : base(port) { }

        /// <summary>
        /// Set by the first Abort of any wrapper; kept on the client, it outlives the short-lived
        /// wrappers, so only one Abort in the whole run throws.
        /// </summary>
        public bool AbortThrew { get; private set; }

        protected override SivisionConnectServiceCallbackHandlerBase CreateServiceCallback()
        {
            return new Handler(this);
        }

        private class Handler : SivisionConnectManagementServiceCallbackHandler
        {
            private readonly AbortFailingManagementClient client;

            public Handler(AbortFailingManagementClient client) : base(client)
            {
                this.client = client;
            }

            /// <summary>
            /// Each read wraps the base channel anew; a null channel stays null, so the base
            /// handler's own no-channel handling is unchanged.
            /// </summary>
            protected override ICommunicationObject ServiceChannel
            {
                get
                {
                    var channel = base.ServiceChannel;
                    return channel == null ? null : new FirstAbortThrows(channel, this.client);
                }
            }
        }

        private class FirstAbortThrows : ICommunicationObject
        {
            private readonly ICommunicationObject channel;
            private readonly AbortFailingManagementClient client;

            public FirstAbortThrows(ICommunicationObject channel, AbortFailingManagementClient client)
            {
                this.channel = channel;
                this.client = client;
            }

            public CommunicationState State { get { return this.channel.State; } }

            public void Abort()
            {
                if (!this.client.AbortThrew)
                {
                    this.client.AbortThrew = true;
                    // The throw comes before the real Abort, so the wrapped channel keeps its
                    // state, as if the socket write had failed.
                    throw new IOException("Unable to write data to the transport connection: The socket has been shut down.");
                }
                this.channel.Abort();
            }

            /// <summary>
            /// Every other member forwards to the wrapped channel, so event handlers are attached
            /// to the real channel and fire as it changes state.
            /// </summary>
            public event EventHandler Closed { add { this.channel.Closed += value; } remove { this.channel.Closed -= value; } }
            public event EventHandler Closing { add { this.channel.Closing += value; } remove { this.channel.Closing -= value; } }
            public event EventHandler Faulted { add { this.channel.Faulted += value; } remove { this.channel.Faulted -= value; } }
            public event EventHandler Opened { add { this.channel.Opened += value; } remove { this.channel.Opened -= value; } }
            public event EventHandler Opening { add { this.channel.Opening += value; } remove { this.channel.Opening -= value; } }
            public void Close() { this.channel.Close(); }
            public void Close(TimeSpan timeout) { this.channel.Close(timeout); }
            public IAsyncResult BeginClose(AsyncCallback callback, object state) { return this.channel.BeginClose(callback, state); }
            public IAsyncResult BeginClose(TimeSpan timeout, AsyncCallback callback, object state) { return this.channel.BeginClose(timeout, callback, state); }
            public void EndClose(IAsyncResult result) { this.channel.EndClose(result); }
            public void Open() { this.channel.Open(); }
            public void Open(TimeSpan timeout) { this.channel.Open(timeout); }
            public IAsyncResult BeginOpen(AsyncCallback callback, object state) { return this.channel.BeginOpen(callback, state); }
            public IAsyncResult BeginOpen(TimeSpan timeout, AsyncCallback callback, object state) { return this.channel.BeginOpen(timeout, callback, state); }
            public void EndOpen(IAsyncResult result) { this.channel.EndOpen(result); }
        }
    }
}
