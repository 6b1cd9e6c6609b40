/*
 * Builds and runs a server that ties together a dental unit connection, camera handling and
 * management handling, and exposes them through two WCF service hosts. The constructor loads the
 * named configuration section into one shared environment object. It also wires event handlers
 * that forward dental-unit, panel and camera changes to the registered camera and management
 * client callbacks. Start locks that environment, opens each host through a starter, and connects
 * to the dental unit. If a host can't be reused, its starter builds a new one on a random port
 * from 49152 to 65534 and persists it. Stop warns clients, waits briefly, closes the hosts and
 * disconnects; Dispose calls Stop before releasing the camera environment.
 */
#region Using Directives

using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Reflection;
using System.Linq;
using System.ServiceModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

using Evvovik.Diagnostics;
using Evvovik.Net.TcpIp;
using Evvovik.Camera.OpenInterface.Control;
using Evvovik.IO.Usb;

using Evvovik.SivisionConnect.Configuration;

using Evvovik.SivisionConnect.Camera;
using Evvovik.SivisionConnect.Management;

using Evvovik.SivisionConnect.Server.Camera;
using Evvovik.SivisionConnect.Server.Clients;
using Evvovik.SivisionConnect.Server.DentalUnit;
using Evvovik.SivisionConnect.Server.Management;
using Evvovik.SivisionConnect.Server.Panel;
using Evvovik.SivisionConnect.Server.Shared;

using Evvovik.SivisionConnect.Server.Wcf;
using Evvovik.SivisionConnect.Server.Configuration;
using Management = Evvovik.SivisionConnect.Management;
using Evvovik.SivisionConnect.Server.Properties;

#endregion

namespace Evvovik.SivisionConnect.Server
{
    /// <summary>
    /// Represents a SivisionConnect server.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "The implementation is correct.")]
    public class SivisionConnectServer : IDisposable
    {
        #region Constants & Fields

        /// <summary>
        /// Shared by every instance and keyed on the declaring type found through reflection.
        /// Messages are passed as lambdas, so each string is only built when the logger invokes the
        /// delegate.
        /// </summary>
        internal static readonly IAppLog Log = AppLogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Source of the fallback port numbers that the service starters pick when a host has to be
        /// rebuilt.
        /// </summary>
        internal readonly Random Random = new Random();

        #endregion 

        #region Constructor

