/*
 * Drives both remote-control paths of the module. On the pipe path, one shared handler listens on
 * its fixed pipe name. Its events reach a blocking queue through an EventAggregator, and its
 * viewer commands reach a RecordingRemoteController. Tests write commands through the pipe client
 * and take the event each command raises. On the legacy path, a separate SiucomMessagehandler gets
 * window messages posted straight from a LegacyRemoteEventSource. Because all tests of the class
 * share the queue, each test takes every event its commands raise, so none is left for a later
 * test.
 */
namespace Evvovik.Tests.Siucom
{
    using System;
    using System.Collections.Concurrent;
    using Evvovik.Api.Common.V2.RemoteControl;
    using Evvovik.Business.Siucom;
    using Evvovik.Business.Siucom.Contracts;
    using Evvovik.ImagingHost;
    using Evvovik.Shared.SivisionConnect;
    using Evvovik.Shared.Tools;
    using Evvovik.SiucomPlusSender;
    using Xunit;

    /// <summary>
    /// The module's pipe handler, listening on its fixed pipe name: one for all tests of the class.
    /// </summary>
    public class SiucomPlusPipe
    {
        public SiucomPlusPipe()
        {
            var loggerFactory = new ConsoleLoggerFactory();
            RemoteController = new RecordingRemoteController(loggerFactory);
            Events = new BlockingCollection<object>();
            var aggregator = new EventAggregator(loggerFactory);
            // Only these three event types are queued; a command that raises anything else leaves
            // Send to time out and return null.
            aggregator.RegisterFor<DeviceOperationStateChangedEvent>(Events.Add);
            aggregator.RegisterFor<FootControllerPressedEvent>(Events.Add);
            aggregator.RegisterFor<VideoEvent>(Events.Add);
            Handler = new SiucomPlusMessagehandler(loggerFactory.GetLogger("SiucomPlus"), aggregator, new RemoteControlClient(RemoteController));
        }

        public object Handler { get; private set; }

        public RecordingRemoteController RemoteController { get; private set; }

        public BlockingCollection<object> Events { get; private set; }

        /// <summary>
        /// Opens a new connection for one length-prefixed message and closes it, without waiting
        /// for any result.
        /// </summary>
        public void Post(params string[] command)
        {
            using (var client = new NamedPipeStreamClient("SIUCOM plus pipe channel", 5000))
            {
                client.Send(MessageSerializers.SerializeMessage(command));
            }
        }

        /// <summary>
        /// Sends the command and returns the first event that it raises (null after 5 s).
        /// </summary>
        public object Send(params string[] command)
        {
            Post(command);
            object received;
            // TryTake blocks for up to 5000 ms; a null result makes the caller's IsType fail
            // rather than hang.
            return Events.TryTake(out received, 5000) ? received : null;
        }
    }

    /// <summary>
    /// xUnit builds one SiucomPlusPipe for all tests of this class and hands it to each test's
    /// constructor.
    /// </summary>
    public class SiucomMessageHandlerTests : IClassFixture<SiucomPlusPipe>
    {
        private readonly SiucomPlusPipe _pipe;

        public SiucomMessageHandlerTests(SiucomPlusPipe pipe)
        {
            _pipe = pipe;
        }

        [Fact]
        public void CameraOnOnThePipeComesOutAsAPickUpOfItsDevice()
        {
            // A new Guid each run, so DeviceId can only match if the handler passed on this
            // command's device.
            var device = Guid.NewGuid();
            var on = Assert.IsType<DeviceOperationStateChangedEvent>(_pipe.Send("CAMERA ON", "", device.ToString()));
            Assert.True(on.IsPickedUp && on.IsActivated);
            Assert.Equal(device, on.DeviceId);
        }

        [Fact]
        public void FreezeAndSaveOnThePipeReachTheVideoModulesPauseAndSnapCommands()
        {
            Assert.Equal(FootControllerCommand.PauseRunCommand,
                         Assert.IsType<FootControllerPressedEvent>(_pipe.Send("CAMERA FREEZE", "", "")).Command);
            Assert.Equal(FootControllerCommand.SnapSaveCommand,
                         Assert.IsType<FootControllerPressedEvent>(_pipe.Send("CAMERA SAVE", "", "")).Command);
            var white = Assert.IsType<VideoEvent>(_pipe.Send("BOF WHITE", "", ""));
            Assert.Equal("BOF WHITE", white.MessageParams[0]);
        }

        [Fact]
        public void ViewerCommandOnThePipeCallsTheRemoteController()
        {
            // Calls returns a copy; counting first and then skipping that many leaves only this
            // test's calls, whatever earlier tests recorded.
            var before = _pipe.RemoteController.Calls.Count;
            // Messages are handled in order: the camera event after the viewer command shows that
            // the viewer command has been handled.
            _pipe.Post("ZOOM IN", "", "");
            Assert.IsType<VideoEvent>(_pipe.Send("BOF WHITE", "", ""));
            Assert.Equal(new[] { "ZoomIn" }, System.Linq.Enumerable.Skip(_pipe.RemoteController.Calls, before));
        }

        [Fact]
        public void LegacyWindowMessagesComeOutAsVideoEventsOrViewerCalls()
        {
            // Post reaches only the handlers registered by the time it copies its list, so the
            // handler is built and initialized before the first Post.
            var loggerFactory = new ConsoleLoggerFactory();
            var remoteController = new RecordingRemoteController(loggerFactory);
            var source = new LegacyRemoteEventSource();
            var aggregator = new EventAggregator(loggerFactory);
            var events = new BlockingCollection<VideoEvent>();
            aggregator.RegisterFor<VideoEvent>(events.Add);
            new SiucomMessagehandler(new RemoteControlClient(remoteController), loggerFactory, source, aggregator).Initialize();

            source.Post(new RemoteControlWindowMessage(273, SiucomEvents.MenuId, SiucomEvents.CameraOn));
            source.Post(new RemoteControlWindowMessage(273, SiucomEvents.IDM_VIDEO_STOP_NG, 0));
            source.Post(new RemoteControlWindowMessage(273, 501, 0));
            source.Post(new RemoteControlWindowMessage(273, 501, 1));

            // The test expects two VideoEvents, CAMERA_ON then CAMERA_OFF, and a single viewer
            // call, RotateLeft, from all four messages together.
            VideoEvent first, second;
            Assert.True(events.TryTake(out first, 5000));
            Assert.True(events.TryTake(out second, 5000));
            Assert.Equal(SiucomEvents.CAMERA_ON, first.MessageParams[0]);
            Assert.Equal(SiucomEvents.CAMERA_OFF, second.MessageParams[0]);
            Assert.Equal(new[] { "RotateLeft" }, remoteController.Calls);
        }
    }
}
