/*
 * Keeps the dental unit IP address in step between the management service and the rest of the
 * application, through the EventAggregator. On connect, and whenever the service reports a
 * configuration change, the configuration is cached and its IP is published as a SivisionConnect
 * IP change event. An IpAddressRequestedEvent republishes the cached value. In the other
 * direction, the dental unit control's IP change event writes the new address into the cached
 * configuration and sends it back to the service. Handlers are registered in the constructor, but
 * nothing reaches the service until Connect is called.
 */
using System;
using System.Threading;
using Evvovik.Api.Common.V1.CoreServices;
using Evvovik.Shared.DentalUnitControl;
using Evvovik.Shared.SivisionConnect;
using Evvovik.Shared.Tools;
using Evvovik.SivisionConnect.Client;
using Evvovik.SivisionConnect.Client.Management;
using Evvovik.SivisionConnect.Management;
using Evvovik.SivisionConnect.Resources;

namespace Evvovik.SivisionConnect
{
    public class ManagementClient
    {
        private readonly EventAggregator _eventAggregator;
        private readonly SivisionConnectManagementClient _managementClient;
        private readonly ILogger _logger;

        /// <summary>
        /// Last configuration read from or reported by the service; null until the first Connected
        /// callback or configuration change.
        /// </summary>
        private Management.Configuration _serverConfiguration;
        public ManagementClient(ILoggerFactory loggerFactory, EventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            // Two event types share the name DentalUnitIpAddressChangedEvent: the
            // DentalUnitControl one is consumed here, and the SivisionConnect one is what this
            // class raises.
            eventAggregator.RegisterFor<Shared.DentalUnitControl.DentalUnitIpAddressChangedEvent>(DentalUnitIpAddressChanged);
            eventAggregator.RegisterFor<IpAddressRequestedEvent>(IpAddressRequested);

            // A fresh Guid per instance, so each client registers under a new key.
            var mgmtClient = new SivisionConnectManagementClient {ClientKey = new ClientKey(Guid.NewGuid(), "OWS app")};
            mgmtClient.Connected += ManagementClientConnected;
            mgmtClient.Disconnected += ManagementClientDisconnected;
            mgmtClient.Callback.ConfigurationChanged += OnConfigurationChanged;
            _managementClient = mgmtClient;
            _logger = loggerFactory.GetLogger("SivisionConnect");
        }

        private void DentalUnitIpAddressChanged(Shared.DentalUnitControl.DentalUnitIpAddressChangedEvent payload)
        {
            try
            {
                // Writes the new address into the cached configuration and sends the whole
                // configuration. If none has been received yet, this throws and the failure is
                // only logged.
                Management.Configuration configuration = _serverConfiguration;
                configuration.DentalUnitIpAddress = payload.DentalUnitIpAddress.ToString();
                _managementClient.Synchronized(service => service.SetConfiguration(configuration), false);
            }
            catch (Exception ex)
            {
                _logger.Error("Error changing IP address: ", ex);
                return;
            }
        }
                        
        public void Connect()
        {
            // On failure, nothing is logged if the client ended up connected anyway. A Connecting
            // state is logged as a reconnect at Info level, and any other state at Error.
            ThreadPool.QueueUserWorkItem(state =>
                                             {
                                                 try
                                                 {
                                                     _managementClient.Connect(true);
                                                 }
                                                 catch (Exception ex)
                                                 {
                                                     if (_managementClient.State != ClientState.Connected)
                                                     {
                                                         bool isReconnecting = _managementClient.State ==
                                                                               ClientState.Connecting;
                                                         if (isReconnecting)
                                                         {
                                                             _logger.Info("ManagementClient.Connect() - reconnect");
                                                         }
                                                         else
                                                         {
                                                             _logger.Error("Error connecting camera client: ", ex);
                                                         }
                                                     }
                                                 }
                                             }
                );
        }

        #region Event handling

        private void ManagementClientConnected(object sender, EventArgs e)
        {
            // Events from any sender other than a management client are ignored.
            var client = sender as SivisionConnectManagementClient;

            if (client == null)
                return;

            _logger.Debug("Connected. Port Number: " + client.PortNumber);
            // The configuration is cached before the IP is published, so an
            // IpAddressRequestedEvent handled afterwards sees the same value.
            Management.Configuration configuration = client.Synchronized(service => service.GetConfiguration(), false);
            _serverConfiguration = configuration;
            PublishIPChangeEvent(configuration.DentalUnitIpAddress);
        }

        private void ManagementClientDisconnected(object sender, DisconnectedEventArgs e)
        {
            _logger.Debug("Disconnected. IsReconnecting=" + e.IsReconnecting);
        }

        private void OnConfigurationChanged(object sender, ConfigurationChangedEventArgs configurationChangedEventArgs)
        {
            // Replaces the cache with the pushed configuration and republishes its IP, whether or
            // not the address actually changed.
            _serverConfiguration = configurationChangedEventArgs.Configuration;
            PublishIPChangeEvent(configurationChangedEventArgs.Configuration.DentalUnitIpAddress);
        }

        private void PublishIPChangeEvent(string ipAddress)
        {
            _eventAggregator.RaiseEvent(new Shared.SivisionConnect.DentalUnitIpAddressChangedEvent(ipAddress));
        }

        private void IpAddressRequested(object payload)
        {
            // Before any configuration has arrived, the request cannot be answered and is only
            // logged.
            if (_serverConfiguration != null)
            {
                PublishIPChangeEvent(_serverConfiguration.DentalUnitIpAddress);
            }
            else
            {
                _logger.Error("Could not publish current IP address. SivisionConnect Configuration = null.");                
            }            
        }

        #endregion
    }
}
