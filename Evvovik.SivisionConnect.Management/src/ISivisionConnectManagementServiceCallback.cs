using System;
using System.ServiceModel;

using Evvovik.SivisionConnect.Camera;

namespace Evvovik.SivisionConnect.Management
{
	/// <summary>
	/// Implement this interface and add a reference to <see cref="ISivisionConnectManagementService"/> in order to receive server callbacks.
	/// </summary>
	[ServiceContract(Namespace = "http://sivisionconnect.example/camera")]
	public interface ISivisionConnectManagementServiceCallback : ISivisionConnectServiceBaseCallback
	{
		/// <summary>
		/// Indicates that the server configuration has changed.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void ConfigurationChanged(ConfigurationChangedEventArgs e);

		/// <summary>
		/// Indicates that the server connection state has changed.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void ServerConnectionStateChanged(ServerConnectionStateChangedEventArgs e);

		/// <summary>
		/// Indicates that the clients have changed by a new client has connected or an existing client has disconnected.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void CameraClientsChanged(EventArgs e);

		/// <summary>
		/// Indicates that a device is mounted or displaced
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void MountStateChanged(MountStateChangedEventArgs e);

		/// <summary>
		/// Indicates that one or more device informations have changed.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void DeviceInformationChanged(DeviceInformationChangedEventArgs e);
	}

	/// <summary>
	/// Implement this interface to receive server callback events via client side handler.
	/// </summary>
	/// <seealso cref="ISivisionConnectManagementServiceCallback"/>
	/// <seealso cref="ISivisionConnectServiceBase.CreateProxy(ISivisionConnectServiceBaseCallbackHandler)"/>
	public interface ISivisionConnectManagementServiceCallbackHandler : ISivisionConnectServiceBaseCallbackHandler
	{
		/// <seealso cref="ISivisionConnectManagementServiceCallback.ConfigurationChanged"/>
		event EventHandler<ConfigurationChangedEventArgs> ConfigurationChanged;
		/// <seealso cref="ISivisionConnectManagementServiceCallback.ServerConnectionStateChanged"/>
		event EventHandler<ServerConnectionStateChangedEventArgs> ServerConnectionStateChanged;
		/// <seealso cref="ISivisionConnectManagementServiceCallback.CameraClientsChanged"/>
		event EventHandler<EventArgs> CameraClientsChanged;
		/// <seealso cref="ISivisionConnectManagementServiceCallback.MountStateChanged"/>
		event EventHandler<MountStateChangedEventArgs> MountStateChanged;
		/// <seealso cref="ISivisionConnectManagementServiceCallback.DeviceInformationChanged"/>
		event EventHandler<DeviceInformationChangedEventArgs> DeviceInformationChanged;

	}
}
