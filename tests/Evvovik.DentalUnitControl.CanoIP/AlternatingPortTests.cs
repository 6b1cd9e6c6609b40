/*
 * Checks the CanoIP connection settings. An internal client type that finds nothing on its primary
 * port must connect to the alternate port registered for its service name, and the configuration
 * element must validate the dental unit's address.
 */
namespace Evvovik.Tests.CanoIP
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using Evvovik.DentalUnitControl.CanoIP.Configuration;
    using Evvovik.Net.TcpIp;
    using Evvovik.Tests.SivisionConnect.Server;
    using Xunit;

    public class AlternatingPortTests
    {
        [Fact]
        public void ClientFallsBackToTheAlternatePortRegisteredForItsService()
        {
            // A unique service name and a port with no listener mean only the registry entry can
            // lead the client to the listener.
            var service = "CanoIPTest" + Guid.NewGuid().ToString("N");
            var closedPort = ServerProcess.FreePort(0);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var alternatePort = ((IPEndPoint)listener.LocalEndpoint).Port;
            Evvovik.Win32.Registry.SetAlternatePortNumber(service, (ushort)alternatePort);
            // The client type is not public, so it is looked up by name and created through
            // reflection, passing the port and the service name.
            var type = typeof(CompositeObjModelProviderConfigurationElement).Assembly.GetType("Evvovik.DentalUnitControl.CanoIP.AlternatingPortTcpIpClient");
            var client = (TcpIpClient)Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { (DucpServicePort)closedPort, service }, null);
            try
            {
                client.OpenAsync(IPAddress.Loopback);
                var accepted = listener.AcceptTcpClientAsync();
                Assert.True(accepted.Wait(5000));
                accepted.Result.Close();
            }
            finally
            {
                client.Dispose();
                listener.Stop();
                // The registry value is set back to 0 in finally, so a failed run leaves no
                // alternate port behind.
                Evvovik.Win32.Registry.SetAlternatePortNumber(service, 0);
            }
        }

        [Fact]
        public void ConfigurationRejectsAnAddressThatIsNoIpAddress()
        {
            var element = new CompositeObjModelProviderConfigurationElement { DentalUnitIpAddressString = "127.0.0.1" };
            // A rejected assignment throws and leaves the earlier address in place, and Clone
            // carries that address over.
            Assert.ThrowsAny<Exception>(() => element.DentalUnitIpAddressString = "no.address");
            Assert.Equal("127.0.0.1", element.Clone().DentalUnitIpAddressString);
        }
    }
}
