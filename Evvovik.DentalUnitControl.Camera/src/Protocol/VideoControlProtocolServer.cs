/*
 * Implements the unit side of the video-control protocol over a TcpIpServer. Each accepted client
 * replaces the current endpoint and gets a MessageEndpoint, which passes received messages to
 * ProcessMessage. ProcessMessage parses the DUCP message, lets the base class handle it, then
 * turns register, change-status and get-status commands into the three public events. Responses
 * and user-interaction events are built as serialization objects, wrapped in a
 * DUCPVideoControlResponse or DUCPVideoControlEvent and handed to the inherited Send. Two small
 * event-args classes carry the parsed command together with the original message stream.
 */
using System;
using System.Linq;
using System.Reflection;

using Evvovik.Diagnostics;
using Evvovik.Net.TcpIp;
using Evvovik.DentalUnitControl.Camera.Protocol.Serialization;


namespace Evvovik.DentalUnitControl.Camera.Protocol
{
    internal class VideoControlProtocolServer : VideoControlProtocolEndpoint
    {
        #region Constructors

        /// <summary>
        /// The parameterless constructor always throws ArgumentNullException, because it passes
        /// null to the checking constructor.
        /// </summary>
        public VideoControlProtocolServer()
            : this(null)
        {
        }

        public VideoControlProtocolServer(TcpIpServer tcpIpServer)
            : base()
        {
            if (tcpIpServer == null)
            {
                throw new ArgumentNullException("tcpIpServer");
            }
            m_TcpIpServer = tcpIpServer;
            // Connection state changes go to the inherited HandleChangedConnectionState.
            m_TcpIpServer.ConnectionStateChanged += HandleChangedConnectionState;
            // Each accepted client overwrites the shared m_TcpIpEndpoint and m_MessageEndpoint
            // fields, so ToString always refers to the most recently accepted client.
            m_TcpIpServer.ClientAccepted += delegate(object sender, TcpIpClientAcceptedEventArgs e)
            {
                m_TcpIpEndpoint = e.Client;
                m_MessageEndpoint = new MessageEndpoint(m_TcpIpEndpoint);
                // ProcessMessage is wired up per accepted client, so it only runs for clients
                // accepted after construction.
                m_MessageEndpoint.MessageReceived += ProcessMessage;
            };
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Answers a RegisterCamera command. The error part always reports NoError, and the device
        /// holder is Active when isInActiveDeviceHolder is true, otherwise Passive.
        /// </summary>
        public void SendCameraRegisteredResponse(bool isInActiveDeviceHolder)
        {
            DUCPVideoControlResponseError error = new DUCPVideoControlResponseError() 
            { 
                CommandResult = DUCPVideoControlResponseErrorCommandResult.NoError
            };
            DUCPVideoControlResponseCameraRegistered response = new DUCPVideoControlResponseCameraRegistered() 
            { 
                DeviceHolderType = isInActiveDeviceHolder ?
                   DUCPVideoControlResponseCameraRegisteredDeviceHolderType.Active :
                   DUCPVideoControlResponseCameraRegisteredDeviceHolderType.Passive
            };

            SendResponse(error, response);
        }

       
        /// <summary>
        /// Answers a status request with NoError plus both flags mapped to enum values. For
        /// example, isPickedUp true and isActiveDevice false give IsPickedUp and IsNotActiveDevice.
        /// </summary>
        public void SendCameraStatusResponse(bool isPickedUp, bool isActiveDevice)
        {
            DUCPVideoControlResponseError error = new DUCPVideoControlResponseError()
            {
                CommandResult = DUCPVideoControlResponseErrorCommandResult.NoError
            };
            DUCPVideoControlResponseCameraStatus response = new DUCPVideoControlResponseCameraStatus()
            {
                ActiveDeviceStatus  = isActiveDevice    ? VideoControlCameraActiveDeviceStatus.IsActiveDevice : VideoControlCameraActiveDeviceStatus.IsNotActiveDevice,
                PickUpStatus        = isPickedUp        ? VideoControlCameraPickUpStatus.IsPickedUp            : VideoControlCameraPickUpStatus.IsNotPickedUp
            };

            SendResponse(error, response);
        }
        
        /// <summary>
        /// Sends a NoError response whose data item is null.
        /// </summary>
        public void SendCameraResponse()
        {
            DUCPVideoControlResponseError error = new DUCPVideoControlResponseError()
            {
                CommandResult = DUCPVideoControlResponseErrorCommandResult.NoError
            };

           SendResponse(error, null);
        }

        /// <summary>
        /// Uses the same flag mapping as SendCameraStatusResponse, but wraps the result as an
        /// unsolicited user-interaction event rather than a response.
        /// </summary>
        public void SendUserInteractionCameraEvent(bool isPickedUp, bool isActiveDevice)
        {
            DUCPVideoControlEventUserInteractionCamera eventUserInteractionCamera = new DUCPVideoControlEventUserInteractionCamera()
            {
                ActiveDeviceStatus = isActiveDevice ? VideoControlCameraActiveDeviceStatus.IsActiveDevice : VideoControlCameraActiveDeviceStatus.IsNotActiveDevice,
                PickUpStatus = isPickedUp ? VideoControlCameraPickUpStatus.IsPickedUp : VideoControlCameraPickUpStatus.IsNotPickedUp
            };

            SendUserInteractionEvent(eventUserInteractionCamera);
        }

        public void SendUserInteractionPanelEvent(PanelCommand command)
        {
            DUCPVideoControlEventUserInteractionPanel eventUserInteractionPanel = new DUCPVideoControlEventUserInteractionPanel()
            {
                Command = (DUCPVideoControlEventUserInteractionPanelCommand)command
            };

            SendUserInteractionEvent(eventUserInteractionPanel);
        }

        public void SendUserInteractionFootcontrollerEvent(FootControllerCommand command)
        {
            DUCPVideoControlEventUserInteractionFootController eventUserInteractionFootController = new DUCPVideoControlEventUserInteractionFootController()
            {
                Command = (DUCPVideoControlEventUserInteractionFootControllerCommand)command
            };

            SendUserInteractionEvent(eventUserInteractionFootController);
        }
        #endregion

        #region Custom Event Management

        /// <summary>
        /// Raised with empty args. The server sends no reply on its own, so a handler has to call
        /// SendCameraStatusResponse.
        /// </summary>
        public event EventHandler GetCameraStatusReceived;

        /// <summary>
        /// Raised with the parsed RegisterCamera command and the message stream it arrived on; an
        /// answer is again left to the handler.
        /// </summary>
        public event EventHandler<RegisterCameraReceivedEventArgs> RegisterCameraReceived;

        public event EventHandler<ChangeCameraStatusReceivedEventArgs> ChangeCameraStatusReceived;
        #endregion

        #region Private Methods

        /// <summary>
        /// Sends the Response of an executed command to the client.
        /// </summary>
        /// <param name="error">Indicates the result of the processed command.</param>
        /// <param name="data">The serverdata that must be sent to the client.</param>
        private void SendResponse(DUCPVideoControlResponseError error, object data)
        {
            // Item carries the command-specific payload, or null when only the result is sent.
            DUCPVideoControlResponse response = new DUCPVideoControlResponse() { Error = error, Item = data};

            Send(response);
        }

        /// <summary>
        /// Wraps any payload object in a DUCPVideoControlEventUserInteraction, without checking its
        /// type, and sends it through SendEvent.
        /// </summary>
        public void SendUserInteractionEvent(object data)
        {
            DUCPVideoControlEventUserInteraction eventUserInteraction = new DUCPVideoControlEventUserInteraction() { Item = data };

            SendEvent(eventUserInteraction);
        }

        /// <summary>
        /// Sends the event from the server to the client.
        /// </summary>
        /// <param name="data">The servertaskdata that must be sent to the client.</param>
        private void SendEvent(DUCPVideoControlEventUserInteraction data)
        {
            DUCPVideoControlEvent dUCPVideoControlEvent = new DUCPVideoControlEvent() { UserInteraction = data };
            Send(dUCPVideoControlEvent);
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Processes the messages.
        /// </summary>
        /// <param name="sender">Sender object of the event.</param>
        /// <param name="e">The MessageReceivedEventArgs.</param>
        protected override void ProcessMessage(object sender, MessageReceivedEventArgs e)
        {
            // Messages with no args or no stream are ignored before parsing, and the base class
            // does not see them either.
            if ((e == null) || (e.MessageStream == null))
            {
                return;
            }

            DUCP ducp = GetDucp(e.MessageStream);

            // The base handler runs for every message that has a stream, including messages that
            // turn out not to be video-control commands.
            base.ProcessMessage(this, e);

            // Empty or partial messages stop here: the outer DUCP, its item and the nested item
            // must all be present.
            if (((ducp == null) || (ducp.Item == null)) || (ducp.Item.Item == null))
            {
                return;
            }
            // This is an exact type comparison, so a subclass of DUCPVideoControlCommand would not
            // match.
            if (ducp.Item.Item.GetType() == typeof(DUCPVideoControlCommand))
            {
                DUCPVideoControlCommand ducpVideoControlCommand = (DUCPVideoControlCommand)ducp.Item.Item;

                if (ducpVideoControlCommand.Item == null)
                {
                    return;
                }

                // Dispatches on the concrete command type. Each branch raises at most one event
                // and returns, and a command with no subscriber is dropped without a reply.
                if (ducpVideoControlCommand.Item.GetType() == typeof(DUCPVideoControlCommandRegisterCamera))
                {
                    if (this.RegisterCameraReceived != null)
                    {
                        this.RegisterCameraReceived(this, new RegisterCameraReceivedEventArgs(e, (DUCPVideoControlCommandRegisterCamera)ducpVideoControlCommand.Item));
                    }
                    return;
                }

                if (ducpVideoControlCommand.Item.GetType() == typeof(DUCPVideoControlCommandChangeCameraStatus))
                {
                    if (this.ChangeCameraStatusReceived != null)
                    {
                        this.ChangeCameraStatusReceived(this, new ChangeCameraStatusReceivedEventArgs(e, (DUCPVideoControlCommandChangeCameraStatus)ducpVideoControlCommand.Item));
                    }
                    return;
                }

                // Here the subscriber check is part of the condition. A command of any other type
                // simply falls out of the method.
                if (ducpVideoControlCommand.Item.GetType() == typeof(DUCPVideoControlCommandGetCameraStatus) &&
                    this.GetCameraStatusReceived != null)
                {
                    GetCameraStatusReceived(this, EventArgs.Empty);
                }
            }
        }
        #endregion

        #region internal Properties

        /// <summary>
        /// One logger for all instances, named after the declaring type found through reflection.
        /// </summary>
        internal readonly static IAppLog Log = AppLogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion

        #region Private Fields

        private TcpIpServer m_TcpIpServer;

        #endregion

        /// <summary>
        /// Shows the remote address of the latest accepted client. It falls back to the type name
        /// when no client has been accepted yet, or when the client's Endpoint or Address is null.
        /// </summary>
        public override string ToString()
        {
            var tcpIpClient = m_TcpIpEndpoint;
            if (tcpIpClient == null)
            {
                return base.ToString();
            }

            var endpoint = tcpIpClient.Endpoint;
            if (endpoint == null)
            {
                return base.ToString();
            }

            var ipAddress = endpoint.Address;
            if (ipAddress == null)
            {
                return base.ToString();
            }

            return ipAddress.ToString();
        }
    }

    /// <summary>
    /// Carries the parsed RegisterCamera command; only the stream of the incoming args is passed to
    /// the base.
    /// </summary>
    internal class RegisterCameraReceivedEventArgs : MessageReceivedEventArgs
    {
        public DUCPVideoControlCommandRegisterCamera Data
        {
            get { return this.m_Data; }
            set { this.m_Data = value; }
        }

        /// <summary>
        /// The incoming args must not be null, because their MessageStream is read before the
        /// constructor body runs.
        /// </summary>
        public RegisterCameraReceivedEventArgs(MessageReceivedEventArgs messageReceivedEventArgs, DUCPVideoControlCommandRegisterCamera data) : base(messageReceivedEventArgs.MessageStream)
        {
            m_Data = data;
        }

        private DUCPVideoControlCommandRegisterCamera m_Data;
    }

    /// <summary>
    /// Same shape as RegisterCameraReceivedEventArgs, here carrying the parsed ChangeCameraStatus
    /// command.
    /// </summary>
    internal class ChangeCameraStatusReceivedEventArgs : MessageReceivedEventArgs
    {
        public DUCPVideoControlCommandChangeCameraStatus Data
        {
            get { return this.m_Data; }
            set { this.m_Data = value; }
        }

        public ChangeCameraStatusReceivedEventArgs(MessageReceivedEventArgs messageReceivedEventArgs, DUCPVideoControlCommandChangeCameraStatus data) : base(messageReceivedEventArgs.MessageStream)
        {
            m_Data = data;
        }

        private DUCPVideoControlCommandChangeCameraStatus m_Data;
    }
}
