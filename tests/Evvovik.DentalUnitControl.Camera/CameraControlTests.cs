/*
 * Runs the video-control protocol end to end over loopback TCP, with StartUnit playing the dental
 * unit and a CameraControlClient on a TcpIpClient playing the other side. One test checks
 * request/response pairs and events sent by the unit. A second shuts the unit down and restarts it
 * on the same port to check automatic reconnection, and a third listens with a plain TcpListener
 * so hand-written bytes can test message framing. WaitFor is the shared polling helper, and each
 * test disposes its client and server in finally so the port is released even when an assertion
 * fails.
 */
namespace Evvovik.Tests.DentalUnitControl.Camera
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using Evvovik.DentalUnitControl.Camera;
    using Evvovik.Net.TcpIp;
    using Evvovik.Tests.SivisionConnect.Server;
    using Xunit;

    /// <summary>
    /// The dental unit's video-control link over loopback: a CameraControlServer on a TcpIpServer
    /// (as the console's simulator runs it) and a CameraControlClient (as the server runs it).
    /// </summary>
    public class CameraControlTests
    {
        /// <summary>
        /// Upper bound for every WaitFor poll; a condition not met within 10 s fails the test.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// A simulated unit that answers every request.
        /// </summary>
        private static TcpIpServer StartUnit(int port, Action<CameraControlServer> configure)
        {
            var tcpIpServer = new TcpIpServer((DucpServicePort)port, true);
            var unit = new CameraControlServer(tcpIpServer);
            // configure runs before the answering handlers are attached, and handlers run in the
            // order they were added. So anything a test adds here sees each request before the
            // response is sent.
            configure(unit);
            // The register reply echoes AutoFocusable, which the client reads back as
            // ConfiguredInActiveDeviceHolder.
            unit.RegisterCameraReceived += (s, e) => unit.SendCameraRegisteredResponse(e.AutoFocusable);
            // Status requests are always answered as picked up and not the active device. A change
            // request echoes the requested PickedUp and reports the active device.
            unit.GetCameraStatusReceived += (s, e) => unit.SendCameraStatusResponse(true, false);
            unit.ChangeCameraStatusReceived += (s, e) => unit.SendCameraStatusResponse(e.PickedUp, true);
            // OpenAsync is not awaited here, so callers wait on the endpoints' ConnectionState
            // before sending anything.
            tcpIpServer.OpenAsync(IPAddress.Loopback);
            return tcpIpServer;
        }

        /// <summary>
        /// Checks the condition and sleeps 20 ms between checks. Once Timeout has passed since the
        /// call, the assert fails with "timed out", so a condition that never holds ends the test
        /// instead of hanging it.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            var end = DateTime.UtcNow + Timeout;
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void RequestsGetTheUnitsAnswersAndUnitEventsReachTheClient()
        {
            int port = ServerProcess.FreePort(0);
            // The configure lambda fills in unit and the recorded request values, so the test can
            // later send events from the unit and inspect what it received.
            CameraControlServer unit = null;
            RegisterCameraEventArgs registered = null;
            bool? changedTo = null;
            var tcpIpServer = StartUnit(port, u =>
            {
                unit = u;
                u.RegisterCameraReceived += (s, e) => registered = e;
                u.ChangeCameraStatusReceived += (s, e) => changedTo = e.PickedUp;
            });
            var tcpIpClient = new TcpIpClient((DucpServicePort)port, true, AutoReconnect.Always);
            try
            {
                var client = new CameraControlClient(tcpIpClient);
                CameraUsedEventArgs cameraUsed = null;
                PanelUsedEventArgs panelUsed = null;
                FootControllerUsedEventArgs footControllerUsed = null;
                client.CameraUsed += (s, e) => cameraUsed = e;
                client.PanelUsed += (s, e) => panelUsed = e;
                client.FootControllerUsed += (s, e) => footControllerUsed = e;

                tcpIpClient.OpenAsync(IPAddress.Loopback, port);
                WaitFor(() => tcpIpClient.ConnectionState == EndpointConnectionState.Connected && tcpIpServer.ConnectionState == EndpointConnectionState.Open);

                // The result is read as soon as RegisterCamera returns, so the call waits for the
                // unit's reply. The echoed AutoFocusable gives true here and false in the second
                // call. The recorded args show the type id and firmware version arrived intact.
                Assert.True(client.RegisterCamera(7, 2, 3, true).ConfiguredInActiveDeviceHolder);
                Assert.Equal(7, registered.TypeId);
                Assert.Equal(2, registered.FirmwareVersionMajor);
                Assert.Equal(3, registered.FirmwareVersionMinor);
                Assert.False(client.RegisterCamera(7, 2, 3, false).ConfiguredInActiveDeviceHolder);

                var status = client.GetCameraStatus();
                Assert.True(status.IsPickedUp);
                Assert.False(status.IsActiveDevice);

                // The unit's recording handler runs before the answering one, so changedTo is
                // already set when the call returns.
                status = client.ChangeCameraStatus(false);
                Assert.False(changedTo);
                Assert.False(status.IsPickedUp);
                Assert.True(status.IsActiveDevice);

                // Events from the unit reach the client asynchronously, so the test polls until
                // all three handlers have fired before asserting.
                unit.SendUserInteractionCameraEvent(true, false);
                unit.SendUserInteractionPanelEvent(PanelCommand.MonitorShowHideBlack);
                unit.SendUserInteractionFootcontrollerEvent(FootControllerCommand.TriggerAutoFocusToggleLiveFreezedStream);
                WaitFor(() => cameraUsed != null && panelUsed != null && footControllerUsed != null);
                Assert.True(cameraUsed.IsPickedUp);
                Assert.False(cameraUsed.IsActiveDevice);
                // panelUsed.Command needs a cast to PanelCommand, while the foot-controller
                // command is compared as it comes.
                Assert.Equal(PanelCommand.MonitorShowHideBlack, (PanelCommand)panelUsed.Command);
                Assert.Equal(FootControllerCommand.TriggerAutoFocusToggleLiveFreezedStream, footControllerUsed.Command);
            }
            finally
            {
                tcpIpClient.Dispose();
                tcpIpServer.Dispose();
            }
        }

        [Fact]
        public void ClientReconnectsWhenItsUnitComesBack()
        {
            int port = ServerProcess.FreePort(0);
            var tcpIpServer = StartUnit(port, u => { });
            var tcpIpClient = new TcpIpClient((DucpServicePort)port, true, AutoReconnect.Always);
            try
            {
                var client = new CameraControlClient(tcpIpClient);
                tcpIpClient.OpenAsync(IPAddress.Loopback, port);
                WaitFor(() => tcpIpClient.ConnectionState == EndpointConnectionState.Connected);

                tcpIpServer.Dispose();
                // Disposing the server drops the connection, and the client must see the drop
                // before the retry check starts.
                WaitFor(() => tcpIpClient.ConnectionState != EndpointConnectionState.Connected);
                // the unit stays away for more than one retry...
                Thread.Sleep(1500);
                // After 1.5 s the client must be neither Connected nor Disconnected: under
                // AutoReconnect.Always it keeps trying instead of settling as disconnected.
                Assert.NotEqual(EndpointConnectionState.Connected, tcpIpClient.ConnectionState);
                Assert.NotEqual(EndpointConnectionState.Disconnected, tcpIpClient.ConnectionState);

                // The new unit on the same port has to be found by the client's own retries, with
                // no further OpenAsync. The status request then confirms that requests flow again.
                tcpIpServer = StartUnit(port, u => { });
                WaitFor(() => tcpIpClient.ConnectionState == EndpointConnectionState.Connected);
                Assert.True(client.GetCameraStatus().IsPickedUp);
            }
            finally
            {
                tcpIpClient.Dispose();
                tcpIpServer.Dispose();
            }
        }

        [Fact]
        public void MessagesSplitOrJoinedOnTheStreamAreFramedApart()
        {
            int port = ServerProcess.FreePort(0);
            // A plain TcpListener takes the unit's place, so the test decides exactly how the
            // bytes are split on the stream.
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            var tcpIpClient = new TcpIpClient((DucpServicePort)port, true, AutoReconnect.Off);
            try
            {
                var client = new CameraControlClient(tcpIpClient);
                var commands = new System.Collections.Generic.List<PanelCommand>();
                client.PanelUsed += (s, e) => { lock (commands) commands.Add((PanelCommand)e.Command); };
                tcpIpClient.OpenAsync(IPAddress.Loopback);
                using (var socket = listener.AcceptSocket())
                {
                    // Each message is a whole DUCP document ending in a NUL character, which is
                    // what separates messages on the byte stream.
                    Func<string, string> panelEvent = command => "<?xml version=\"1.0\"?><DUCP><VideoControl MajorVersion=\"1\" MinorVersion=\"5\"><Event><UserInteraction>"
                        + "<Panel Command=\"" + command + "\" /></UserInteraction></Event></VideoControl></DUCP>\0";
                    byte[] two = Encoding.UTF8.GetBytes(panelEvent("CameraSavePic") + panelEvent("MonitorShowHideWhite"));
                    // The first 30 bytes end partway through the first message, and the 100 ms
                    // pause makes it likely they arrive on their own. The rest joins the tail of
                    // the first message to the whole second one. The client must therefore buffer
                    // the partial message and then split the joined text at the NUL.
                    socket.Send(two, 0, 30, SocketFlags.None);
                    Thread.Sleep(100);
                    socket.Send(two, 30, two.Length - 30, SocketFlags.None);
                    WaitFor(() => { lock (commands) return commands.Count == 2; });
                }
                Assert.Equal(new[] { PanelCommand.CameraSavePic, PanelCommand.MonitorShowHideWhite }, commands.ToArray());
                // Leaving the using block closed the accepted socket, and with AutoReconnect.Off
                // the client settles in Disconnected instead of retrying.
                WaitFor(() => tcpIpClient.ConnectionState == EndpointConnectionState.Disconnected);
            }
            finally
            {
                tcpIpClient.Dispose();
                listener.Stop();
            }
        }
    }
}