        /// <summary>
        /// Initializes a new server instance.
        /// </summary>
        /// <param name="serverConfigurationSectionName">
        /// The name of the server configuration element to load configuration from.
        /// </param>
        public SivisionConnectServer(String serverConfigurationSectionName)
        {
            // Every part of the server hangs off this one environment object. If CreateEnvironment
            // throws, the exception escapes the constructor and no instance is returned.
            this.Environment = this.CreateEnvironment(serverConfigurationSectionName);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Holds the resolved section name, which falls back to the settings default when null is
        /// passed. ToString returns it, so it also appears in the ObjectDisposedException message.
        /// </summary>
        internal String ServerConfigurationSectionName
        {
            get;
            private set;
        }

        /// <summary>
        /// Only assigned in the constructor. Start and Stop both lock on this object, so calls to
        /// them serialize against each other.
        /// </summary>
        internal SivisionConnectServerEnvironment Environment
        {
            get;
            private set;
        }

        #endregion 

        #region Methods        

        #region CreateEnvironment(...)

        /// <summary>
        /// Loads the configuration, then builds the dental unit, camera and management environments
        /// in dependency order. The camera environment needs the dental unit's video control client
        /// and the camera callback registry. It then wires the cross-environment events and finally
        /// creates the two WCF hosts. Any exception is logged and rethrown unchanged.
        /// </summary>
        internal SivisionConnectServerEnvironment CreateEnvironment(string serverConfigurationSectionName)
        {
            // A null argument means the default section name from the application settings is
            // used. The resolved name is stored before loading so that ToString reports it even
            // when loading fails.
            serverConfigurationSectionName = serverConfigurationSectionName ?? Settings.Default.ServerConfigurationSectionName;
            this.ServerConfigurationSectionName = serverConfigurationSectionName;

            Log.Log(this, AppLogEntryType.Debug, () => "Creating Environment");

            try
            {
                var serverConfiguration = ServerConfigurationSection.Load(serverConfigurationSectionName);
                Log.Log(this, AppLogEntryType.Information, () => "Current Configuration:" + System.Environment.NewLine + serverConfiguration);

                Log.Log(this, AppLogEntryType.Debug, () => "Configuring Dental Unit Environment");
                var dentalUnitEnvironment = new DentalUnitEnvironment();

                Log.Log(this, AppLogEntryType.Debug, () => "Configuring Camera Environment");
                // Both registries come from the shared singleton holder, so the same registry
                // instance is used by the environment and by the host created for it further down.
                var cameraClientRegistry = Singleton<ClientCallbackRegistry<ISivisionConnectCameraServiceCallback>, IClientCallbackRegistry<ISivisionConnectCameraServiceCallback>>.Instance;
                var cameraEnvironment = new CameraEnvironment(serverConfiguration, dentalUnitEnvironment.VideoControlClient, cameraClientRegistry);

                Log.Log(this, AppLogEntryType.Debug, () => "Configuring Management Environment");
                var managementClientRegistry = Singleton<ClientCallbackRegistry<ISivisionConnectManagementServiceCallback>, IClientCallbackRegistry<ISivisionConnectManagementServiceCallback>>.Instance;
                var managementEnvironment = new ManagementEnvironment(managementClientRegistry);

                Log.Log(this, AppLogEntryType.Debug, () => "Connecting environments");

                // The object is created before the hosts exist. The handlers below capture it and
                // read it later, when events fire.
                var environment = new SivisionConnectServerEnvironment
                {
                    ServerConfiguration = serverConfiguration, 
                    DentalUnitEnvironment = dentalUnitEnvironment, 
                    ManagementEnvironment = managementEnvironment, 
                    CameraEnvironment = cameraEnvironment
                };

                // Back reference from the dental unit to the camera environment, set after both
                // exist because each depends on the other.
                dentalUnitEnvironment.CameraEnvironment = cameraEnvironment;

                // Panel use on the unit reaches the camera clients as a foot-controller press.
                var panelManager = new PanelManager(dentalUnitEnvironment.VideoControlClient);
                panelManager.ButtonPressed += (sender, e) => cameraEnvironment.NotifyFootControllerPressed(e);

                // Runs whenever the dental unit TCP link changes state. It records whether the
                // link is connected and tells every management client. The second flag reports
                // whether the camera host exists and is open. It is null-checked because the event
                // can fire before the host is assigned further down.
                dentalUnitEnvironment.VideoControlClient.TcpIpClient.ConnectionStateChanged += (sender, e) =>
                {
                    var isConnected = dentalUnitEnvironment.VideoControlClient.TcpIpClient.ConnectionState == EndpointConnectionState.Connected;
                    environment.IsDentalUnitConnected = isConnected;
                    var eargs = new ServerConnectionStateChangedEventArgs(new ServerConnectionState(isConnected, environment.CameraServiceHost != null && environment.CameraServiceHost.State == CommunicationState.Opened));
                    managementEnvironment.ClientRegistry.ForEach((client, callback) => callback.ServerConnectionStateChanged(eargs));
                };

                // Management clients receive an empty change notice whenever a camera client
                // registers or unregisters. They are left to query the new list themselves.
                cameraEnvironment.ClientRegistry.Registered += (sender, e) => managementEnvironment.ClientRegistry.ForEach((client, callback) => callback.CameraClientsChanged(EventArgs.Empty));
                cameraEnvironment.ClientRegistry.Unregistered += (sender, e) => managementEnvironment.ClientRegistry.ForEach((client, callback) => callback.CameraClientsChanged(EventArgs.Empty));

                // One mount change produces three notifications: a mount state change and a device
                // information change to every management client, then a mount state change only to
                // the camera client whose key matches e.ClientKey. The client id is masked before
                // it goes into the event arguments and before it is logged.
                cameraEnvironment.MountStateChanged += (sender, e) =>
                {
                    var eargs = new Evvovik.SivisionConnect.Camera.MountStateChangedEventArgs(e.ClientKey.Id.Mask(), e.DeviceId, e.MountState);

                    Log.Log(this, AppLogEntryType.Debug, () => "Notify management clients of changed mount state: " + eargs);
                    managementEnvironment.ClientRegistry.ForEach((client, callback) => callback.MountStateChanged(eargs));

                    Log.Log(this, AppLogEntryType.Debug, () => "Notify management clients of changed device information: " + eargs);
                    managementEnvironment.ClientRegistry.ForEach((client, callback) => callback.DeviceInformationChanged(new DeviceInformationChangedEventArgs(new Guid[] { e.DeviceId })));

                    cameraEnvironment.ClientRegistry.ForEach((client, callback) =>
                    {
                        // Reference or equality comparison of client keys; every other camera
                        // client is skipped.
                        if (client == e.ClientKey)
                        {
                            Log.Log(this, AppLogEntryType.Information, () => "Notify client " + client.Mask() + " of changed mount state: " + eargs);
                            callback.MountStateChanged(eargs);
                        }
                    });
                };

                // An operation state change is reported to management clients only as changed
                // device information for the single device id.
                cameraEnvironment.OperationStateChanged += (sender, e) =>
                {
                    var eargs = new Evvovik.SivisionConnect.Management.DeviceInformationChangedEventArgs(new Guid[] { e.DeviceId });
                    Log.Log(this, AppLogEntryType.Debug, () => "Notify management clients of changed device information: " + eargs);
                    managementEnvironment.ClientRegistry.ForEach((client, callback) => callback.DeviceInformationChanged(eargs));
                };

                cameraEnvironment.ConnectionStateChanged += (sender, e) =>
                {
                    // Events without a sender are ignored, because the device id is read from the
                    // sender, which is expected to be a CameraManager.
                    if (sender == null)
                    {
                        return;
                    }

                    var eargs = new Evvovik.SivisionConnect.Management.DeviceInformationChangedEventArgs(new Guid[] { (sender as CameraManager).CameraDeviceId });
                    Log.Log(this, AppLogEntryType.Debug, () => "Notify management clients of changed device information: " + eargs);
                    managementEnvironment.ClientRegistry.ForEach((client, callback) => callback.DeviceInformationChanged(eargs));
                };

                Log.Log(this, AppLogEntryType.Debug, () => "Configuring WCF services");

                // Hosts are created only after all handlers are wired. Neither host takes an
                // explicit port, so each uses its configured port or the default.
                var cameraServiceEndpoint = this.CreateCameraServiceHost(serverConfiguration, cameraClientRegistry, environment);
                var managementServiceEndpoint = this.CreateManagementServiceHost(serverConfiguration, managementClientRegistry, environment);

                environment.ManagementServiceHost = managementServiceEndpoint;
                environment.CameraServiceHost = cameraServiceEndpoint;

                Log.Log(this, AppLogEntryType.Debug, () => "Environment created");

                return environment;
            }
            catch (Exception ex)
            {
                Log.Log(this, AppLogEntryType.Exception, () => "Error creating environment. " + ex);
                throw;
            }
        }

        /// <summary>
        /// If the configuration asks for the built-in endpoint, an endpoint is added in code using
        /// the shared default binding. Otherwise ApplyConfig is set so that the host is left to the
        /// application configuration. Port choice order: the explicit argument, then the configured
        /// port, then the default port. The host is returned unopened.
        /// </summary>
        internal ManagementServiceHost CreateManagementServiceHost(ServerConfigurationSection serverConfiguration, IClientCallbackRegistry<ISivisionConnectManagementServiceCallback> clientRegistry, SivisionConnectServerEnvironment environment, Int32? portNumber = null)
        {
            // ApplyConfig is static on the closed generic ServiceHost type, so one value is shared
            // by every host of this callback type. It is assigned just before construction.
            ServiceHost<SivisionConnectServerEnvironment, ISivisionConnectManagementServiceCallback>.ApplyConfig = !serverConfiguration.ManagementService.UseBuiltInServiceEndpoint;
            var managementServiceEndpoint = new ManagementServiceHost(environment, clientRegistry);

            if (serverConfiguration.ManagementService.UseBuiltInServiceEndpoint)
            {
                var pnumber = portNumber ?? serverConfiguration.ManagementService.PortNumber ?? WcfConfiguration.Instance.DefaultPortNumber;
                managementServiceEndpoint.AddServiceEndpoint(typeof(ISivisionConnectManagementService), WcfConfiguration.Instance.DefaultBinding, WcfConfiguration.Instance.GetEndpointAddress(pnumber, WcfConfiguration.Instance.DefaultManagementServiceName).Uri);
            }

            return managementServiceEndpoint;
        }

        /// <summary>
        /// Same pattern as the management host. Without an explicit or configured port, the camera
        /// host takes the default port plus one. For example, a default of 8000 puts management on
        /// 8000 and camera on 8001, so the two never collide on defaults.
        /// </summary>
        internal CameraServiceHost CreateCameraServiceHost(ServerConfigurationSection serverConfiguration, IClientCallbackRegistry<ISivisionConnectCameraServiceCallback> clientRegistry, SivisionConnectServerEnvironment environment, Int32? portNumber = null)
        {
            ServiceHost<SivisionConnectServerEnvironment, ISivisionConnectCameraServiceCallback>.ApplyConfig = !serverConfiguration.CameraService.UseBuiltInServiceEndpoint;
            var cameraServiceEndpoint = new CameraServiceHost(environment, clientRegistry);

            if (serverConfiguration.CameraService.UseBuiltInServiceEndpoint)
            {
                var pnumber = portNumber ?? serverConfiguration.CameraService.PortNumber ?? WcfConfiguration.Instance.DefaultPortNumber + 1;
                cameraServiceEndpoint.AddServiceEndpoint(typeof(ISivisionConnectCameraService), WcfConfiguration.Instance.DefaultBinding, WcfConfiguration.Instance.GetEndpointAddress(pnumber, WcfConfiguration.Instance.DefaultCameraServiceName).Uri);
            }

            return cameraServiceEndpoint;
        }

        #endregion
                
        #region ServiceStarters

        /// <summary>
        /// Built lazily by the first Start and reused by later Start calls. Stop only disables
        /// them.
        /// </summary>
        internal IServiceStarter[] ServiceStarters
        {
            get;
            set;
        }

        #endregion
        
        /// <summary>
        /// Identifier taken from the environment. Start also uses it to name the instance
        /// information file.
        /// </summary>
        public Guid InstanceId
        {
            get
            {
                return this.Environment.InstanceId;
            }
        }        
        
        #region Start()

        /// <summary>
        /// Returns at once if the management host is already open. The state is checked once
        /// without the lock as a fast path and again after taking it, so two callers racing here
        /// start the server only once. Every failure inside is logged and rethrown after the lock
        /// is released.
        /// </summary>
        public void Start(String [] args)
        {
            this.AssertNotDisposed();

            if (this.Environment.ManagementServiceHost.State == CommunicationState.Opened)
            {
                return;
            }

            bool lockTaken = false;
            SivisionConnectServerEnvironment environment = null;

            try
            {
                // The locked object is kept in a local, so the finally block exits the very
                // monitor that was entered.
                Monitor.Enter(environment = this.Environment, ref lockTaken);

                if (this.Environment.ManagementServiceHost.State == CommunicationState.Opened)
                {
                    return;
                }

                try
                {
                    Log.Log(this, AppLogEntryType.Debug, () => "Starting server");

                    // Starters are created only once. On later Starts the existing ones, with
                    // their handlers, are enabled again.
                    if (this.ServiceStarters == null || this.ServiceStarters.Length == 0)
                    {
                        ServiceStarter<ManagementServiceHost, SivisionConnectServerEnvironment, ISivisionConnectManagementServiceCallback> managementServiceStarter = new ServiceStarter<ManagementServiceHost, SivisionConnectServerEnvironment, ISivisionConnectManagementServiceCallback>("Management Service");
                        // Decides which host the starter opens. If the server is shutting down or
                        // the host is already open, the starter disables itself and supplies
                        // nothing. A host still in the Created state is reused. Any other state,
                        // such as closed or faulted, means a new host is built on a random port.
                        managementServiceStarter.CreateService += (s, e) =>
                        {
                            managementServiceStarter.IsEnabled = !this.Environment.IsShuttingDown && this.Environment.ManagementServiceHost.State != CommunicationState.Opened;
                            if (managementServiceStarter.IsEnabled)
                            {
                                if (this.Environment.ManagementServiceHost.State == CommunicationState.Created)
                                {
                                    e.Instance = this.Environment.ManagementServiceHost;
                                    return;
                                }

                                // Random.Next has an exclusive upper bound, so the port lies in
                                // 49152–65534, the dynamic port range. The loop redraws while it
                                // equals the configured port, so for example a configured 50000 is
                                // never picked again here.
                                int newPortNumber = this.Random.Next(49152, 65535);
                                while (newPortNumber == this.Environment.ServerConfiguration.ManagementService.PortNumber)
                                {
                                    newPortNumber = this.Random.Next(49152, 65535);
                                }

                                e.Instance = this.CreateManagementServiceHost(this.Environment.ServerConfiguration, this.Environment.ManagementEnvironment.ClientRegistry, this.Environment, newPortNumber);
                            }
                        };
                        
                        // Runs once the host is open. The starter is disabled and the port is
                        // recorded as the management service's alternate port. A different
                        // instance replaces the environment's host after the old one is aborted.
                        managementServiceStarter.ServiceStarted += (s, e) =>
                        {
                            managementServiceStarter.IsEnabled = false;
                            WcfConfiguration.Instance.SetAlternatePortNumber(WcfConfiguration.Instance.DefaultManagementServiceName, e.Instance.PortNumber);

                            if (e.Instance != this.Environment.ManagementServiceHost)
                            {
                                this.Environment.ManagementServiceHost.Abort();
                                this.Environment.ManagementServiceHost = e.Instance;

                                var serverConfig = this.Environment.ServerConfiguration;

                                var oldPortNumber = serverConfig.ManagementService.PortNumber;
                                var newPortNumber = e.Instance.PortNumber;
                                // The new port is written back and saved when it differs from the
                                // configured one or none was configured, so the next launch starts
                                // on it. A save failure is only logged as a warning; the running
                                // host is unaffected.
                                if (oldPortNumber != newPortNumber || oldPortNumber == null)
                                {
                                    //patch server configuraion
                                    try
                                    {
                                        Log.Log(this, AppLogEntryType.Debug, () => "Dynamically reconfiguring " + s + " port. Old Port: " + oldPortNumber + ". New Port: " + newPortNumber);
                                        serverConfig.ManagementService.PortNumber = newPortNumber;
                                        serverConfig.Save();
                                        Log.Log(this, AppLogEntryType.Information, () => "Dynamically reconfigured " + s + " port. Old Port: " + oldPortNumber + ". New Port: " + newPortNumber);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Log(this, AppLogEntryType.Warning, () => "Error automatically reconfiguring" + s + " port. Reason: " + ex);
                                    }
                                }
                            }
                        };

                        ServiceStarter<CameraServiceHost, SivisionConnectServerEnvironment, ISivisionConnectCameraServiceCallback> cameraServiceStarter = new ServiceStarter<CameraServiceHost, SivisionConnectServerEnvironment, ISivisionConnectCameraServiceCallback>("Camera Service");
                        // Same selection rules as the management starter, applied to the camera
                        // host and the camera client registry.
                        cameraServiceStarter.CreateService += (s, e) =>
                        {
                            cameraServiceStarter.IsEnabled = !this.Environment.IsShuttingDown && this.Environment.CameraServiceHost.State != CommunicationState.Opened;
                            if (cameraServiceStarter.IsEnabled)
                            {
                                if (this.Environment.CameraServiceHost.State == CommunicationState.Created)
                                {
                                    e.Instance = this.Environment.CameraServiceHost;
                                    return;
                                }

                                int newPortNumber = this.Random.Next(49152, 65535);
                                while (newPortNumber == this.Environment.ServerConfiguration.CameraService.PortNumber)
                                {
                                    newPortNumber = this.Random.Next(49152, 65535);
                                }

                                e.Instance = this.CreateCameraServiceHost(this.Environment.ServerConfiguration, this.Environment.CameraEnvironment.ClientRegistry, this.Environment, newPortNumber);
                            }
                        };
                        // Besides swapping the host and persisting the port as for management, it
                        // tells management clients that the camera service is now up.
                        cameraServiceStarter.ServiceStarted += (s, e) =>
                        {
                            cameraServiceStarter.IsEnabled = false;
                            WcfConfiguration.Instance.SetAlternatePortNumber(WcfConfiguration.Instance.DefaultCameraServiceName, e.Instance.PortNumber);

                            if (e.Instance != this.Environment.CameraServiceHost)
                            {
                                this.Environment.CameraServiceHost.Abort();
                                this.Environment.CameraServiceHost = e.Instance;

                                var serverConfig = this.Environment.ServerConfiguration;

                                var oldPortNumber = serverConfig.CameraService.PortNumber;
                                var newPortNumber = e.Instance.PortNumber;
                                if (oldPortNumber != newPortNumber || oldPortNumber == null)
                                {
                                    //patch server configuraion
                                    try
                                    {
                                        Log.Log(this, AppLogEntryType.Debug, () => "Dynamically reconfiguring " + s + " port. Old Port: " + oldPortNumber + ". New Port: " + newPortNumber);
                                        serverConfig.CameraService.PortNumber = newPortNumber;
                                        serverConfig.Save();
                                        Log.Log(this, AppLogEntryType.Information, () => "Dynamically reconfigured " + s + " port. Old Port: " + oldPortNumber + ". New Port: " + newPortNumber);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Log(this, AppLogEntryType.Warning, () => "Error automatically reconfiguring" + s + " port. Reason: " + ex);
                                    }
                                }
                            }

                            // The first flag reuses the last known dental unit link state. The
                            // second is true because this handler only runs after the camera host
                            // has started.
                            var connectionStateArgs = new Evvovik.SivisionConnect.Management.ServerConnectionStateChangedEventArgs(new ServerConnectionState(this.Environment.IsDentalUnitConnected, true));
                            this.Environment.ManagementServiceHost.ClientRegistry.ForEach((client, callback) => callback.ServerConnectionStateChanged(connectionStateArgs));

                            // A service instance is created only to read the current
                            // configuration. Management clients receive it so they see the
                            // possibly changed camera port.
                            var managementService = new Evvovik.SivisionConnect.Server.Wcf.SivisionConnectManagementService() { Environment = this.Environment };
                            var configurationArgs = new Evvovik.SivisionConnect.Management.ConfigurationChangedEventArgs(managementService.GetConfiguration());
                            this.Environment.ManagementServiceHost.ClientRegistry.ForEach((client, callback) => callback.ConfigurationChanged(configurationArgs));
                        };

                        this.ServiceStarters = new IServiceStarter[] { managementServiceStarter, cameraServiceStarter };
                    }

                    // A management host left closed by a previous Stop can't be reopened, so a new
                    // one is built here on the configured or default port. The camera host instead
                    // gets a replacement from its starter's CreateService, on a random port.
                    if (this.Environment.ManagementServiceHost.State != CommunicationState.Created)
                    {
                        var managementServiceEndpoint = this.CreateManagementServiceHost(this.Environment.ServerConfiguration, this.Environment.ManagementEnvironment.ClientRegistry, this.Environment);
                        this.Environment.ManagementServiceHost = managementServiceEndpoint;
                    }

                    // Cleared before the starters are enabled, because their CreateService
                    // handlers refuse to supply a host while this flag is set.
                    this.Environment.IsShuttingDown = false;

                    foreach (IServiceStarter starter in this.ServiceStarters)
                    {
                        // Each starter is enabled in its own try with an empty catch, so an
                        // exception from one doesn't keep the next from being enabled.
                        try
                        {
                            starter.IsEnabled = true;
                        }
                        catch
                        {
                        }
                    }

                    Log.Log(this, AppLogEntryType.Information, () => "Connecting to Dental Unit on " + Environment.ServerConfiguration.DentalUnitIpAddressString);
                    // IPAddress.Parse throws if the configured string is null or isn't a valid
                    // address. The exception goes to the catch below, so Start fails after the
                    // services were already enabled.
                    this.Environment.DentalUnitEnvironment.IpAddress = IPAddress.Parse(Environment.ServerConfiguration.DentalUnitIpAddressString);

                    // Per-machine folder under CommonApplicationData. It is deleted recursively on
                    // every Start, so only the current instance's file remains.
                    var rootDirectory = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"Evvovik\SIVISION connect Server\Instance Information");
                    if (System.IO.Directory.Exists(rootDirectory))
                    {
                        System.IO.Directory.Delete(rootDirectory, true);
                    }

                    // Spins until the file system no longer reports the folder. A recursive delete
                    // can still be pending when Directory.Delete returns, and creating the folder
                    // too early would race with it.
                    do
                    {
                    } 
                    while (System.IO.Directory.Exists(rootDirectory));

                    if (!System.IO.Directory.Exists(rootDirectory))
                    {
                        System.IO.Directory.CreateDirectory(rootDirectory);
                    }
                    
                    // The file is named after InstanceId, for example scii.<guid>.xml, in the
                    // freshly recreated folder.
                    var fileName = String.Format(@"{0}\scii.{1}.xml", rootDirectory, this.Environment.InstanceId);
                    RegistryArea.SaveAsXmlFile(fileName);

                    Log.Log(this, AppLogEntryType.Information, () => "Server started");
                }
                catch (Exception ex)
                {
                    Log.Log(this, AppLogEntryType.Information, () => "Error starting server. Reason: " + ex);
                    throw;
                }
            }
            finally
            {
                // The lock is released only if Monitor.Enter actually took it, so an exception
                // inside Enter doesn't cause an unbalanced Exit.
                if (lockTaken)
                {
                    Monitor.Exit(environment);
                }
            }
        }

