/*
 * Connects to the camera service over a WCF duplex channel, using client settings loaded once and
 * shared by every instance. The constructor passes the reconnect intervals to the base class and
 * takes its port from those settings. The two overrides supply the callback handler and the
 * channel factories, and every factory shares one InstanceContext around that handler.
 */
using Evvovik.SivisionConnect.Camera;
using Evvovik.SivisionConnect.Client.Configuration;
using Evvovik.SivisionConnect.Configuration;
using System.ServiceModel;

namespace Evvovik.SivisionConnect.Client.Camera
{
	/// <summary>
	/// WCF:SivisionConnect: client for camera service.
	/// </summary>
	public class SivisionConnectCameraClient : SivisionConnectClientBase<ISivisionConnectCameraService, ISivisionConnectCameraServiceCallbackHandler>
	{
		private static readonly ClientConfigurationSection DefaultClientConfiguration = ClientConfigurationSection.Load();

		#region Ctor
		/// <summary>
		/// Initializes a new instance of the <see cref="SivisionConnectCameraClient"/> class.
		/// </summary>
		public SivisionConnectCameraClient()
			: base(DefaultClientConfiguration.DefaultReconnectInterval, DefaultClientConfiguration.MaxReconnectInterval)
		{
			this.PortNumber = DefaultClientConfiguration.CameraService.PortNumber;
		}
		#endregion
		#region SivisionConnectClientBase<ISivisionConnectCameraService,ISivisionConnectCameraServiceCallback>
		/// <summary>
		/// Creates the service channel factory.
		/// </summary>
		/// <returns>Returns a new instance of <see cref="ChannelFactory{TChannel}"/> with <see cref="ISivisionConnectCameraService"/> as the service type.</returns>
		protected override ChannelFactory<ISivisionConnectCameraService> CreateServiceChannelFactory(int? portNumber, out int? effectivePortNumber)
		{
			// Created on the first call only, so every later factory reuses the same context and
			// callbacks keep reaching the same handler.
			if (this.InstanceContext == null)
				this.InstanceContext = new InstanceContext(this.ServiceCallback);

			var config = DefaultClientConfiguration;
			if (config.CameraService.UseBuiltInServiceEndpoint)
			{
				// The first non-null value wins: the given port, then an alternate port for the
				// camera service name, then the default port plus one. For example, with no port
				// given, no alternate and a default of 8000, the address uses 8001.
				effectivePortNumber = portNumber ?? WcfConfiguration.Instance.GetAlternatePortNumber(
					WcfConfiguration.Instance.DefaultCameraServiceName,
					DefaultClientConfiguration.CameraService.PortNumber) ??
					WcfConfiguration.Instance.DefaultPortNumber + 1;
				return new DuplexChannelFactory<ISivisionConnectCameraService>(
					this.InstanceContext,
					WcfConfiguration.Instance.DefaultBinding,
					WcfConfiguration.Instance.GetEndpointAddress(effectivePortNumber.Value, WcfConfiguration.Instance.DefaultCameraServiceName));
			}
			else
			{
				// The named endpoint configuration carries its own address, so the given port,
				// which may be null, is only reported back.
				effectivePortNumber = portNumber;
				return new DuplexChannelFactory<ISivisionConnectCameraService>(
					this.InstanceContext,
					config.CameraService.CustomEndpointConfigurationName);
			}
		}

		/// <summary>
		/// Creates the service callback.
		/// </summary>
		/// <returns>SivisionConnectServiceCallbackHandlerBase.</returns>
		protected override SivisionConnectServiceCallbackHandlerBase CreateServiceCallback()
		{
			// The handler is given this client, which it passes as sender when it raises its
			// events.
			return new SivisionConnectServiceCameraServiceCallbackHandler(this);
		}
		#endregion
	}
}
