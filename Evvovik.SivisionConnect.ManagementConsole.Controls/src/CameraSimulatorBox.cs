using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using Evvovik.DentalUnitControl.Camera;
using Evvovik.DentalUnitControl.Camera.Protocol.Serialization;
using Evvovik.Diagnostics;
using Evvovik.Net.TcpIp;
using Evvovik.SivisionConnect.Client.Management;
using Evvovik.SivisionConnect.Management;
using Evvovik.SivisionConnect.ManagementConsole.Controls.Properties;

namespace Evvovik.SivisionConnect.ManagementConsole.Controls
{
    public partial class CameraSimulatorBox : UserControl
    {
        private static readonly IAppLog AppLog = AppLogManager.GetLogger(typeof(CameraSimulatorBox));
        /// <summary>
        /// Stays null until the background startup has run, and the startup never replaces it.
        /// </summary>
        private TcpIpServer _tcpIpServer;
        /// <summary>
        /// Sends the simulated camera, panel and foot-controller events over _tcpIpServer and
        /// raises ChangeCameraStatusReceived for incoming requests.
        /// </summary>
        private CameraControlServer _videoControlProtocolServer;
        /// <summary>
        /// Set to true by a Start click and cleared by a failed start or a successful Stop; the
        /// Management setter reads it to decide whether to move the server's camera link.
        /// </summary>
        private bool _simulate;
        /// <summary>
        /// Kept as object, but ReconfigureCameraClientOnServer only accepts a
        /// SivisionConnectManagementClient whose Service is set.
        /// </summary>
        private object _management;

