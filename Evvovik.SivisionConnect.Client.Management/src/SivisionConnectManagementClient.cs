namespace Evvovik.SivisionConnect.Client.Management
{
	using System.ServiceModel;
	using Evvovik.SivisionConnect.Configuration;
	using Evvovik.SivisionConnect.Client.Configuration;
	using Evvovik.SivisionConnect.Management;

	/// <summary>
	/// Client for <see cref="ISivisionConnectManagementService"/>
	/// </summary>
	public class SivisionConnectManagementClient : SivisionConnectClientBase<ISivisionConnectManagementService, ISivisionConnectManagementServiceCallbackHandler>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SivisionConnectManagementClient" /> class.
		/// </summary>
		public SivisionConnectManagementClient()
			: base(DefaultClientConfiguration.DefaultReconnectInterval, DefaultClientConfiguration.MaxReconnectInterval)
		{
			this.PortNumber = DefaultClientConfiguration.ManagementService.PortNumber;
		}

		/// <summary>
		/// Creates the service channel factory.
		/// </summary>
		/// <param name="portNumber">The initial port number to use for connection.</param>
		/// <param name="effectivePortNumber">when the portNumber couldn't be assigned the effective port number that was used</param>
		protected override ChannelFactory<ISivisionConnectManagementService> CreateServiceChannelFactory(int? portNumber, out int? effectivePortNumber)
		{
			// One InstanceContext is created lazily and reused, so every channel factory made on
			// reconnect delivers callbacks to the same ServiceCallback.
			if (this.InstanceContext == null)
			{
				this.InstanceContext = new InstanceContext(this.ServiceCallback);
			}

			var clientConfiguration = DefaultClientConfiguration;

			var serviceConfig = clientConfiguration.ManagementService;

			if (serviceConfig.UseBuiltInServiceEndpoint)
			{
				// Port precedence: the explicit portNumber, then the alternate port found for the
				// management service name, then the binding's default port.
				effectivePortNumber = portNumber
					?? WcfConfiguration.Instance.GetAlternatePortNumber(WcfConfiguration.Instance.DefaultManagementServiceName, DefaultClientConfiguration.ManagementService.PortNumber)
					?? WcfConfiguration.Instance.DefaultPortNumber;
				return new DuplexChannelFactory<ISivisionConnectManagementService>(this.InstanceContext,
					WcfConfiguration.Instance.DefaultBinding,
					WcfConfiguration.Instance.GetEndpointAddress(effectivePortNumber.Value, WcfConfiguration.Instance.DefaultManagementServiceName)
					);
			}
			else
			{
				// With a named endpoint configuration the address comes from that configuration,
				// so portNumber is only echoed back and may stay null.
				effectivePortNumber = portNumber;
				return new DuplexChannelFactory<ISivisionConnectManagementService>(this.InstanceContext, serviceConfig.CustomEndpointConfigurationName);
			}
		}

		/// <summary>
		/// Creates the service callback.
		/// </summary>
		protected override Evvovik.SivisionConnect.Client.SivisionConnectServiceCallbackHandlerBase CreateServiceCallback()
		{
			return new SivisionConnectManagementServiceCallbackHandler(this);
		}

		

		/// <summary>
		/// Loaded once per process when the type is initialised; later changes to the configuration
		/// file are not seen by new clients.
		/// </summary>
		private static readonly ClientConfigurationSection DefaultClientConfiguration = ClientConfigurationSection.Load();
	}
}
