/*
 * Keeps the dental unit's video control connection aimed either at a configured IP address or at a
 * local simulation server. Changing IpAddress or IsSimulationActive opens the TcpIpClient directly
 * if it is disconnected. Otherwise the change closes the client and raises IpAddressChanging, so
 * that ConnectionStateChanged reopens it with the new target after a one-second pause on a
 * thread-pool thread. A Connected state starts CameraEnvironment.Run on the pool. Setting
 * IsShuttingDown to true stops event handling and wakes any pending reconnect wait.
 */
using System;
using System.Net;
using System.Reflection;
using System.Threading;
using Evvovik.DentalUnitControl.Camera;
using Evvovik.Diagnostics;
using Evvovik.Net.TcpIp;
using Evvovik.SivisionConnect.Server.Camera;

namespace Evvovik.SivisionConnect.Server.DentalUnit
{
    internal class DentalUnitEnvironment
    {
        #region Logging

        internal static readonly IAppLog Log = AppLogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        /// <summary>
        /// This event is set when shutdown begins, so that the one-second reconnect wait in
        /// ConnectionStateChanged ends early. Being auto-reset, it releases one waiter and then
        /// resets itself.
        /// </summary>
        private readonly AutoResetEvent ShutDownSignalled = new AutoResetEvent(false);

        private bool _IsShuttingDown;

        public DentalUnitEnvironment()
        {
            // The assignment goes through the VideoControlClient setter, which subscribes
            // ConnectionStateChanged to the new client.
            VideoControlClient = new CameraControlClient(new TcpIpClient(DucpServicePort.VideoControl, true, AutoReconnect.Always));
        }

        public bool IsShuttingDown
        {
            get { return _IsShuttingDown; }
            protected internal set
            {
                _IsShuttingDown = value;
                // Clearing the flag releases any setter that is spinning on IpAddressChanging.
                // Setting the property back to false does not reset ShutDownSignalled.
                IpAddressChanging = false;
                if (value)
                {
                    ShutDownSignalled.Set();
                }
            }
        }

        /// <summary>
        /// When this is null, a Connected state starts nothing.
        /// </summary>
        public CameraEnvironment CameraEnvironment { get; internal set; }

        private CameraControlClient _VideoControlClient;

        public virtual CameraControlClient VideoControlClient
        {
            get { return _VideoControlClient; }
            internal set
            {
                // Reassigning the same instance returns early, so the handler is never subscribed
                // twice.
                if (ReferenceEquals(value, _VideoControlClient))
                {
                    return;
                }
                if (_VideoControlClient != null)
                {
                    // The handler is detached from the old client so that its state changes no
                    // longer reach this object.
                    _VideoControlClient.TcpIpClient.ConnectionStateChanged -= ConnectionStateChanged;
                }
                _VideoControlClient = value;
                if (_VideoControlClient != null)
                {
                    _VideoControlClient.TcpIpClient.ConnectionStateChanged += ConnectionStateChanged;
                }
            }
        }

        /// <summary>
        /// The flag is set when a setter closes the connection. It is cleared when the reconnect
        /// work item finishes, or when a disconnect needs no reconnect. The setters spin on it, so
        /// a second change waits for the first reconnect cycle to finish. It is volatile so that
        /// the spin loops see writes made by other threads.
        /// </summary>
        private volatile bool IpAddressChanging;

        private IPAddress _IpAddress;

        public virtual IPAddress IpAddress
        {
            get { return _IpAddress; }
            internal set
            {
                // The comparison is by reference, so an equal address held in a different
                // IPAddress instance still goes through a full reconnect cycle.
                if (ReferenceEquals(value, _IpAddress))
                {
                    return;
                }
                AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Changing ip address from " + _IpAddress + " to " + value);
                try
                {
                    // The field is stored before closing so that the reconnect work item reads the
                    // new address.
                    _IpAddress = value;

                    // In simulation mode only the address is stored, and the connection stays on
                    // loopback.
                    if (!IsSimulationActive)
                    {
                        // This is a busy-wait with no sleep until the previous change cycle clears
                        // the flag.
                        while (IpAddressChanging)
                        {
                        }
                        var client = VideoControlClient.TcpIpClient;
                        // In any state other than Disconnected, the client is closed. The
                        // Disconnected event that follows then reopens it with the new address.
                        if (client.ConnectionState != EndpointConnectionState.Disconnected)
                        {
                            AppLogHelper.Log(Log, this, AppLogEntryType.Debug, () => "Disconnecting from dental unit");
                            IpAddressChanging = true;
                            client.CloseAsync();
                        }
                        else
                        {
                            if (_IpAddress != null)
                            {
                                AppLogHelper.Log(Log, this, AppLogEntryType.Information,
                                                 () => "Connecting to " + _IpAddress);
                                // This opens without an explicit port, whereas the reconnect path
                                // passes DucpServicePort.VideoControl.
                                client.OpenAsync(_IpAddress);
                            }
                        }
                    }
                    AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Ip address changed to " + value);
                }
                catch (Exception ex)
                {
                    AppLogHelper.Log(Log, this, AppLogEntryType.Error,
                                     () => "Error setting ip address to " + value + ". Reason: " + ex);
                    // The new address stays stored even though an exception is thrown here.
                    throw;
                }
            }
        }

        /// <summary>
        /// Gets or sets the simulation port.
        /// </summary>
        /// <value>The simulation port.</value>
        public ushort SimulationPort { get; set; }

