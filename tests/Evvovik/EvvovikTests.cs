/*
 * Two xUnit tests: one reads and writes an alternate port for a freshly named service through the
 * registry wrapper, and the other checks how CanMessage compares and prints.
 */
namespace Evvovik.Tests.Base
{
    using System;
    using Evvovik.Can;
    using Xunit;

    public class EvvovikTests
    {
        [Fact]
        public void AlternatePortNumberRoundTripsThroughTheRegistry()
        {
            // A new GUID-based service name keeps the read from finding a value left behind by an
            // earlier run.
            string service = "Test" + Guid.NewGuid().ToString("N");
            Assert.Equal((ushort?)1234, Evvovik.Win32.Registry.GetAlternatePortNumber(service, 1234));
            Evvovik.Win32.Registry.SetAlternatePortNumber(service, 50001);
            Assert.Equal((ushort?)50001, Evvovik.Win32.Registry.GetAlternatePortNumber(service, 1234));
            // Writing zero makes the getter fall back to the supplied default of 1234 again.
            Evvovik.Win32.Registry.SetAlternatePortNumber(service, 0);
            Assert.Equal((ushort?)1234, Evvovik.Win32.Registry.GetAlternatePortNumber(service, 1234));
        }

        [Fact]
        public void CanMessagesCompareByContentAndPrintTheirBytes()
        {
            var a = new CanMessage { Id = 0x1A, Type = CanMessageType.Rtr, Data = new byte[] { 0x01, 0xAB } };
            var b = new CanMessage { Id = 0x1A, Type = CanMessageType.Request, Data = new byte[] { 0x01, 0xAB }, Timestamp = DateTime.Now };
            var c = new CanMessage { Id = 0x1A, Type = CanMessageType.Rtr, Data = new byte[] { 0x01, 0xAC } };
            // a and b differ in Type and Timestamp but are expected to be equal, while c differs
            // from a only in its last data byte.
            Assert.True(a == b);
            Assert.True(a != c);
            // Id 0x1A is expected to print as three hex digits after leading padding.
            Assert.StartsWith("                        0x01A ", a.ToString());
            Assert.EndsWith(" 01 AB", a.ToString());
        }
    }
}
