namespace Evvovik.Tests.SivisionConnect.Client
{
    using System;
    using System.ServiceModel;
    using System.Threading;
    using Evvovik.SivisionConnect;
    using Evvovik.SivisionConnect.Camera;
    using Evvovik.SivisionConnect.Client;
    using Evvovik.SivisionConnect.Client.Camera;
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
        internal static readonly Guid Device = Guid.NewGuid();

        [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
        public class CameraService : ISivisionConnectCameraService
        {
            private ClientKey client;

            public void Register(ClientKey clientKey)
            {
                this.client = clientKey;
            }

            public void Unregister() { }

            public DeviceKey[] GetDeviceCollection() { return new[] { new DeviceKey(Device, "Camera " + this.client.Name) }; }

            public MountState MountDevice(Guid deviceId)
            {
                if (deviceId != Device)
                {
                    throw new FaultException<MountFault>(new MountFault(MountFaultCode.UnknownDevice), "unknown");
                }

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
            var client = new SivisionConnectCameraClient { PortNumber = port, ClientKey = new ClientKey(Guid.NewGuid(), "Test") };
            try
            {
                var changed = new ManualResetEventSlim();
                MountStateChangedEventArgs received = null;
                client.Callback.MountStateChanged += (s, e) => { received = e; changed.Set(); };

                client.Connect(false);
                Assert.Equal(ClientState.Connected, client.State);
                Assert.Equal("Camera Test", client.Synchronized(service => service.GetDeviceCollection())[0].Name);
                Assert.Equal(MountState.Mounting, client.Synchronized(service => service.MountDevice(Device)));
                Assert.True(changed.Wait(TimeSpan.FromSeconds(5)));
                Assert.Equal(MountState.Mounting, received.MountState);
                var fault = Assert.Throws<FaultException<MountFault>>(() => client.Synchronized(service => service.MountDevice(Guid.NewGuid())));
                Assert.Equal(MountFaultCode.UnknownDevice, fault.Detail.Code);
            }
            finally
            {
                client.Dispose();
                host.Abort();
            }
        }
    }
}