        private bool _IsSimulationActive;
        /// <summary>
        /// Gets or sets a value indicating whether dental unit simulation is active.
        /// </summary>
        /// <value><c>true</c> if dental unit simulation is active; otherwise, <c>false</c>.</value>
        public bool IsSimulationActive
        {
            get { return _IsSimulationActive;}
            set
            {
                // Only a real change of value closes or reopens the connection.
                if (value != _IsSimulationActive)
                {
                    AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Switching simulation to: " + value);
                    try
                    {
                        _IsSimulationActive = value;

                        while (IpAddressChanging)
                        {
                        }
                        var client = VideoControlClient.TcpIpClient;
                        if (client.ConnectionState != EndpointConnectionState.Disconnected)
                        {
                            AppLogHelper.Log(Log, this, AppLogEntryType.Debug, () => "Disconnecting from " + (value ? "dental unit" : "simulation server") );
                            IpAddressChanging = true;
                            client.CloseAsync();
                        }
                        else
                        {
                            // Turning simulation off while disconnected opens nothing here, even
                            // when IpAddress is set.
                            if (value /* simulation is active */)
                            {
                                AppLogHelper.Log(Log, this, AppLogEntryType.Debug, () => "Connecting to " + IPAddress.Loopback + " on port " + SimulationPort );
                                // SimulationPort has to be set before simulation is switched on,
                                // because its value is read at this point.
                                client.OpenAsync(IPAddress.Loopback, SimulationPort);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        AppLogHelper.Log(Log, this, AppLogEntryType.Error,
                                         () => "Error switching simulation to " + value + ". Reason: " + ex);
                        throw;
                    }
                }
            }
        }

        private void ConnectionStateChanged(object sender, EventArgs e)
        {
            // The sender is assumed to be the client's TcpIpClient, and its current state is read
            // once for the rest of the handler.
            var client = sender as TcpIpClient;
            var connectionState = client.ConnectionState;
            AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Connection state changed to: " + connectionState);
            // Once shutdown has started, state changes are only logged.
            if (IsShuttingDown)
            {
                AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Shutting Down. No further event processing.");
                return;
            }
            switch (connectionState)
            {
                // States other than Disconnected and Connected need no action.
                default:
                    return;
                case EndpointConnectionState.Disconnected:
                    // With simulation off and no address there is no target. The client is closed
                    // and the flag is cleared so that a waiting setter can continue.
                    if (IsShuttingDown || !IsSimulationActive && IpAddress == null)
                    {
                        client.CloseAsync();
                        IpAddressChanging = false;
                    }
                    else
                    {
                        // try to re-connect
                        try
                        {
                            // WaitOne returns true when shutdown is signalled within the second,
                            // and the reconnect is then abandoned.
                            if (IsShuttingDown || ShutDownSignalled.WaitOne(TimeSpan.FromSeconds(1)))
                            {
                                AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Shutting Down. Cancel connect attempts.");
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            AppLogHelper.Log(Log, this, AppLogEntryType.Error, () => "Error evaluating shutdown signal. Reason: " + ex);
                            return;
                        }
                        // Only a disconnect started by one of the setters is reopened here. Other
                        // disconnects are not reconnected by this handler.
                        if (IpAddressChanging)
                        {
                            ThreadPool.QueueUserWorkItem(state =>
                                                             {
                                                                 // The short sleep lets the thread running the
                                                                 // current callback finish before OpenAsync is
                                                                 // called.
                                                                 Thread.Sleep(20); // let current thread that is currently in callback to TS finish execution and processing
                                                                 // The target is loopback in simulation. Otherwise it
                                                                 // is IpAddress when that is set and its text is not
                                                                 // empty, and null in every other case. The port is
                                                                 // SimulationPort or VideoControl to match.
                                                                 var ipAddress = IsSimulationActive ? IPAddress.Loopback : (IpAddress != null && IpAddress.ToString() != string.Empty ? IpAddress : null);
                                                                 if (ipAddress != null)
                                                                 {
                                                                     try
                                                                     {
                                                                         AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Connecting to " + ipAddress);
                                                                         (state as TcpIpClient).OpenAsync(ipAddress, !IsSimulationActive ? (int)DucpServicePort.VideoControl : SimulationPort);
                                                                     }
                                                                     catch (Exception activateKeepAliveEx)
                                                                     {
                                                                         AppLogHelper.Log(Log, this, AppLogEntryType.Error,
                                                                                          () =>
                                                                                          "Connecting failed. Reason: " +
                                                                                          activateKeepAliveEx);
                                                                     }
                                                                 }
                                                                 // The flag is cleared even when there was no target
                                                                 // or the connect failed, so the spinning setters
                                                                 // always get released.
                                                                 IpAddressChanging = false;
                                                             },
                                                         client);
                        }
                    }
                    break;
                case EndpointConnectionState.Connected:
                    if (CameraEnvironment != null)
                    {
                        AppLogHelper.Log(Log, this, AppLogEntryType.Debug, () => "Running camera environment");
                        // The state is checked again on the pool thread, because the connection
                        // may have dropped between the event and the moment the work item runs.
                        ThreadPool.QueueUserWorkItem(state =>
                        {
                            if ((state as TcpIpClient).ConnectionState == EndpointConnectionState.Connected)
                            {
                                CameraEnvironment.Run();
                            }
                        }, client);
                    }
                    break;
            }
        }

        public override string ToString()
        {
            return "IpAddress=" + IpAddress + ", IsSimulationActive=" + IsSimulationActive;
        }
    }
}
