/*
 * Checks how SiucomEvents turns menu window messages into camera commands in a VideoEvent,
 * including a pedal release that counts only after a press.
 */
namespace Evvovik.Tests.SiucomContracts
{
    using Evvovik.Business.Siucom.Contracts;
    using Xunit;

    public class SiucomEventsTests
    {
        [Fact]
        public void MenuMessagesMapToCameraCommandsAndAShortPedalPressFreezes()
        {
            // The same message is passed by ref to every call; after a false result its contents
            // aren't checked.
            var message = new VideoEvent();
            Assert.True(SiucomEvents.IsCameraEvent(SiucomEvents.MenuId, SiucomEvents.CameraOn, ref message));
            Assert.Equal(SiucomEvents.CAMERA_ON, message.MessageParams[0]);

            // A release without a press, a press alone and combined bits give no command.
            Assert.False(SiucomEvents.IsCameraEvent(SiucomEvents.MenuId, SiucomEvents.PedalButtonUp, ref message));
            Assert.False(SiucomEvents.IsCameraEvent(SiucomEvents.MenuId, SiucomEvents.PedalButtonDown, ref message));
            Assert.False(SiucomEvents.IsCameraEvent(SiucomEvents.MenuId, SiucomEvents.CameraOn | SiucomEvents.CameraOff, ref message));
            // This release follows the press above, so it yields CAMERA_FREEZE; the next release
            // finds no press left and gives nothing.
            Assert.True(SiucomEvents.IsCameraEvent(SiucomEvents.MenuId, SiucomEvents.PedalButtonUp, ref message));
            Assert.Equal(SiucomEvents.CAMERA_FREEZE, message.MessageParams[0]);
            Assert.False(SiucomEvents.IsCameraEvent(SiucomEvents.MenuId, SiucomEvents.PedalButtonUp, ref message));

            // CameraOn under another menu id isn't a camera event; IDM_ISAVEUPDATE with parameter
            // 0 maps to CAMERA_SAVE.
            Assert.False(SiucomEvents.IsCameraEvent(SiucomEvents.MenuId + 1, SiucomEvents.CameraOn, ref message));
            Assert.True(SiucomEvents.IsRemoteControlEvent(SiucomEvents.IDM_ISAVEUPDATE, 0, ref message));
            Assert.Equal(SiucomEvents.CAMERA_SAVE, message.MessageParams[0]);
        }
    }
}
