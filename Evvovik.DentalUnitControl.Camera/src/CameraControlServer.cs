/*
 * Wraps a TCP/IP server in a VideoControlProtocolServer. It re-raises that server's three incoming
 * camera commands as its own public events, with itself as sender. It also passes outgoing
 * responses and user-interaction events on to the protocol server. The constructor wires the
 * protocol handlers before it stores the TCP server, and neither field changes afterwards. Each
 * Send method logs any exception at Error level and rethrows it, so the caller still sees the
 * failure.
 */
namespace Evvovik.DentalUnitControl.Camera
{
    using Diagnostics;
    using Protocol;
    using Evvovik.Net.TcpIp;
    using System;
    using System.Net;
    using System.Reflection;

    public class CameraControlServer
    {
        /// <summary>
        /// Created in the constructor with SendAsync enabled. It is internal, so other types in the
        /// assembly can reach it.
        /// </summary>
        internal readonly VideoControlProtocolServer ProtocolServer;
        private readonly TcpIpServer _tcpIpServer;
        /// <summary>
        /// Shared by every instance. The logger is keyed by this class's type, which reflection
        /// finds when the type is initialised.
        /// </summary>
        internal static readonly IAppLog Log = AppLogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string ToString()
        {
            TcpIpServer server = this._tcpIpServer;
            if (server == null)
            {
                return base.ToString();
            }
            IPEndPoint endpoint = server.Endpoint;
            if (endpoint == null)
            {
                return base.ToString();
            }
            IPAddress address = endpoint.Address;
            if (address == null)
            {
                return base.ToString();
            }
            return address.ToString();
        }

        public CameraControlServer(TcpIpServer tcpIpServer)
        {
            // The null check runs before anything is subscribed, so a failed call leaves no
            // handlers attached.
            if (tcpIpServer == null)
            {
                throw new ArgumentNullException("tcpIpServer");
            }
            this.ProtocolServer = new VideoControlProtocolServer(tcpIpServer) { SendAsync = true };
            // These subscriptions give the protocol server references to this object, so this
            // object stays reachable for as long as the protocol server is.
            this.ProtocolServer.ChangeCameraStatusReceived += new EventHandler<ChangeCameraStatusReceivedEventArgs>(this.ProtocolServer_ChangeCameraStatusReceived);
            this.ProtocolServer.GetCameraStatusReceived += new EventHandler(this.ProtocolServer_GetCameraStatusReceived);
            this.ProtocolServer.RegisterCameraReceived += new EventHandler<RegisterCameraReceivedEventArgs>(this.ProtocolServer_RegisterCameraReceived);
            this._tcpIpServer = tcpIpServer;
        }

        /// <summary>
        /// Writes a Trace entry with a null source when the instance is finalised. Every exception
        /// is swallowed, because an exception escaping a finalizer would end the process.
        /// </summary>
        ~CameraControlServer()
        {
            try
            {
                Log.WriteEntry(null, AppLogEntryType.Trace, "Recycled");
            }
            catch
            {
            }
        }

        public event EventHandler GetCameraStatusReceived;

        public event EventHandler<RegisterCameraEventArgs> RegisterCameraReceived;

        /// <summary>
        /// Turns the protocol arguments into a ChangeCameraStatusEventArgs and raises the event
        /// with this object as sender. If nothing is subscribed, the command is dropped without
        /// notice.
        /// </summary>
        private void ProtocolServer_ChangeCameraStatusReceived(object sender, ChangeCameraStatusReceivedEventArgs e)
        {
            if (this.ChangeCameraStatusReceived != null)
            {
                this.ChangeCameraStatusReceived(this, new ChangeCameraStatusEventArgs(e));
            }
        }

        /// <summary>
        /// The GetCameraStatus command carries no data, so subscribers receive EventArgs.Empty.
        /// </summary>
        private void ProtocolServer_GetCameraStatusReceived(object sender, EventArgs e)
        {
            if (this.GetCameraStatusReceived != null)
            {
                this.GetCameraStatusReceived(this, EventArgs.Empty);
            }
        }

        private void ProtocolServer_RegisterCameraReceived(object sender, RegisterCameraReceivedEventArgs e)
        {
            if (this.RegisterCameraReceived != null)
            {
                this.RegisterCameraReceived(this, new RegisterCameraEventArgs(e));
            }
        }

        public event EventHandler<ChangeCameraStatusEventArgs> ChangeCameraStatusReceived;

        /// <summary>
        /// Callers answer a RegisterCameraReceived event through this method, passing the holder
        /// flag on to the protocol server.
        /// </summary>
        public void SendCameraRegisteredResponse(bool isInInternalDeviceHolder)
        {
            try
            {
                this.ProtocolServer.SendCameraRegisteredResponse(isInInternalDeviceHolder);
            }
            catch (Exception exception)
            {
                // exception.ToString() records the type, the message and the stack trace. The bare
                // throw that follows keeps the original stack trace.
                Log.WriteEntry(this, AppLogEntryType.Error, exception.ToString());
                throw;
            }
        }

        public void SendCameraResponse()
        {
            try
            {
                this.ProtocolServer.SendCameraResponse();
            }
            catch (Exception exception)
            {
                Log.WriteEntry(this, AppLogEntryType.Error, exception.ToString());
                throw;
            }
        }

        /// <summary>
        /// Answers a GetCameraStatusReceived event. It logs and rethrows exactly like the other
        /// Send methods.
        /// </summary>
        public void SendCameraStatusResponse(bool isPickedUp, bool isActiveDevice)
        {
            try
            {
                this.ProtocolServer.SendCameraStatusResponse(isPickedUp, isActiveDevice);
            }
            catch (Exception exception)
            {
                Log.WriteEntry(this, AppLogEntryType.Error, exception.ToString());
                throw;
            }
        }

        public void SendUserInteractionCameraEvent(bool isPickedUp, bool isActiveDevice)
        {
            try
            {
                this.ProtocolServer.SendUserInteractionCameraEvent(isPickedUp, isActiveDevice);
            }
            catch (Exception exception)
            {
                Log.WriteEntry(this, AppLogEntryType.Error, exception.ToString());
                throw;
            }
        }

        /// <summary>
        /// Sends a foot-controller command as a user-interaction event.
        /// </summary>
        public void SendUserInteractionFootcontrollerEvent(FootControllerCommand command)
        {
            try
            {
                this.ProtocolServer.SendUserInteractionFootcontrollerEvent(command);
            }
            catch (Exception exception)
            {
                Log.WriteEntry(this, AppLogEntryType.Error, exception.ToString());
                throw;
            }
        }

        public void SendUserInteractionPanelEvent(PanelCommand command)
        {
            try
            {
                this.ProtocolServer.SendUserInteractionPanelEvent(command);
            }
            catch (Exception exception)
            {
                Log.WriteEntry(this, AppLogEntryType.Error, exception.ToString());
                throw;
            }
        }
    }
}
