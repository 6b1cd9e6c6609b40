/*
 * Checks that ClientKey, DeviceKey and IdName survive two round trips: through their
 * TypeDescriptor converters as invariant strings, and through DataContractSerializer in memory.
 */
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
            // Writes value to a memory stream and reads it back with the same serializer; the
            // stream is rewound first, or ReadObject would start at the end.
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
            // Formats value with T's registered converter and parses that string back, so a
            // converter that cannot read its own output fails here.
            var converter = TypeDescriptor.GetConverter(typeof(T));
            return (T)converter.ConvertFromInvariantString(converter.ConvertToInvariantString(value));
        }

        [Fact]
        public void KeysRoundTripThroughTheirConvertersAndDataContracts()
        {
            // The name holds a comma, which the string form must keep intact even though a comma
            // also separates id and name in the parenthesized text.
            var client = new ClientKey(Guid.NewGuid(), "Client, with comma");
            Assert.Equal(client.ToString(), RoundTripAs<ClientKey>(client).ToString());
            Assert.Equal(client.ToString(), RoundTrip(client).ToString());
            Assert.Equal(ClientKey.Empty, RoundTripAs<ClientKey>(ClientKey.Empty));
            Assert.Throws<FormatException>(() => ClientKey.Parse("(no guid, name)"));

            var device = DeviceKey.FendeVanplus;
            Assert.Equal(device.Name, RoundTripAs<DeviceKey>(device).Name);
            Assert.Equal(device, RoundTrip(device));
            Assert.Equal(device.Name, RoundTrip(device).Name);

            var idName = IdName.Parse("(11111111-2222-3333-4444-555555555555, Foo)");
            Assert.Equal(idName, RoundTripAs<IdName>(idName));
            // IdName.Parse also accepts a bare GUID, with or without parentheses, giving the same
            // Id.
            Assert.Equal(idName.Id, IdName.Parse("11111111-2222-3333-4444-555555555555").Id);
            Assert.Equal(idName.Id, IdName.Parse("(11111111-2222-3333-4444-555555555555)").Id);
        }
    }
}