        #endregion        

        #region Stop()        

        /// <summary>
        /// Uses the same double check under the environment lock as Start, keyed on IsShuttingDown.
        /// It disables the starters, asks clients of both services to leave and waits up to one
        /// second each, and closes both hosts with up to one second each. It then stops the camera
        /// environment and drops the dental unit link. In the worst case this takes about 6.1
        /// seconds.
        /// </summary>
        public void Stop()
        {
            this.AssertNotDisposed();

            if (this.Environment.IsShuttingDown)
            {
                return;
            }

            bool lockTaken = false;

            try
            {
                Monitor.Enter(this.Environment, ref lockTaken);

                if (this.Environment.IsShuttingDown)
                {
                    return;
                }

                try
                {
                    Log.Log(this, AppLogEntryType.Debug, () => "Stopping server");
                    Log.Log(this, AppLogEntryType.Debug, () => "Internally signal server shutting down");

                    // Set first, so that any starter still running its CreateService handler
                    // declines to create or reuse a host.
                    this.Environment.IsShuttingDown = true;

                    if (this.ServiceStarters != null)
                    {
                        foreach (IServiceStarter starter in this.ServiceStarters)
                        {
                            starter.IsEnabled = false;
                        }
                    }

                    // Each event starts signaled when its registry is already empty, so the wait
                    // below returns immediately with no clients. AutoResetEvent resets after one
                    // successful wait, which is enough because each is waited on once.
                    AutoResetEvent cameraClientsGone = new AutoResetEvent(this.Environment.CameraServiceHost.ClientRegistry.Count == 0);
                    AutoResetEvent managementClientsGone = new AutoResetEvent(this.Environment.ManagementServiceHost.ClientRegistry.Count == 0);

                    // Fires on each unregistration but signals only once the registry has become
                    // empty. A client that leaves while others remain doesn't end the wait.
                    EventHandler<ClientCallbackRegistrationEventArgs<ISivisionConnectCameraServiceCallback>> cameraServiceEvent = (sender, e) =>
                    {
                        if (this.Environment.CameraServiceHost.ClientRegistry.Count == 0)
                        {
                            cameraClientsGone.Set();
                        }
                    };

                    EventHandler<ClientCallbackRegistrationEventArgs<ISivisionConnectManagementServiceCallback>> managementServiceEvent = (sender, e) =>
                    {
                        if (this.Environment.ManagementServiceHost.ClientRegistry.Count == 0)
                        {
                            managementClientsGone.Set();
                        }
                    };

                    Log.Log(this, AppLogEntryType.Information, () => "Notify camera clients about server shutting down");
                    // The handler is attached before the shutdown notices go out, so an
                    // unregistration caused by a notice can't be missed.
                    this.Environment.CameraServiceHost.ClientRegistry.Unregistered += cameraServiceEvent;
                    this.Environment.CameraServiceHost.ClientRegistry.ForEach((client, callback) => callback.ServiceShuttingDown(new ServiceShuttingDownEventArgs("Server stop requested.")));

                    Log.Log(this, AppLogEntryType.Information, () => "Notify management clients about server shutting down");
                    this.Environment.ManagementServiceHost.ClientRegistry.Unregistered += managementServiceEvent;
                    this.Environment.ManagementServiceHost.ClientRegistry.ForEach((client, callback) => callback.ServiceShuttingDown(new ServiceShuttingDownEventArgs("Server stop requested.")));
                    
                    Log.Log(this, AppLogEntryType.Debug, () => "Waiting for clients to gracefully unregister within 1 second");

                    // The waits run one after the other, so up to two seconds pass if clients
                    // don't leave. The result is ignored, and shutdown goes on either way.
                    cameraClientsGone.WaitOne(1000);
                    managementClientsGone.WaitOne(1000);

                    // Detached again so these per-call handlers don't build up on registries that
                    // outlive this Stop.
                    this.Environment.CameraServiceHost.ClientRegistry.Unregistered -= cameraServiceEvent;
                    this.Environment.ManagementServiceHost.ClientRegistry.Unregistered -= managementServiceEvent;

                    Log.Log(this, AppLogEntryType.Information, () => "Closing Camera Service");

                    var cameraServiceClosed = new AutoResetEvent(false);
                    // Close can block, so it runs on a thread pool thread and Stop waits at most
                    // one second for it. The host is passed as state, so the worker closes the
                    // host that was current when it was queued. Only an open host is closed, and
                    // the event is set in every case.
                    ThreadPool.QueueUserWorkItem((state) => 
                    {
                        var host = state as CameraServiceHost;
                        if (host != null)
                        {
                            Log.Log(this, AppLogEntryType.Debug, () => "Current Camera Service State: " + host.State);
                        }

                        if (host != null && host.State == CommunicationState.Opened)
                            host.Close();

                        cameraServiceClosed.Set();
                    }, this.Environment.CameraServiceHost);

                    Log.Log(this, AppLogEntryType.Information, () => "Closing Management Service");

                    var managementServiceClosed = new AutoResetEvent(false);
                    ThreadPool.QueueUserWorkItem((state) => 
                    {
                        var host = state as ManagementServiceHost;
                        if (host != null)
                        {
                            Log.Log(this, AppLogEntryType.Debug, () => "Current Management Service State: " + host.State);
                        }

                        if (host != null && host.State == CommunicationState.Opened)
                            host.Close();

                        managementServiceClosed.Set();
                    }, this.Environment.ManagementServiceHost);

                    // A timeout only logs a warning. The close keeps running in the background
                    // while Stop continues.
                    if (cameraServiceClosed.WaitOne(1000))
                    {
                        Log.Log(this, AppLogEntryType.Information, () => "Camera Service Closed within 1s");
                    }
                    else
                    {
                        Log.Log(this, AppLogEntryType.Warning, () => "Camera Service Not Closed within 1s");
                    }

                    if (managementServiceClosed.WaitOne(1000))
                    {
                        Log.Log(this, AppLogEntryType.Information, () => "Management Service Closed within 1s");
                    }
                    else
                    {
                        Log.Log(this, AppLogEntryType.Warning, () => "Management Service Not Closed within 1s");
                    }

                    Log.Log(this, AppLogEntryType.Debug, () => "Stopping Camera Environment");
                    // Stopped only after the hosts are closing, so camera clients are already told
                    // to leave before the camera side shuts down.
                    this.Environment.CameraEnvironment.Stop();

                    Log.Log(this, AppLogEntryType.Information, () => "Disconnecting from Dental Unit");
                    // Disconnecting means clearing the address and turning simulation off. It is
                    // skipped when neither is active, so a second Stop after a fresh Start without
                    // a connection doesn't wait.
                    if (this.Environment.DentalUnitEnvironment.IpAddress != null || Environment.DentalUnitEnvironment.IsSimulationActive)
                    {
                        this.Environment.DentalUnitEnvironment.IpAddress = null;
                        this.Environment.DentalUnitEnvironment.IsSimulationActive = false;

                        var start = DateTime.Now;
                        var tcpIpClient = this.Environment.DentalUnitEnvironment.VideoControlClient.TcpIpClient;

                        // Polls every 100 ms for up to 2 seconds until the TCP client reports
                        // Disconnecting, so Stop returns once the disconnect has begun rather than
                        // when it finishes.
                        while (DateTime.Now - start < TimeSpan.FromSeconds(2))
                        {
                            if (tcpIpClient.ConnectionState == EndpointConnectionState.Disconnecting)
                                break;
                            Thread.Sleep(100);
                        }
                    }

                    Thread.Sleep(100);

                    Log.Log(this, AppLogEntryType.Information, () => "Server stopped");
                }
                catch (Exception ex)
                {
                    // Logged at information level and rethrown. IsShuttingDown stays set, so a
                    // later Stop returns at once and only Start clears the flag.
                    Log.Log(this, AppLogEntryType.Information, () => "Error stopping server. Reason: " + ex);
                    throw;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.Environment);
                }
            }
        }

