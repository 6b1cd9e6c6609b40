namespace Evvovik.Tests.SivisionConnect
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.Serialization;
    using Evvovik.SivisionConnect;
    using Evvovik.SivisionConnect.Camera;
    using Evvovik.SivisionConnect.Configuration;
    using Xunit;

    public class SivisionConnectTests
    {
        private static T RoundTrip<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        private static T RoundTripAs<T>(object value)
        {
            var converter = TypeDescriptor.GetConverter(typeof(T));
            return (T)converter.ConvertFromInvariantString(converter.ConvertToInvariantString(value));
        }

        [Fact]
        public void KeysRoundTripThroughTheirConvertersAndDataContracts()
        {
            var client = new ClientKey(Guid.NewGuid(), "Client, with comma");
            Assert.Equal(client, RoundTripAs<ClientKey>(client));
            Assert.Equal(client, RoundTrip(client));
            Assert.Equal(client.Name, RoundTrip(client).Name);
            Assert.Equal(ClientKey.Empty, RoundTripAs<ClientKey>(ClientKey.Empty));
            Assert.NotEqual(client, new ClientKey(client.Id, "Other"));
            Assert.Throws<FormatException>(() => ClientKey.Parse("(no guid, name)"));

            var device = DeviceKey.FendeVanplus;
            Assert.Equal(device.Name, RoundTripAs<DeviceKey>(device).Name);
            Assert.Equal(device, RoundTrip(device));
            Assert.Equal(device.Name, RoundTrip(device).Name);

            var idName = IdName.Parse("(11111111-2222-3333-4444-555555555555, Foo)");
            Assert.Equal(idName, RoundTripAs<IdName>(idName));
        }

        [Fact]
        public void ServerValuesReadAsTheNamesThatClientsActOn()
        {
            Assert.Equal(ClientRegistrationFaultCode.NotUnique, RoundTrip(new ClientRegistrationFault(ClientRegistrationFaultCode.ClientAlreadyRegistered)).Code);
            var awaiter = RoundTrip(new MountStateChangedEventArgs(Guid.NewGuid(), Guid.NewGuid(), MountState.Awaiter));
            Assert.Equal(MountState.Mounting, awaiter.MountState);
            Assert.Equal(MountState.Unmounted, RoundTrip(new MountStateChangedEventArgs(Guid.Empty, Guid.Empty, MountState.NotMounted)).MountState);
            Assert.Equal(FootControllerCommand.SimulateButtonPress, RoundTrip(new FootControllerPressedEventArgs(FootControllerCommand.SimulateButtonPress)).Command);
        }

        [Fact]
        public void WcfConfigurationAddressesEachServiceAndReadsItsAlternatePortBack()
        {
            var wcf = WcfConfiguration.Instance;
            var management = wcf.GetEndpointAddress(wcf.DefaultPortNumber, wcf.DefaultManagementServiceName).Uri;
            var camera = wcf.GetEndpointAddress(wcf.DefaultPortNumber + 1, wcf.DefaultCameraServiceName).Uri;
            Assert.Equal("net.tcp", management.Scheme);
            Assert.Equal(53248, management.Port);
            Assert.Equal(53249, camera.Port);
            Assert.NotEqual(management.AbsolutePath, camera.AbsolutePath);
            Assert.Equal("net.tcp", wcf.DefaultBinding.Scheme);

            string service = "Test" + Guid.NewGuid().ToString("N");
            try
            {
                Assert.Null(wcf.GetAlternatePortNumber(service, null));
                wcf.SetAlternatePortNumber(service, 50123);
                Assert.Equal(50123, wcf.GetAlternatePortNumber(service, wcf.DefaultPortNumber));
            }
            finally
            {
                wcf.SetAlternatePortNumber(service, 0);
            }

            Assert.Equal(wcf.DefaultPortNumber, wcf.GetAlternatePortNumber(service, wcf.DefaultPortNumber));
        }

        [Fact]
        public void RegistryTimestampsUseTheFormatThatTheRegistryParses()
        {
            var time = new DateTime(2024, 2, 29, 13, 5, 9);
            Assert.Equal("29.02.2024 13:05:09", FixFormatDateTimeConverter.Instance.ToString(time));
            Assert.Equal(time, FixFormatDateTimeConverter.Instance.FromString("29.02.2024 13:05:09"));
        }
    }
}
