/*
 * Checks VidPid parsing of USB device ids, and that DeviceChangeNotifier.Halt switches off a
 * notifier that was enabled.
 */
namespace Evvovik.Tests.IO.Usb
{
    using System;
    using Evvovik.IO.Usb;
    using Xunit;

    public class UsbTests
    {
        [Fact]
        public void VidPidParsesDeviceIdsAndRejectsOthers()
        {
            // The string converts implicitly. Pid is a short, and formatting writes Vid_ and Pid_
            // with lowercase hex.
            VidPid vidPid = @"HID\VID_0927&PID_701C\7&1A2B&0&0000";
            Assert.Equal(0x0927, vidPid.Vid);
            Assert.Equal((short)0x701c, vidPid.Pid);
            Assert.Equal("Vid_0927&Pid_701c", (string)vidPid);
            // Matching ignores case, and a missing PID part leaves Pid null.
            Assert.Null(VidPid.Parse("vid_0927").Pid);
            Assert.Throws<FormatException>(() => VidPid.Parse("VID_09ZZ&PID_0001"));
            Assert.Throws<ArgumentNullException>(() => VidPid.Parse(null));
        }

        [Fact]
        public void HaltSwitchesOffEveryNotifier()
        {
            // Without WMI events (Mono) switching on only logs that; the server's Halt at shutdown
            // switches it off again.
            using (var notifier = new DeviceChangeNotifier { IsEnabled = true })
            {
                DeviceChangeNotifier.Halt();
                Assert.False(notifier.IsEnabled);
            }
        }
    }
}
