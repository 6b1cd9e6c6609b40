/*
 * Wraps a TCP/IP client in a camera-side control API. The constructor builds a
 * VideoControlProtocolClient over the given connection, switches it to asynchronous sending and
 * subscribes to its three user-interaction events. The three request methods pass their arguments
 * to the protocol client and wrap the returned object in a public CameraRegistration or
 * CameraStatus; any exception is logged and rethrown. Incoming panel, foot-controller and camera
 * interactions are raised again as PanelUsed, FootControllerUsed and CameraUsed, with this client
 * as sender. The file also declares the public PanelCommand and FootControllerCommand enums.
 */
using System;
using System.Reflection;
using Evvovik.Net.TcpIp;
using Evvovik.Diagnostics;
using Evvovik.DentalUnitControl.Camera.Protocol;

namespace Evvovik.DentalUnitControl.Camera
{
    public class CameraControlClient
    {
        /// <summary>
        /// One logger shared by all instances, named after the declaring type found through
        /// reflection; the finalizer writes to it as well.
        /// </summary>
        internal static readonly IAppLog Log = AppLogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #region Public Properties

        /// <summary>
        /// Set once, at the end of the constructor, and read by ToString to show the remote
        /// address.
        /// </summary>
        public TcpIpClient TcpIpClient { get; private set; }

        #endregion

        #region Constructors

        public CameraControlClient(TcpIpClient tcpIpClient)
        {
            // Rejects a null connection before any protocol client is created or any handler is
            // attached.
            if (tcpIpClient == null)
            {
                throw new ArgumentNullException("tcpIpClient");
            }

            ProtocolClient = new VideoControlProtocolClient(tcpIpClient);
            ProtocolClient.SendAsync = true;
            // These handlers are attached once and never removed, so the protocol client holds a
            // reference to this object for as long as the protocol client itself is reachable.
            ProtocolClient.UserInteractionCameraReceived += ProtocolClient_UserInteractionCameraReceived;
            ProtocolClient.UserInteractionFootControllerReceived += ProtocolClient_UserInteractionFootControllerReceived;
            ProtocolClient.UserInteractionPanelReceived += ProtocolClient_UserInteractionPanelReceived;

            TcpIpClient = tcpIpClient;
        }

        #endregion

        #region Public Events

        public event EventHandler<PanelUsedEventArgs> PanelUsed;

        public event EventHandler<CameraUsedEventArgs> CameraUsed;

        public event EventHandler<FootControllerUsedEventArgs> FootControllerUsed;

        #endregion

        #region Public Methods

        /// <summary>
        /// Sends the camera's type id, firmware version and auto-focus flag through the protocol
        /// client and returns its reply wrapped in a CameraRegistration. Any exception, from the
        /// request or from the wrapping, is logged as an error with its full text and rethrown.
        /// </summary>
        public CameraRegistration RegisterCamera(byte typeId, byte firmwareVersionMajor, byte firmwareVersionMinor, bool autoFocusable)
        {
            CameraRegistration cameraRegistration;

            try
            {
                cameraRegistration = new CameraRegistration(ProtocolClient.RegisterCamera(typeId, firmwareVersionMajor, firmwareVersionMinor, autoFocusable));
            }
            catch (Exception exception)
            {
                CameraControlClient.Log.WriteEntry(this, AppLogEntryType.Error, exception.ToString());
                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }

            return cameraRegistration;
        }

        /// <summary>
        /// Passes the pickedUp flag to the protocol client and wraps its reply in a CameraStatus;
        /// failures are logged and rethrown as in RegisterCamera.
        /// </summary>
        public CameraStatus ChangeCameraStatus(bool pickedUp)
        {
            CameraStatus cameraStatus;

            try
            {
                cameraStatus = new CameraStatus(ProtocolClient.ChangeCameraStatus(pickedUp));
            }
            catch (Exception exception)
            {
                CameraControlClient.Log.WriteEntry(this, AppLogEntryType.Error, exception.ToString());
                throw;
            }

            return cameraStatus;
        }

        /// <summary>
        /// Same pattern as ChangeCameraStatus, but the request carries no arguments.
        /// </summary>
        public CameraStatus GetCameraStatus()
        {
            CameraStatus cameraStatus;

            try
            {
                cameraStatus = new CameraStatus(ProtocolClient.GetCameraStatus());
            }
            catch (Exception exception)
            {
                CameraControlClient.Log.WriteEntry(this, AppLogEntryType.Error, exception.ToString());
                throw;
            }

            return cameraStatus;
        }

        #endregion

        /// <summary>
        /// Each of the three handlers turns the protocol event args into the matching public args.
        /// The public event is raised only when it has a subscriber; otherwise the interaction is
        /// dropped.
        /// </summary>
        private void ProtocolClient_UserInteractionPanelReceived(object sender, UserInteractionPanelEventArgs e)
        {
            if (PanelUsed != null)
            {
                PanelUsed(this, new PanelUsedEventArgs(e));
            }
        }

        private void ProtocolClient_UserInteractionFootControllerReceived(object sender, UserInteractionFootControllerEventArgs e)
        {
            if (FootControllerUsed != null)
            {
                FootControllerUsed(this, new FootControllerUsedEventArgs(e));
            }
        }

        private void ProtocolClient_UserInteractionCameraReceived(object sender, UserInteractionCameraEventArgs e)
        {
            if (CameraUsed != null)
            {
                CameraUsed(this, new CameraUsedEventArgs(e));
            }
        }

        #region Private Properties

        /// <summary>
        /// Created in the constructor and fixed from then on. Because it is internal, other types
        /// in the same assembly can reach the protocol layer directly.
        /// </summary>
        internal readonly VideoControlProtocolClient ProtocolClient;

        #endregion

        /// <summary>
        /// Only writes a debug entry when the object is collected. The empty catch stops a logging
        /// exception from escaping the finalizer thread, where an unhandled exception would end the
        /// process.
        /// </summary>
        ~CameraControlClient()
        {
            try
            {
                CameraControlClient.Log.WriteEntry(null, AppLogEntryType.Debug, "Recycled");
            }
            catch {  }
        }


        /// <summary>
        /// Returns the remote IP address as text. It falls back to the default type name when the
        /// client, its Endpoint or its Address is null.
        /// </summary>
        public override string ToString()
        {
            // Each link in the chain is copied into a local and checked, so the value that is
            // tested is the same value that is used.
            var tcpIpClient = TcpIpClient;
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
    /// The server casts this enum by value to DUCPVideoControlEventUserInteractionPanelCommand, so
    /// its members must stay in the same order as that enum's members.
    /// </summary>
    public enum PanelCommand
    {
        CameraSavePic,
        CameraLiveFreezeStream,
        MonitorShowHideBlack,
        MonitorShowHideWhite
    }

    /// <summary>
    /// Also cast by value, to DUCPVideoControlEventUserInteractionFootControllerCommand, so all
    /// nine members must keep that enum's order. The last member maps to TriggerAF_ToggleLFS there.
    /// </summary>
    public enum FootControllerCommand
    {
        SavePictureReopenLiveStream,
        ToggleLiveFreezedStream,
        ToggleBigSmallPicture,
        ShowNextPictureUp,
        ShowNextPictureDown,
        ShowNextPictureLeft,
        ShowNextPictureRight,
        TriggerAutoFocus,
        TriggerAutoFocusToggleLiveFreezedStream
    }
}
