/*
 * Runs blocking request/reply exchanges with a camera over a TCP/IP message endpoint, and passes
 * on user-interaction events that the camera sends unasked. Each public request builds a command
 * object and hands a send lambda to GetResponse. GetResponse takes a lock, sets the task state to
 * the matching "Requested" value, sends, and blocks in AwaitResponse on an auto-reset event.
 * ProcessMessage runs when a message arrives: it parses the frame, accepts a reply only if the
 * current task state expects that reply type, stores the reply in m_ResponseData and signals the
 * event. Replies that arrive in any other state are logged and dropped.
 */
using System;
using System.Net;
using System.Reflection;
using System.Threading;
using Evvovik.Diagnostics;
using Evvovik.DentalUnitControl.Camera.Protocol;
using Evvovik.DentalUnitControl.Camera.Protocol.Serialization;
using Evvovik.Net.TcpIp;

namespace Evvovik.DentalUnitControl.Camera.Protocol
{
    internal class VideoControlProtocolClient : VideoControlProtocolEndpoint
    {
        /// <summary>
        /// Serves as the fixed wait for ordinary replies and as the quiet period after which a
        /// long-term wait gives up.
        /// </summary>
        private const Int32 DefaultResponseTime = 1000/*ms*/;

        internal static readonly IAppLog Log = AppLogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Works as the correlation key: ProcessMessage accepts a reply only while this holds a
        /// matching "Requested" value.
        /// </summary>
        private ProtocolClientTaskState m_ProtocolClientTaskState;
        /// <summary>
        /// Auto-reset, so each Set releases one wait and then clears itself. It is set by
        /// ProcessMessage on a matching reply or by the long-term timer callback.
        /// </summary>
        private AutoResetEvent m_ResponseReceived;
        /// <summary>
        /// Written on the receive side by ProcessMessage, then read and cleared by GetResponse
        /// after the wait returns.
        /// </summary>
        private CameraResponse m_ResponseData;
        /// <summary>
        /// Set by the timer callback just before it signals, so AwaitResponse can tell a timeout
        /// from a real reply after WaitOne returns true.
        /// </summary>
        private bool m_LongTermResponseTimeout;
        private Timer m_LongTermResponseTimer;
        /// <summary>
        /// Guards the timer callback, so a tick that fires after the wait has ended sets neither
        /// the timeout flag nor the event.
        /// </summary>
        private bool m_LongTermResponseTimerActive;
        /// <summary>
        /// Serializes GetResponse calls, so only one request is outstanding and the shared task
        /// state and reply slot belong to it.
        /// </summary>
        private object m_ThreadSyncObj;

        /// <summary>
        /// Returns the remote IP address as text when the client, its endpoint and its address are
        /// all present. Otherwise it falls back to the default type name.
        /// </summary>
        public override string ToString()
        {
            ITcpIpClient client = this.m_TcpIpEndpoint;
            if (client == null) return base.ToString();

            IPEndPoint endpoint = client.Endpoint;
            if (endpoint == null) return base.ToString();

            IPAddress address = endpoint.Address;
            if (Object.ReferenceEquals(address, null)) return base.ToString();

            return address.ToString();
        }

        #region cTor/dTor
        public VideoControlProtocolClient() : this(null)
        {
        }

        public VideoControlProtocolClient(ITcpIpClient tcpIpClient)
        {
            m_ResponseReceived = new AutoResetEvent(false);
            m_ThreadSyncObj = new object();

            if (tcpIpClient == null)
                throw new ArgumentNullException("tcpIpClient");

            m_TcpIpEndpoint = tcpIpClient;
            // Subscribes to the client's connection state changes.
            m_TcpIpEndpoint.ConnectionStateChanged += HandleChangedConnectionState;

            m_MessageEndpoint = new MessageEndpoint(m_TcpIpEndpoint);
            // Every framed message received on the TCP client enters ProcessMessage.
            m_MessageEndpoint.MessageReceived += ProcessMessage;

            // Created without a due time, so it stays idle until AwaitResponse arms it with
            // Change.
            m_LongTermResponseTimer = new Timer(HandleLongTermResponseTimeout);
        }
        #endregion

        #region Properties

        public ProtocolClientTaskState ProtocolClientTaskState
        {
            get { return m_ProtocolClientTaskState; }
            // Each change is logged, so the request/reply sequence can be traced in the log.
            private set
            {
                m_ProtocolClientTaskState = value;
                Log.WriteEntry(this, AppLogEntryType.Test, "ProtocolClientTaskState: " + value);
            }
        }

        #endregion

        #region Requests

