using System;
using System.ServiceModel;

namespace Evvovik.SivisionConnect.Management
{
	/// <summary>
	/// SivisionConnect management service interface.
	/// </summary>
	[ServiceContract(Namespace = "http://sivisionconnect.example/management", SessionMode = SessionMode.Required, CallbackContract = typeof(ISivisionConnectManagementServiceCallback))]
	public interface ISivisionConnectManagementService : ISivisionConnectServiceBase
	{
		/// <summary>
		/// Gets information about the host
		/// </summary>
		[OperationContract(IsInitiating = false, IsTerminating = false)]
		About GetAbout();
		
		/// <summary>
		/// Gets the server connection state.
		/// </summary>
		[OperationContract(IsInitiating = false, IsTerminating = false)]
		ServerConnectionState GetServerConnectionState();

		/// <summary>
		/// Gets a list of all camera service clients.
		/// </summary>
		[OperationContract(IsInitiating = false, IsTerminating = false)]
		ClientKey[] GetCameraClients();

		/// <summary>
		/// Gets information about a camera service device.
		/// </summary>
		[OperationContract]
		DeviceInformation[] GetDeviceInformation(Guid[] deviceId);
		
        /// <summary>
        /// If a device is currently in bootloader, then this call will restart it. If no device is connected then exception is thrown
        /// </summary>
        /// <param name="deviceId">The id obtained by the <code>GetDeviceInformation</code> method</param>
        [OperationContract]
        void ActivateBootLoader(Guid deviceId);

		/// <summary>
		/// Gets the current and the pending server configurations.
		/// </summary>
		[OperationContract(IsInitiating = false, IsTerminating = false)]
		Configuration GetConfiguration();

		/// <summary>
		/// Sets the server configuration.
		/// </summary>
		[OperationContract(IsInitiating = false, IsTerminating = false)]
		Configuration SetConfiguration(Configuration configuration);
		
		/// <summary>
		/// Connects or disconnects the camera simulator to the specified port.
		/// </summary>
		[OperationContract(IsInitiating = false, IsTerminating = false)]
		void ConnectCameraSimulator(bool connect, ushort port);
	}
}
