/*
 * Tests the server through its real WCF client libraries against one daemon that every test in
 * ServerTests shares. StartedServer is the class fixture that starts the daemon and waits for the
 * simulated camera; TestCameraClient and TestManagementClient pin the clients to that daemon's
 * ports and queue their callbacks in blocking collections, which Next drains with a timeout.
 * SimulatedDentalUnit plays the dental unit side over TCP, so a test can push user interactions
 * into the server once the management service is told to connect to it. Every test leaves its
 * clients in finally, because the daemon and the registrations it holds stay up for the next test.
 */
namespace Evvovik.Tests.SivisionConnect.Server
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Net;
    using System.ServiceModel;
    using Evvovik.DentalUnitControl.Camera;
    using Evvovik.Net.TcpIp;
    using Evvovik.SivisionConnect;
    using Evvovik.SivisionConnect.Camera;
    using Evvovik.SivisionConnect.Client;
    using Evvovik.SivisionConnect.Client.Camera;
    using Evvovik.SivisionConnect.Client.Management;
    using Evvovik.SivisionConnect.Configuration;
    using Evvovik.SivisionConnect.Management;
    using Xunit;
    using FootControllerCommand = Evvovik.SivisionConnect.Camera.FootControllerCommand;
    using MountStateChangedEventArgs = Evvovik.SivisionConnect.Camera.MountStateChangedEventArgs;

    /// <summary>
    /// One server, started as the README starts it, for the tests of this class.
    /// </summary>
    public sealed class StartedServer : IDisposable
    {
        /// <summary>
        /// If anything after creating the process object fails, the daemon and its folder are
        /// disposed before rethrowing, since a fixture whose constructor threw is never handed back
        /// to be disposed.
        /// </summary>
        public StartedServer()
        {
            Server = new ServerProcess();
            try
            {
                Server.Start();
                // The simulated camera comes up shortly after the services.
                var management = new TestManagementClient(Server.ManagementPort);
                management.Connect(false);
                // Any connected device ends the wait, with the default 30-second limit.
                ServerProcess.WaitFor(() => management.Service.GetDeviceInformation(null).Any(device => device.IsConnected), "the camera");
                // Disconnects and disposes the management client, so the fixture holds no
                // registration while the tests run.
                management.Leave();
            }
            catch
            {
                Server.Dispose();
                throw;
            }
        }

        public ServerProcess Server { get; private set; }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    /// <summary>
    /// The real camera client, kept on the test server's port (also when it falls back to its
    /// alternate port, which otherwise may be another server's).
    /// </summary>
    public class TestCameraClient : SivisionConnectCameraClient
    {
        public TestCameraClient(int port, string name)
        {
            PortNumber = port;
            ClientKey = new ClientKey(Guid.NewGuid(), name);
            // Callbacks are stored as they arrive, so a test can wait for an event that came
            // before it started waiting.
            Callback.MountStateChanged += (s, e) => MountStates.Add(e);
            Callback.OperationStateChanged += (s, e) => OperationStates.Add(e);
            Callback.FootControllerPressed += (s, e) => FootControllerCommands.Add(e.Command);
        }

        public BlockingCollection<MountStateChangedEventArgs> MountStates = new BlockingCollection<MountStateChangedEventArgs>();
        public BlockingCollection<OperationStateChangedEventArgs> OperationStates = new BlockingCollection<OperationStateChangedEventArgs>();
        public BlockingCollection<FootControllerCommand> FootControllerCommands = new BlockingCollection<FootControllerCommand>();

        protected override ChannelFactory<ISivisionConnectCameraService> CreateServiceChannelFactory(int? portNumber, out int? effectivePortNumber)
        {
            // An explicit portNumber is still passed through; only null is replaced by PortNumber.
            return base.CreateServiceChannelFactory(portNumber ?? PortNumber, out effectivePortNumber);
        }
    }

    /// <summary>
    /// The real management client, kept on the test server's port as the camera client is.
    /// </summary>
    public class TestManagementClient : SivisionConnectManagementClient
    {
        public TestManagementClient(int port)
        {
            PortNumber = port;
            ClientKey = new ClientKey(Guid.NewGuid(), "Management test");
            Callback.ConfigurationChanged += (s, e) => Configurations.Add(e.Configuration);
        }

        public BlockingCollection<Configuration> Configurations = new BlockingCollection<Configuration>();

        protected override ChannelFactory<ISivisionConnectManagementService> CreateServiceChannelFactory(int? portNumber, out int? effectivePortNumber)
        {
            return base.CreateServiceChannelFactory(portNumber ?? PortNumber, out effectivePortNumber);
        }
    }

    /// <summary>
    /// A dental unit on a free loopback port that confirms the server's camera registration and
    /// status changes; the tests send its user interactions through Unit.
    /// </summary>
    public sealed class SimulatedDentalUnit : IDisposable
    {
        private readonly TcpIpServer _TcpIpServer;

        public SimulatedDentalUnit()
        {
            // The unit listens on loopback at a FreePort port; the server is pointed at it later
            // through ConnectCameraSimulator.
            Port = ServerProcess.FreePort(0);
            _TcpIpServer = new TcpIpServer((DucpServicePort)Port, true);
            Unit = new CameraControlServer(_TcpIpServer);
            // Every camera registration and every status change is answered with success, echoing
            // the picked-up flag back, so the server's requests are always confirmed.
            Unit.RegisterCameraReceived += (s, e) => Unit.SendCameraRegisteredResponse(true);
            Unit.ChangeCameraStatusReceived += (s, e) => Unit.SendCameraStatusResponse(e.PickedUp, true);
            // OpenAsync is not awaited, so the constructor can return before the listener is open;
            // the tests wait on IsDentalUnitConnected instead.
            _TcpIpServer.OpenAsync(IPAddress.Loopback);
        }

        public int Port { get; private set; }

        public CameraControlServer Unit { get; private set; }

        public void Dispose()
        {
            _TcpIpServer.Dispose();
        }
    }

    public static class TestClients
    {
        /// <summary>
        /// Disconnects a test client that is connected, and disposes it.
        /// </summary>
        public static void Leave<TService, TServiceCallbackHandler>(this SivisionConnectClientBase<TService, TServiceCallbackHandler> client)
            where TService : class, ISivisionConnectServiceBase
            where TServiceCallbackHandler : class, ISivisionConnectServiceBaseCallbackHandler
        {
            // The IsDisposed check makes a repeated call return at once, which lets finally blocks
            // call Leave on clients the test already left.
            if (client.IsDisposed)
                return;
            // Only a connected client is disconnected; one whose Connect failed, as in the
            // duplicate-key test, is just disposed.
            if (client.State == ClientState.Connected)
                client.Disconnect();
            client.Dispose();
        }
    }

    /// <summary>
    /// The server's jobs through its two services and the client libraries (004, 006).
    /// </summary>
    public class ServerTests : IClassFixture<StartedServer>
    {
        private static readonly Guid SimuCam = new Guid(ServerProcess.SimuCamId);
        /// <summary>
        /// Each Next call waits at most 15 seconds in total, not 15 seconds per event taken.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

        private readonly ServerProcess _Server;

        public ServerTests(StartedServer server)
        {
            _Server = server.Server;
        }

        private TestCameraClient ConnectCameraClient(string name)
        {
            var client = new TestCameraClient(_Server.CameraPort, name);
            client.Connect(false);
            return client;
        }

        private static void Disconnect(params TestCameraClient[] clients)
        {
            foreach (var client in clients)
            {
                client.Leave();
            }
        }

        private static T Next<T>(BlockingCollection<T> events, Func<T, bool> match)
        {
            var end = DateTime.UtcNow + Timeout;
            T item;
            // Takes events in arrival order and discards those that do not match until one does;
            // the remaining time is recomputed each round and clamped at zero, so after the
            // deadline TryTake only returns events already queued and the loop ends once the queue
            // is empty. Discarded events are gone for later calls.
            while (events.TryTake(out item, end - DateTime.UtcNow > TimeSpan.Zero ? end - DateTime.UtcNow : TimeSpan.Zero))
            {
                if (match(item))
                    return item;
            }
            throw new TimeoutException("The expected event did not come");
        }

        [Fact]
        public void CameraClientsMountInTurnActivateAndGetTheirEvents()
        {
            var first = ConnectCameraClient("First");
            var second = ConnectCameraClient("Second");
            try
            {
                var devices = first.Service.GetDeviceCollection();
                Assert.Contains(devices, device => device.Id == SimuCam && device.Name == "SDK SimuCam");

                Assert.Equal(MountState.Mounted, first.Service.MountDevice(SimuCam));
                Next(first.MountStates, e => e.DeviceId == SimuCam && e.MountState == MountState.Mounted);
                Assert.Equal(MountState.Awaiter, second.Service.MountDevice(SimuCam));
                // second is already in the queue, so asking again faults instead of returning
                // Awaiter.
                Assert.Equal(MountFaultCode.AlreadyMounted, Assert.Throws<FaultException<MountFault>>(() => second.Service.MountDevice(SimuCam)).Detail.Code);

                Assert.True(first.Service.ActivateDevice(SimuCam).IsActivated);
                Next(first.OperationStates, e => e.DeviceId == SimuCam && e.OperationState.IsActivated);
                Assert.Equal(MountFaultCode.NotMounted, Assert.Throws<FaultException<MountFault>>(() => second.Service.ActivateDevice(SimuCam)).Detail.Code);

                Assert.Equal(MountState.NotMounted, first.Service.UnmountDevice(SimuCam));
                // Unmounting by first must hand the camera to second, which was queued as Awaiter.
                Next(second.MountStates, e => e.DeviceId == SimuCam && e.MountState == MountState.Mounted);
                Assert.Equal(MountState.Mounted, second.Service.GetMountState(SimuCam));
                Assert.False(second.Service.DeactivateDevice(SimuCam).IsActivated);

                // A holder that goes away hands the camera on as well.
                Assert.Equal(MountState.Awaiter, first.Service.MountDevice(SimuCam));
                // second never unmounts; disconnecting alone must move the camera to first.
                second.Leave();
                Next(first.MountStates, e => e.DeviceId == SimuCam && e.MountState == MountState.Mounted);
                // Unmounted so the shared daemon has the camera free for the next test.
                first.Service.UnmountDevice(SimuCam);
            }
            finally
            {
                Disconnect(first, second);
            }
        }

        [Fact]
        public void SecondClientWithTheSameKeyIsRefusedAndTheReferenceIdIsMasked()
        {
            var first = ConnectCameraClient("Same");
            // Only the key is copied; this client has its own callbacks and channel.
            var second = new TestCameraClient(_Server.CameraPort, "Same") { ClientKey = first.ClientKey };
            // The imaging host's module (007) registers with the reference client's id under a name of its own.
            var reference = new TestCameraClient(_Server.CameraPort, "Imaging host") { ClientKey = new ClientKey(new Guid("9AA4E540-1535-4D90-A415-0274CD3C1E10"), "Imaging host") };
            reference.Connect(false);
            var management = new TestManagementClient(_Server.ManagementPort);
            management.Connect(false);
            try
            {
                var fault = Assert.Throws<FaultException<ClientRegistrationFault>>(() => second.Connect(false));
                Assert.Equal(ClientRegistrationFaultCode.ClientAlreadyRegistered, fault.Detail.Code);
                Assert.NotEqual(ClientState.Connected, second.State);
                var clients = management.Service.GetCameraClients();
                Assert.Single(clients, client => client == first.ClientKey);
                // The reference client is listed with Guid.Empty as its id but keeps its name, and
                // the next assertion checks that its real key is absent.
                Assert.Single(clients, client => client.Id == Guid.Empty && client.Name == "Imaging host");
                Assert.DoesNotContain(clients, client => client == reference.ClientKey);
            }
            finally
            {
                management.Leave();
                Disconnect(first, second, reference);
            }
        }

        [Fact]
        public void ClientWhoseConnectionEndsIsUnregisteredAndItsKeyRegistersAgain()
        {
            // again lends its key and callback object to the raw channel below and is later
            // connected normally with the same key.
            var again = new TestCameraClient(_Server.CameraPort, "Ended");
            // A client process that ends closes its connection without unregistering.
            var factory = new DuplexChannelFactory<ISivisionConnectCameraService>(new InstanceContext(again.Callback), WcfConfiguration.Instance.DefaultBinding,
                WcfConfiguration.Instance.GetEndpointAddress(_Server.CameraPort, WcfConfiguration.Instance.DefaultCameraServiceName));
            var management = new TestManagementClient(_Server.ManagementPort);
            management.Connect(false);
            try
            {
                var ended = factory.CreateChannel();
                ended.Register(again.ClientKey);
                Assert.Contains(management.Service.GetCameraClients(), client => client == again.ClientKey);
                ((ICommunicationObject)ended).Abort();
                ServerProcess.WaitFor(() => !management.Service.GetCameraClients().Contains(again.ClientKey), "the ended client's removal", 10);
                // If the old registration were still held, connecting with the same key would
                // fault with ClientAlreadyRegistered.
                again.Connect(false);
                Assert.Equal(ClientState.Connected, again.State);
            }
            finally
            {
                // Aborting the factory also closes the raw channel when the test failed before its
                // own Abort ran.
                factory.Abort();
                management.Leave();
                Disconnect(again);
            }
        }

        [Fact]
        public void ManagementClientReadsTheServer()
        {
            var camera = ConnectCameraClient("Watched");
            var management = new TestManagementClient(_Server.ManagementPort);
            management.Connect(false);
            try
            {
                var about = management.Service.GetAbout();
                // Entries are full assembly names; the trailing comma stops names that only begin
                // with Evvovik.SivisionConnect.Server, such as the Host assembly, from matching.
                Assert.Contains(about.ActivatedLibraries, library => library.StartsWith("Evvovik.SivisionConnect.Server,"));
                Assert.True(management.Service.GetServerConnectionState().IsCameraServiceAvailable);
                Assert.Contains(management.Service.GetCameraClients(), client => client == camera.ClientKey);

                var information = management.Service.GetDeviceInformation(null).Single(device => device.DeviceKey.Id == SimuCam);
                Assert.True(information.IsConnected);
                Assert.NotNull(information.Attributes.SerialNumber);
                Assert.NotNull(information.OperationState);

                var configuration = management.Service.GetConfiguration();
                Assert.Equal("127.0.0.1", configuration.DentalUnitIpAddress);
                Assert.Equal(_Server.CameraPort, configuration.CameraServicePortNumber);
            }
            finally
            {
                management.Leave();
                Disconnect(camera);
            }
        }

        [Fact]
        public void DentalUnitPickUpAndFootControllerReachTheCameraClient()
        {
            var dentalUnit = new SimulatedDentalUnit();
            var unit = dentalUnit.Unit;
            var management = new TestManagementClient(_Server.ManagementPort);
            management.Connect(false);
            var camera = ConnectCameraClient("Picker");
            try
            {
                // Points the server at the simulated unit's loopback port; finally turns the link
                // off again so later tests run without a dental unit.
                management.Service.ConnectCameraSimulator(true, (ushort)dentalUnit.Port);
                ServerProcess.WaitFor(() => management.Service.GetServerConnectionState().IsDentalUnitConnected, "the dental unit link");
                Assert.Equal(MountState.Mounted, camera.Service.MountDevice(SimuCam));

                // The server must turn this user interaction into an operation-state callback with
                // IsPickedUp set.
                unit.SendUserInteractionCameraEvent(true, true);
                Next(camera.OperationStates, e => e.DeviceId == SimuCam && e.OperationState.IsPickedUp);

                unit.SendUserInteractionFootcontrollerEvent(Evvovik.DentalUnitControl.Camera.FootControllerCommand.ShowNextPictureUp);
                // With a match-all predicate Next returns the first queued command;
                // ShowNextPictureUp from the unit must arrive at the camera client as Increment.
                Assert.Equal(FootControllerCommand.Increment, Next(camera.FootControllerCommands, e => true));

                // Panel use comes as the simulated button press (PanelManager).
                unit.SendUserInteractionPanelEvent(PanelCommand.CameraSavePic);
                Assert.Equal(FootControllerCommand.SimulateButtonPress, Next(camera.FootControllerCommands, e => true));
            }
            finally
            {
                // Runs even when the test failed, before the clients and the unit's listener are
                // closed.
                management.Service.ConnectCameraSimulator(false, (ushort)dentalUnit.Port);
                management.Leave();
                Disconnect(camera);
                dentalUnit.Dispose();
            }
        }
    }
}