        /// <summary>
        /// Sends one request and blocks until its reply or a timeout. The state is switched to the
        /// "Requested" value before sending, and the reply slot is cleared after reading so that
        /// its contents cannot carry into the next call.
        /// </summary>
        private CameraResponse GetResponse(Action requestToRespond, ProtocolClientTaskState taskStateAfterRequest,
                                    ProtocolClientTaskState taskStateAfterResponse,
                                    Boolean longTermResponse = false)
        {
            if (requestToRespond == null)
                throw new ArgumentNullException("requestToRespond");

            // The lock is released in finally, so a TimeoutException from AwaitResponse does not
            // leave it held.
            try
            {
                // Enter critical section
                Monitor.Enter(m_ThreadSyncObj);
                Log.WriteEntry(this, AppLogEntryType.Test, "Calling: " + requestToRespond.Method.Name);
                // The state is set before the request goes out, so a fast reply is accepted.
                this.ProtocolClientTaskState = taskStateAfterRequest;
                requestToRespond();

                // On timeout this throws, the lines below are skipped, and the state stays at
                // RequestResponseTimedOut.
                AwaitResponse(taskStateAfterResponse, longTermResponse);
                // NOP matches no "Requested" value, so a late duplicate reply is logged by
                // ProcessMessage as not requested.
                this.ProtocolClientTaskState = ProtocolClientTaskState.NOP;

                // ProcessMessage writes the slot before calling Set, so the value is in place once
                // the wait returns.
                CameraResponse response = m_ResponseData;
                m_ResponseData = null;
                return response;
            }
            finally
            {
                // Leave critical section
                Monitor.Exit(m_ThreadSyncObj);
            }
        }

        /// <summary>
        /// Ordinary waits last at most DefaultResponseTime. Long-term waits block on the event
        /// without a limit and rely on a one-shot timer that every DataReceived rearms. Example:
        /// data arriving every 600 ms keeps the wait alive, while a 1000 ms gap fires the callback,
        /// which sets the flag and the event, and the flag turns the wakeup into a
        /// TimeoutException.
        /// </summary>
        private void AwaitResponse(ProtocolClientTaskState taskStateAfterResponse, Boolean longTermResponse = false)
        {
            Log.WriteEntry(this, AppLogEntryType.Test, "Wait for response ...");
            #region EnableLongTermResponseTimer

            if (longTermResponse)
            {
                // Raw data is watched only for the duration of this long wait.
                m_TcpIpEndpoint.DataReceived += m_TcpIpEndpoint_DataReceived;
                // Cleared before arming, so a flag left over from an earlier timeout does not
                // count.
                m_LongTermResponseTimeout = false;
                m_LongTermResponseTimerActive = true;
                // A period of -1 makes the timer one-shot.
                m_LongTermResponseTimer.Change(DefaultResponseTime, -1);
            }
            
            #endregion

            // Wait for response
            if (m_ResponseReceived.WaitOne(longTermResponse ? -1 : DefaultResponseTime))
            {
                #region DisableLongTermResponseTimer

                // Unsubscribes and disarms whether the wakeup came from a reply or from the timer.
                if (longTermResponse)
                {
                    m_TcpIpEndpoint.DataReceived -= m_TcpIpEndpoint_DataReceived;
                    m_LongTermResponseTimerActive = false; 
                    m_LongTermResponseTimer.Change(-1, -1);
                }
                
                #endregion

                // True only when the timer callback did the signalling.
                if (m_LongTermResponseTimeout)
                {
                    Log.WriteEntry(this, AppLogEntryType.Test, "Response timeout!");
                    this.ProtocolClientTaskState = ProtocolClientTaskState.RequestResponseTimedOut;
                    throw new TimeoutException();
                }
            }
            else
            {
                // Reached only for ordinary waits, because long waits use an infinite WaitOne.
                Log.WriteEntry(this, AppLogEntryType.Test, "Response timeout!");
                this.ProtocolClientTaskState = ProtocolClientTaskState.RequestResponseTimedOut;
                throw new TimeoutException();
            }
            Log.WriteEntry(this, AppLogEntryType.Test, "Responsed!");
            // Holds the "Responsed" value until GetResponse resets it to NOP.
            this.ProtocolClientTaskState = taskStateAfterResponse;
        }

        /// <summary>
        /// Any raw TCP data, even part of a frame, pushes the deadline out by another
        /// DefaultResponseTime.
        /// </summary>
        private void m_TcpIpEndpoint_DataReceived(Object sender, DataReceivedEventArgs e)
        {
            m_LongTermResponseTimer.Change(DefaultResponseTime, -1);
            Log.WriteEntry(this, AppLogEntryType.Test, "Refresh timer ...");
        }