        #endregion        

        #region IsDisposed

        /// <summary>
        /// Gets a value indicating whether the instance is disposed.
        /// </summary>
        public virtual Boolean IsDisposed
        {
            get;
            private set;
        }

        #endregion

        #region AssertNotDisposed(...)

        /// <summary>
        /// Asserts that the object is not disposed, optionally throwing an exception if it is.
        /// </summary>
        /// <param name="throwException">True to throw an exception if the object is disposed, false otherwise.</param>
        /// <returns>True if the object is not disposed, false otherwise.</returns>
        protected virtual Boolean AssertNotDisposed(Boolean throwException = true)
        {
            // With throwException false, callers get false instead of an ObjectDisposedException.
            // The exception message uses ToString, so it carries the configuration section name.
            Boolean notDisposed = !this.IsDisposed;

            if (!notDisposed)
            {
                if (throwException)
                {
                    throw new ObjectDisposedException(this.ToString());
                }
            }

            return notDisposed;
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Destructs the current instance releasing unmanaged resources.
        /// </summary>
        ~SivisionConnectServer()
        {
            // The finalizer path passes false, so Stop and the camera environment dispose are
            // skipped, and only the device change notifier is halted.
            this.Dispose(false);
        }

        #endregion

        #region Dispose()

        /// <summary>
        /// Releases managed and unmanaged resources held by the current instance.
        /// </summary>
        public void Dispose()
        {
            // Suppresses finalization before disposing, so the finalizer can't run Dispose(false)
            // a second time afterwards.
            if (!this.IsDisposed)
            {
                GC.SuppressFinalize(this);
                this.Dispose(true);
            }
        }

        #endregion

        #region Dispose(Boolean)

        /// <summary>
        /// Releases managed and unmanaged resources held by the current instance.
        /// </summary>
        /// <param name="disposing">True to release managed and unmanaged resources, false to ignore managed ones.</param>
        protected virtual void Dispose(Boolean disposing)
        {
            // Checks the flag once without the lock and again with it, so concurrent Dispose calls
            // run the body only once. The lock here is on this object, not on the environment that
            // Start and Stop lock.
            if (this.IsDisposed)
            {
                return;
            }

            bool lockTaken = false;

            try
            {
                Monitor.Enter(this, ref lockTaken);

                if (this.IsDisposed)
                {
                    return;
                }

                try
                {
                    if (disposing)
                    {
                        // IsDisposed is still false at this point, so Stop's AssertNotDisposed
                        // passes. The server is stopped before the camera environment is disposed.
                        this.Stop();

                        if (this.Environment != null && this.Environment.CameraEnvironment != null)
                        {
                            this.Environment.CameraEnvironment.Dispose();
                        }                        
                    }
                    
                    // Runs on both the dispose and the finalizer paths. If Stop throws, this line
                    // is skipped, but the finally block still marks the instance disposed.
                    DeviceChangeNotifier.Halt();
                }
                finally
                {
                    // Mark the object as disposed.
                    this.IsDisposed = true;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        #endregion

        #region ToString()

        public override string ToString()
        {
            // Can be null only if the settings default was null too. The value is also used as the
            // ObjectDisposedException message.
            return this.ServerConfigurationSectionName;
        }

        #endregion

        #endregion
    }
}