        public CameraSimulatorBox()
        {
            InitializeComponent();

            // LicenseManager.UsageMode also catches design-time hosting while DesignMode is still
            // false inside a constructor, so the designer never opens a socket.
            if (DesignMode || LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return;

            // Port probing sleeps and binds sockets, so it runs on the thread pool and leaves the
            // UI thread free.
            ThreadPool.QueueUserWorkItem(state => InitializeAndTryStartServer());
        }

        public bool UserIsAdmin { get; set; }

        public object Management
        {
            get { return _management; }
            set
            {
                // Compares references, so assigning the same instance again does nothing.
                if (value != _management)
                {
                    lock (this)
                    {
                        // While simulating, the old client is told to let go of the simulator
                        // first. If it is not a connected client, the method throws before
                        // _management changes, and the exception reaches the caller.
                        if (_management != null)
                            if (_simulate)
                                ReconfigureCameraClientOnServer(false);
                        _management = value;
                        // The new client is then pointed at this simulator's port, so a running
                        // simulation follows a change of management connection.
                        if (_management != null)
                            if (_simulate)
                                ReconfigureCameraClientOnServer(true);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the server to connect its dental-unit link to this simulator's port on loopback,
        /// or to go back to the dental unit. Without a connected management client it throws, so
        /// the callers show their error.
        /// </summary>
        private void ReconfigureCameraClientOnServer(bool connect)
        {
            var client = _management as SivisionConnectManagementClient;
            if (client == null || client.Service == null)
                throw new InvalidOperationException("No connection to the management service");
            AppLog.WriteEntry(this, AppLogEntryType.Information,
                "Simulation - server " + (connect ? "connects to" : "leaves") + " TCP port " + _tcpIpServer.Port);
            // Reads _tcpIpServer.Port, so this needs the background startup to have created the
            // server.
            client.Synchronized(service => service.ConnectCameraSimulator(connect, (ushort)_tcpIpServer.Port));
        }

        private void InitializeAndTryStartServer()
        {
            Thread.Sleep(2000);		
            var tcpPort = FindAvailablePort();
            AppLog.WriteEntry(this, AppLogEntryType.Information,
                "Simulation - try to simulate on server TCP port " + tcpPort);
            // Creates the server on the port found above, which is at least 49152.
            _tcpIpServer = new TcpIpServer((DucpServicePort)tcpPort, true);
            // Both handlers are attached before OpenAsync, so the Listening state that enables
            // Start is not missed.
            _tcpIpServer.ConnectionStateChanged += TcpIpServerOnConnectionStateChanged;
            _videoControlProtocolServer = new CameraControlServer(_tcpIpServer);
            _videoControlProtocolServer.ChangeCameraStatusReceived +=
                VideoControlProtocolServerOnChangeCameraStatusReceived;
            // Opens only from the Initial state, where the new server starts.
            if (_tcpIpServer.ConnectionState == EndpointConnectionState.Initial)
            {
                try
                {
                    // Binding to loopback limits clients to processes on this machine, such as the
                    // local server that ConnectCameraSimulator points here.
                    _tcpIpServer.OpenAsync(IPAddress.Loopback);
                }
                catch (Exception)
                {
                    AppLog.WriteEntry(this, AppLogEntryType.Warning,
                        "Server start failed!");
                }
            }
        }

        /// <summary>
        /// Scans upward from 49152, the start of the dynamic port range. A port must be missing
        /// from the active-listener list and also bind in IsPortReallyAvailable. Example: if 49152
        /// is listening and 49153 binds, 49153 is returned.
        /// </summary>
        private ushort FindAvailablePort()
        {
            const ushort minPort = 49152;
            var tcpPort = minPort;
            var properties = IPGlobalProperties.GetIPGlobalProperties();
            // The listener list is taken once, so ports that start listening during the scan are
            // caught only by the bind test.
            var listeners = properties.GetActiveTcpListeners();
            do
            {
                if ((listeners.All(endpoint => endpoint.Port != tcpPort) && IsPortReallyAvailable(tcpPort)))
                    break;
                AppLog.WriteEntry(this, AppLogEntryType.Information,
                    "Simulation - server TCP port " + tcpPort +
                    " not available > change TCP port");
                tcpPort++;
            } while (tcpPort < 65535);

            return tcpPort;
        }

        /// <summary>
        /// Returns true when a TcpListener can bind tcpPort on loopback. A successful test listener
        /// is stopped again, with a half-second pause before returning.
        /// </summary>
        private bool IsPortReallyAvailable(ushort tcpPort)
        {
            var tcpListener = new TcpListener(IPAddress.Loopback, tcpPort);
            var success = false;
            try
            {
                tcpListener.Start();
                success = true;
            }
            catch (Exception)
            {
                AppLog.WriteEntry(this, AppLogEntryType.Information,
                    "Simulation - server TCP port " + tcpPort + " not really available");
            }
            // Only a listener that actually started is stopped, so a failed bind returns false
            // without a second exception.
            if (success)
            {
                try
                {
                    tcpListener.Stop();
                    Thread.Sleep(500);
                }
                catch (Exception)
                {
                    AppLog.WriteEntry(this, AppLogEntryType.Error,
                        "Simulation - can't stop test listener");
                }
            }
            return success;
        }
		
        /// <summary>
        /// Answers each status request from a thread-pool thread with e.PickedUp passed as state.
        /// It sends the status response and a matching user-interaction event, then mirrors the
        /// state on the UI thread.
        /// </summary>
        private void VideoControlProtocolServerOnChangeCameraStatusReceived(object sender,
            ChangeCameraStatusEventArgs e)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                _videoControlProtocolServer.SendCameraStatusResponse((bool)state, true);
                _videoControlProtocolServer.SendUserInteractionCameraEvent((bool)state, true);
                // Setting Checked in code raises CheckedChanged but not Click, so this update does
                // not send the camera event a second time through the radio button handlers.
                Invoke(new Action<bool>(isPickedUp =>
                {
                    radioButton_CameraPickedUp.Checked = isPickedUp;
                    radioButton_CameraPutDown.Checked = !isPickedUp;
                }), (bool)state);
            }, e.PickedUp);
        }

        private void TcpIpServerOnConnectionStateChanged(object sender, EventArgs e)
        {
            // The server can raise this from a non-UI thread, so the handler re-enters itself
            // through Invoke before touching controls.
            if (InvokeRequired)
            {
                Invoke(new EventHandler(TcpIpServerOnConnectionStateChanged), sender, e);
                return;
            }
            // Open enables the simulation controls and shows the coloured picture, and Listening
            // enables Start. Other states change nothing here.
            switch (_tcpIpServer.ConnectionState)
            {
                case EndpointConnectionState.Open:
                    groupBox_Camera.Enabled = true;
                    groupBox_FootController.Enabled = true;
                    pictureBox1.Image = Resources.CplusFS;
                    groupBox_Panel.Enabled = true;
                    button_StopSimulation.Enabled = true;
                    break;
                case EndpointConnectionState.Listening:
                    button_StartSimulation.Enabled = true;
                    break;
            }
        }

        private void button_StartSimulation_Click(object sender, EventArgs e)
        {
            try
            {
                // _simulate is set before the server call so that the Management setter sees the
                // simulation as active. The remaining controls are enabled later, when the Open
                // state arrives.
                _simulate = true;
                button_StartSimulation.Enabled = false;
                ReconfigureCameraClientOnServer(true);
            }
            catch
            {
                // Any failure, including a missing management connection, restores Start and
                // clears _simulate before the error box is shown.
                CancelStartSimulation();
                MessageBox.Show(Resources.CouldNotStartSimulationServer,
                    Resources.Error_Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void CancelStartSimulation()
        {
            button_StartSimulation.Enabled = true;
            _simulate = false;
        }

        private void button_StopSimulation_Click(object sender, EventArgs e)
        {
            try
            {
                ReconfigureCameraClientOnServer(false);
                // Runs only after the server has left the port, so a failed Stop leaves the
                // controls in the simulating state. Start is not re-enabled here; only the
                // Listening state enables it.
                ChangeSimulationState(false);
            }
            catch
            {
                MessageBox.Show(Resources.CouldNotStopSimulationServer,
                    Resources.Error_Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ChangeSimulationState(bool simulating)
        {
            _simulate = simulating;
            button_StopSimulation.Enabled = simulating;
            groupBox_Camera.Enabled = simulating;
            groupBox_FootController.Enabled = simulating;
            pictureBox1.Image = simulating ? Resources.CplusFS : Resources.CplusFS_NoColor;
            groupBox_Panel.Enabled = simulating;
        }

        private void radioButton_CameraPutDown_Click(object sender, EventArgs e)
        {
            // Because AutoCheck sets Checked before Click is raised, clicking Put Down sends false
            // here.
            _videoControlProtocolServer.SendUserInteractionCameraEvent(radioButton_CameraPickedUp.Checked, true);
        }

        private void radioButton_CameraPickedUp_Click(object sender, EventArgs e)
        {
            // Clicking Picked Up sends true, the same call as the Put Down handler but with the
            // opposite state.
            _videoControlProtocolServer.SendUserInteractionCameraEvent(radioButton_CameraPickedUp.Checked, true);
        }

        private void button_PanelWhiteScreen_Click(object sender, EventArgs e)
        {
            _videoControlProtocolServer.SendUserInteractionPanelEvent(PanelCommand.MonitorShowHideWhite);
        }

        private void tranparentPanel_ToggleVideoStream_Click(object sender, EventArgs e)
        {
            SendFootControllerEvent(
                DUCPVideoControlEventUserInteractionFootControllerCommand.ToggleLiveFreezedStream);
        }

        private void tranparentPanel_SavePicture_Click(object sender, EventArgs e)
        {
            SendFootControllerEvent(DUCPVideoControlEventUserInteractionFootControllerCommand.SavePictureReopenLiveStream);
        }

        private void tranparentPanel_TogglePictureSize_Click(object sender, EventArgs e)
        {
            SendFootControllerEvent(
                DUCPVideoControlEventUserInteractionFootControllerCommand.ToggleBigSmallPicture);
        }

        private void tranparentPanel_CursorUp_Click(object sender, EventArgs e)
        {
            SendFootControllerEvent(
                DUCPVideoControlEventUserInteractionFootControllerCommand.ShowNextPictureUp);
        }

        private void tranparentPanel_CursorDown_Click(object sender, EventArgs e)
        {
            SendFootControllerEvent(
                DUCPVideoControlEventUserInteractionFootControllerCommand.ShowNextPictureDown);
        }

        private void tranparentPanel_CursorLeft_Click(object sender, EventArgs e)
        {
            SendFootControllerEvent(
                DUCPVideoControlEventUserInteractionFootControllerCommand.ShowNextPictureLeft);
        }

        private void tranparentPanel_CursorRight_Click(object sender, EventArgs e)
        {
            SendFootControllerEvent(
                DUCPVideoControlEventUserInteractionFootControllerCommand.ShowNextPictureRight);
        }

        private void SendFootControllerEvent(DUCPVideoControlEventUserInteractionFootControllerCommand command)
        {
            // An enum cast keeps the underlying number, so each
            // DUCPVideoControlEventUserInteractionFootControllerCommand member must share its
            // value with the matching FootControllerCommand member.
            _videoControlProtocolServer.SendUserInteractionFootcontrollerEvent((FootControllerCommand)command);
        }
    }

    /// <summary>
    /// Reference to management console box - allow sharing management service as a reference between user controls
    /// </summary>
    public interface IManagementConsoleBox
    {
        /// <summary>
        /// Reference to current management service.
        /// This is passed together with service endpoint change events.
        /// </summary>
        object ManagementService { get; set; }

        /// <summary>
        /// Current user is an administrator.
        /// <remarks>
        /// Use this flag to enable/disable user controls like administrator configuration.
        /// </remarks>
        /// </summary>
        bool UserIsAdmin { get; set; }
    }
}
