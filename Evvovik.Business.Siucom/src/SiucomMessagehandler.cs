/*
 * Receives window messages from the legacy remote event source and routes them: camera and remote
 * control messages become VideoEvents on the event aggregator, and Sidexis messages become command
 * strings for RemoteControlClient. Initialize makes the registration, so no message is handled
 * before it is called.
 */
using Evvovik.Api.Common.V2.CoreServices;
using Evvovik.Api.Common.V2.RemoteControl;
using Evvovik.Business.Siucom.Contracts;
using Evvovik.Shared.Tools;

namespace Evvovik.Business.Siucom
{
    public class SiucomMessagehandler : ISiucomMessagehandler
    {
        private readonly ILogger _logger;
        private readonly EventAggregator _eventAggregator;
        private readonly RemoteControlClient _remoteControlClient;
        private readonly ILegacyRemoteEventSource _legacyRemoteEventSource;

        public SiucomMessagehandler(RemoteControlClient client,
                                    ILoggerFactory loggerFactory,
                                    ILegacyRemoteEventSource legacyRemoteEventSource,
                                    EventAggregator aggregator)
        {
            _logger = loggerFactory.GetLogger("Siucom");
            _eventAggregator = aggregator;
            _remoteControlClient = client;
            _legacyRemoteEventSource = legacyRemoteEventSource;
        }

        public void Initialize()
        {
            _logger.Debug("Adding SIUCOM support...");
            // Each message is run through DispatcherContext.Invoke, so OnXGLegacyEvent executes in
            // that dispatcher context instead of on the source's thread.
            _legacyRemoteEventSource.RegisterForChange(msg => new DispatcherContext().Invoke(()=>OnXGLegacyEvent(msg)));
        }

        /// <summary>
        /// The checks run in a fixed order, camera then remote control then Sidexis, and the first
        /// match ends the handling; the classifiers fill videoEvent or command through ref.
        /// </summary>
        private void OnXGLegacyEvent(RemoteControlWindowMessage msg)
        {
            _logger.Debug(
                "received legacy message msg:{0} wparam:{1} lparam:{2}",
                msg.Msg, msg.WParam, msg.LParam);

            VideoEvent videoEvent = new VideoEvent();
            string command = string.Empty;

            if (SiucomEvents.IsCameraEvent(msg.WParam, msg.LParam, ref videoEvent))
            {
                _eventAggregator.RaiseEvent(videoEvent);
                return;
            }

            if (SiucomEvents.IsRemoteControlEvent(msg.WParam, msg.LParam, ref videoEvent))
            {
                _eventAggregator.RaiseEvent(videoEvent);
                return;
            }

            if (SiucomEvents.IsSidexisEvent(msg.WParam, msg.LParam, ref command))
            {
                // A Sidexis message that yields an empty command is dropped without a log entry.
                if (!command.Equals(string.Empty))
                {
                    _remoteControlClient.HandleCommand(command);
                }
            }           
            else
            {
                _logger.Debug("Unknown Siucom message");
            }
        }
    }
}