        /// <summary>
        /// Runs on a timer thread, outside the GetResponse lock.
        /// </summary>
        private void HandleLongTermResponseTimeout(Object state)
        {
            if (m_LongTermResponseTimerActive)
            {
                Log.WriteEntry(this, AppLogEntryType.Test, "### HandleLongTermResponseTimeout ###");
                m_LongTermResponseTimeout = true;
                m_ResponseReceived.Set();
            }
        }

        /// <summary>
        /// Registers the camera
        /// </summary>
        public CameraRegistrationResponse RegisterCamera(byte typeId, byte firmwareVersionMajor,
                                          byte firmwareVersionMinor, bool autoFocusable)
        {
            // Create command
            DUCPVideoControlCommandRegisterCamera RegisterCameraData = new DUCPVideoControlCommandRegisterCamera();
            RegisterCameraData.TypeID = typeId;
            RegisterCameraData.MajorVersion = firmwareVersionMajor;
            RegisterCameraData.MinorVersion = firmwareVersionMinor;
            RegisterCameraData.AutoFocusable = autoFocusable;

            // Blocks until the camera replies, and throws TimeoutException if it does not.
            var response = GetResponse(
                    () => SendCommand(RegisterCameraData),
                    ProtocolClientTaskState.RegisterCameraRequested,
                    ProtocolClientTaskState.RegisterCameraResponsed
                    );

            // An exact type check. A bare CameraResponse comes from an error-only reply, which
            // ProcessMessage accepts in the RegisterCameraRequested state. Wrapping it with null
            // data lets the as-cast below keep the error instead of yielding null.
            if (response.GetType() == typeof(CameraResponse))
                response = new CameraRegistrationResponse(response.Error, null);

            return response as CameraRegistrationResponse;
        }

        /// <summary>
        /// Can be used to change the CameraStatus by iDSX (Attention: not really defined in protocol!)
        /// </summary>
        public CameraStatusResponse ChangeCameraStatus(bool pickedUp)
        {
            // Create command
            DUCPVideoControlCommandChangeCameraStatus ChangeCameraStatusData = new DUCPVideoControlCommandChangeCameraStatus();
            // The camera state maps to IsPickedUp for true and IsNotPickedUp for false.
            ChangeCameraStatusData.PickUpStatus = (pickedUp == true) ? VideoControlCameraPickUpStatus.IsPickedUp : VideoControlCameraPickUpStatus.IsNotPickedUp; 

            var response = GetResponse(
                    () => SendCommand(ChangeCameraStatusData),
                    ProtocolClientTaskState.ChangeCameraStatusRequested,
                    ProtocolClientTaskState.ChangeCameraStatusResponsed
                    );

            // Same wrapping as in RegisterCamera, because an error-only reply is also accepted in
            // the ChangeCameraStatusRequested state.
            if (response.GetType() == typeof(CameraResponse))
                response = new CameraStatusResponse(response.Error, null);

            return response as CameraStatusResponse;
        }


        /// <summary>
        /// Can be used to read the CameraStatus by iDSX as responded by the camera (GetCameraStatus)
        /// </summary>
        /// <returns>CameraStatusResponse indicated the PickUpState and SensitiveRegionStatus of the Camera via Bool</returns>
        public CameraStatusResponse GetCameraStatus()
        {
            // Create command
            DUCPVideoControlCommandGetCameraStatus GetCameraStatusData = new DUCPVideoControlCommandGetCameraStatus(); 

            var response = GetResponse(
                    () => SendCommand(GetCameraStatusData),
                    ProtocolClientTaskState.GetCameraStatusRequested,
                    ProtocolClientTaskState.GetCameraStatusResponsed
                    );

            // ProcessMessage rejects an error-only reply in this state, so such a reply makes this
            // call time out instead of returning.
            return response as CameraStatusResponse;
        }

        #endregion

        #region Events

        /// <summary>
        /// The three events are raised from ProcessMessage on the receiving thread, whatever the
        /// task state.
        /// </summary>
        public event EventHandler<UserInteractionPanelEventArgs> UserInteractionPanelReceived;
        public event EventHandler<UserInteractionCameraEventArgs> UserInteractionCameraReceived;
        public event EventHandler<UserInteractionFootControllerEventArgs> UserInteractionFootControllerReceived;

        #endregion

        #region Handler

        /// <summary>
        /// sends a command to the camera
        /// </summary>
        private void SendCommand(object data)
        {
            // Wraps the payload in the command envelope. Send then adds the outer DUCP and
            // video-control layers.
            DUCPVideoControlCommand command = new DUCPVideoControlCommand();
            command.Item = data;

            Send(command);
        }

