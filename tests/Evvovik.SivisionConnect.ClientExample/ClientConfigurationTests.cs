/*
 * Round-trips ClientConfiguration through its file inside a folder made for the test. With no file
 * it yields the defaults; values are set through each property's TypeDescriptor converter as a
 * property grid would, then saved and loaded back; a malformed file yields the defaults again. The
 * constructor makes the type's static setup run while XDG_DATA_HOME points at that folder.
 */
namespace Evvovik.Tests.SivisionConnect.ClientExample
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Evvovik.SivisionConnect.Camera;
    using Evvovik.SivisionConnect.ClientExample;
    using Evvovik.SivisionConnect.Configuration;
    using Xunit;

    public class ClientConfigurationTests : IDisposable
    {
        /// <summary>
        /// A unique folder name per test instance, so runs never share a configuration file.
        /// </summary>
        private readonly string _DataHome = Path.Combine(Path.GetTempPath(), "clientexample-" + Guid.NewGuid().ToString("N"));

        public ClientConfigurationTests()
        {
            // The file's path is fixed when the type is first used: point LocalApplicationData
            // (Mono: XDG_DATA_HOME) at a folder of this test for that moment.
            string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _DataHome);
            // A static constructor runs at most once per AppDomain; if it has already run, this
            // call does nothing and the path stays as first fixed.
            RuntimeHelpers.RunClassConstructor(typeof(ClientConfiguration).TypeHandle);
            // Puts the previous value back; a null value removes the variable again.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        }

        public void Dispose()
        {
            // No folder exists if the test failed before Save.
            if (Directory.Exists(_DataHome)) Directory.Delete(_DataHome, true);
        }

        [Fact]
        public void ConfigurationSetThroughItsConvertersRoundTripsThroughItsFile()
        {
            // No file yet: the defaults, with the SDK SimuCam as the device.
            var config = ClientConfiguration.Load();
            Assert.Equal(DeviceKey.SimuCam.Id, config.DeviceKey.Id);
            Assert.Equal(DeviceKey.SimuCam.Name, config.DeviceKey.Name);
            Assert.Equal(new Guid("E40E3743-D444-4dd3-9EBC-BABD5D2CF5C8"), config.ClientKey.Id);
            // No port is stored by default, so the property is null rather than a number.
            Assert.Null(config.SivisionConnectPortNumber);

            // Set the values as the property grid does, through each property's converter.
            var properties = TypeDescriptor.GetProperties(config);
            var device = properties["DeviceKey"];
            var offered = device.Converter.GetStandardValues().Cast<IdName>().ToList();
            Assert.Contains(offered, key => key.Id == DeviceKey.SimuCam.Id);
            device.SetValue(config, offered.Single(key => key.Id == DeviceKey.FendeNexF.Id));
            var clientKey = new IdName { Id = Guid.NewGuid(), Name = "Round trip client" };
            // The converter parses IdName's string form, so converting clientKey.ToString() gives
            // a key equal to clientKey, as the load check expects.
            properties["ClientKey"].SetValue(config, properties["ClientKey"].Converter.ConvertFromInvariantString(clientKey.ToString()));
            properties["SivisionConnectPortNumber"].SetValue(config, properties["SivisionConnectPortNumber"].Converter.ConvertFromInvariantString("50123"));
            config.ClientConfigurationSettings.IsQuickshotClient = true;
            config.ClientConfigurationSettings.ActivateOnPickup = false;
            // 1024 is refused and the property keeps 50123, which is what gets saved.
            Assert.Throws<ArgumentOutOfRangeException>(() => config.SivisionConnectPortNumber = 1024);
            config.Save();

            var loaded = ClientConfiguration.Load();
            Assert.Equal(new IdName { Id = DeviceKey.FendeNexF.Id, Name = DeviceKey.FendeNexF.Name }, loaded.DeviceKey);
            Assert.Equal(clientKey, loaded.ClientKey);
            Assert.Equal(50123, loaded.SivisionConnectPortNumber);
            Assert.True(loaded.ClientConfigurationSettings.IsQuickshotClient);
            Assert.False(loaded.ClientConfigurationSettings.ActivateOnPickup);
            // DeactivateOnPutDown was never set, so this shows its default of true survives the
            // save and load.
            Assert.True(loaded.ClientConfigurationSettings.DeactivateOnPutDown);

            // A malformed file gives the defaults again.
            File.WriteAllText(Directory.GetFiles(_DataHome, "Configuration.xml", SearchOption.AllDirectories).Single(), "<ClientConfiguration><DeviceKey");
            Assert.Equal(DeviceKey.SimuCam.Id, ClientConfiguration.Load().DeviceKey.Id);
        }
    }
}
