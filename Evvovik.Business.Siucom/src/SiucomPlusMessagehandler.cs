/*
 * Opens a named-pipe server and turns each incoming data message that carries a string array into
 * host events or remote control commands. OnMessageReceived runs on the pipe's thread,
 * deserializes the envelope and then the payload, and passes the array to HandleMessage, which
 * uses the first element as the message text and the third as a device GUID where one is needed.
 * Camera messages become device state, foot controller or video events, Sidexis messages go to
 * RemoteControlClient, and custom messages report a connected device twice.
 */
using System;

using Evvovik.Api.Common.V2.CoreServices;
using Evvovik.Business.Siucom.Contracts;

using Evvovik.Pipes;
using Evvovik.Shared.SivisionConnect;
using Evvovik.Shared.Tools;

namespace Evvovik.Business.Siucom
{
    /// <summary>
    /// Siucom+ message handler
    /// Uses a named pipe channel to communicate with Sidexis+
    /// </summary>
    public class SiucomPlusMessagehandler
    {
        /// <summary>
        /// Channel name the pipe server listens on; a client must connect using the same name.
        /// </summary>
        private const string SiucomPlusPipeChannel = "SIUCOM plus pipe channel";

        private readonly ILogger _logger;
        private readonly EventAggregator _eventAggregator;
        private readonly RemoteControlClient _remoteControlClient;

        /// <summary>
        /// Constructor
        /// Creates a named pipe channel to communicate with Sidexis+
        /// </summary>
        /// <param name="logger">logger</param>
        /// <param name="aggregator">event aggregator</param>
        /// <param name="client">remote control client</param>
        public SiucomPlusMessagehandler(ILogger logger, EventAggregator aggregator, RemoteControlClient client)
        {
            _logger = logger;
            _eventAggregator = aggregator;
            _remoteControlClient = client;
            new NamedPipeStreamServer(SiucomPlusPipeChannel).MessageReceived += OnMessageReceived; // called on separate thread
            logger.Debug("Adding SIUCOM plus support...");
        }

        /// <summary>
        /// Handles the MessageReceived event
        /// Is called on a separate thread!
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnMessageReceived(object sender, MessageEventArgs args)
        {
            var message = MessageSerializers.DeserializeMessage(args.Message);

            if (message.MessageId == MessageID.DataMessage)
            {
                // Data messages whose payload type is not string[] are ignored without a log
                // entry.
                if (message.MessageType == typeof(string[]))
                {
                    var param = (string[]) MessageSerializers.DeserializeObject(message.Payload);
                    HandleMessage(param);
                }                
            }
            else
            {
                _logger.Debug("Invalid message type received: " + message.MessageId);
            }
        }

        // do business logic
        private void HandleMessage(string[] param)
        {
            // check first param
            if (param[0] == null)
            {
                _logger.Debug("Invalid Siucom plus message received");
                return;
            }

            // get message text
            var msg = param[0];
            // The log call reads param[2], so every message needs at least three elements, or an
            // IndexOutOfRangeException is thrown here before any event is raised.
            _logger.Debug("Handle Siucom plus message: {0} cam: {1}", msg, param[2]);

            // handle messages
            if (SiucomEvents.IsCameraEvent(msg))
            {
                // Stays Guid.Empty for every camera message except CAMERA ON, so CAMERA OFF
                // reports the empty device id.
                Guid deviceInstanceId = new Guid();

                if (string.CompareOrdinal(msg, "CAMERA ON") == 0)
                {
                    // Throws FormatException if the third element is not a GUID string, and
                    // ArgumentNullException if it is null.
                    deviceInstanceId = new Guid(param[2]); // has device info !!
                    _eventAggregator.RaiseEvent(new DeviceOperationStateChangedEvent(true, true, deviceInstanceId));
                    return;
                }

                if (string.CompareOrdinal(msg, "CAMERA OFF") == 0)
                {
                    _eventAggregator.RaiseEvent(new DeviceOperationStateChangedEvent(false, false, deviceInstanceId));
                    return;
                }

                if (string.CompareOrdinal(msg, "CAMERA FREEZE") == 0)
                {
                    _eventAggregator.RaiseEvent(new FootControllerPressedEvent(FootControllerCommand.Save));
                    return;
                }

                if (string.CompareOrdinal(msg, "CAMERA SAVE") == 0)
                {
                    _eventAggregator.RaiseEvent(new FootControllerPressedEvent(FootControllerCommand.MirrorOff));
                    return;
                }


                // Any other camera message is forwarded whole, with all of its parameters, as a
                // VideoEvent.
                var videoEvent = new VideoEvent {MessageParams = param};
                _eventAggregator.RaiseEvent(videoEvent);
                return;
            }

            // This check comes after the camera test, so a text that both classifiers accept is
            // treated as a camera message.
            if (SiucomEvents.IsSidexisEvent(msg))
            {
                _remoteControlClient.HandleCommand(msg);
                return;
            }

            if (SiucomEvents.IsCustomEvent(msg))
            {
                // need to send connected event twice because of siucom.exe behavior 
                Guid deviceInstanceId = new Guid(param[2]); // has device info !!
                _eventAggregator.RaiseEvent(new DeviceOperationStateChangedEvent(true, true, deviceInstanceId));
                // The 200 ms pause blocks the pipe's thread between the two identical events.
                System.Threading.Thread.Sleep(200);
                _eventAggregator.RaiseEvent(new DeviceOperationStateChangedEvent(true, true, deviceInstanceId));
                return;
            }

            _logger.Debug("Unknown Siucom plus message");
        }
    }
}