        /// <summary>
        /// Parses the frame, lets the base class see the raw message, then routes the frame either
        /// to the waiting request or to an event.
        /// </summary>
        protected override void ProcessMessage(Object sender, MessageReceivedEventArgs e)
        {
            // Messages without a stream are ignored entirely, including by the base handler.
            if (e == null || e.MessageStream == null) return;

            // Parse receive buffer
            DUCP ducpFrame = GetDucp(e.MessageStream);

            // Forward message configuration to underlying apllication
            base.ProcessMessage(sender, e);

            // The base handler has already run at this point, even for frames that failed to
            // parse. GetDucp rewound the stream so the base could read it from the start.
            if (ducpFrame == null || ducpFrame.Item == null ||
                ducpFrame.Item.Item == null)
                return;

            // Exact type comparisons, so derived types do not match.
            if (ducpFrame.Item.Item.GetType() == typeof(DUCPVideoControlResponse))
            {
                DUCPVideoControlResponse response = (DUCPVideoControlResponse) ducpFrame.Item.Item;

                // Must be an error!
                if (response.Item == null)
                {
                    // An error-only reply is accepted only for change-status and register
                    // requests.
                    if (m_ProtocolClientTaskState == ProtocolClientTaskState.ChangeCameraStatusRequested ||
                        m_ProtocolClientTaskState == ProtocolClientTaskState.RegisterCameraRequested)
                    {
                        Log.WriteEntry(this, AppLogEntryType.Debug,
                            "Handling of wrong response only because of backward compatibility!");
                        m_ResponseData = new CameraResponse(response.Error);
                        m_ResponseReceived.Set();
                        return;
                    }

                    Log.WriteEntry(this, AppLogEntryType.Error, "Response not requested: " + e.MessageString);
                    return;
                }

                if (response.Item.GetType() == typeof(DUCPVideoControlResponseCameraStatus))
                {
                    // A status payload answers both a change-status and a get-status request.
                    if (m_ProtocolClientTaskState == ProtocolClientTaskState.ChangeCameraStatusRequested ||
                        m_ProtocolClientTaskState == ProtocolClientTaskState.GetCameraStatusRequested)
                    {
                        m_ResponseData = new CameraStatusResponse(response.Error,
                                                                 (DUCPVideoControlResponseCameraStatus) response.Item);
                        m_ResponseReceived.Set();
                        return;
                    }

                    Log.WriteEntry(this, AppLogEntryType.Error, "Response not requested: " + e.MessageString);
                    return;
                }

                if (response.Item.GetType() == typeof(DUCPVideoControlResponseCameraRegistered))
                    // Special handling due to backward compatibility
                {
                    // A registration payload is accepted only while a registration is pending.
                    if (m_ProtocolClientTaskState == ProtocolClientTaskState.RegisterCameraRequested)
                    {
                        m_ResponseData = new CameraRegistrationResponse(response.Error,
                                                                       (DUCPVideoControlResponseCameraRegistered)
                                                                       response.Item);
                        m_ResponseReceived.Set();
                        return;
                    }

                    Log.WriteEntry(this, AppLogEntryType.Error, "Response not requested: " + e.MessageString);
                    return;
                }
            }

            // Events bypass the task-state check, so they can arrive during a pending request
            // without disturbing it.
            if (ducpFrame.Item.Item.GetType() == typeof(DUCPVideoControlEvent))
            {
                DUCPVideoControlEvent ev = (DUCPVideoControlEvent)ducpFrame.Item.Item;

                if (ev.UserInteraction != null && ev.UserInteraction.Item != null)
                {

                    if (ev.UserInteraction.Item.GetType() == typeof(DUCPVideoControlEventUserInteractionPanel))
                    {
                        // With no subscriber the event is dropped. Interaction types other than
                        // these three are ignored without logging.
                        if (UserInteractionPanelReceived != null)
                            UserInteractionPanelReceived(this, new UserInteractionPanelEventArgs(e, (DUCPVideoControlEventUserInteractionPanel)ev.UserInteraction.Item));
                        return;
                    }

                    if (ev.UserInteraction.Item.GetType() == typeof(DUCPVideoControlEventUserInteractionCamera))
                    {
                        if (UserInteractionCameraReceived != null)
                            UserInteractionCameraReceived(this, new UserInteractionCameraEventArgs(e, (DUCPVideoControlEventUserInteractionCamera)ev.UserInteraction.Item));
                        return;
                    }

                    if (ev.UserInteraction.Item.GetType() == typeof(DUCPVideoControlEventUserInteractionFootController))
                    {
                        if (UserInteractionFootControllerReceived != null)
                            UserInteractionFootControllerReceived(this, new UserInteractionFootControllerEventArgs(e, (DUCPVideoControlEventUserInteractionFootController)ev.UserInteraction.Item));
                        return;
                    }

                }
            }
        }



        #endregion
    }
}
