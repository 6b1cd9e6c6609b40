namespace Evvovik.SivisionConnect.Client
{
	/// <summary>
	/// Describes the state of the connection to the :SivisionConnect: service.
	/// </summary>
	public enum ClientState
	{
		/// <summary>
		/// Indicates that the connection to the :SivisionConnect: service is disconnected.
		/// </summary>
		Disconnected,

		/// <summary>
		/// Indicates that the connection to the <see cref="SivisionConnectClientBase{ServiceContract,CallbackContract}"/> is currently being established.
		/// </summary>
		Connecting,

		/// <summary>
		/// Indicates that the connection to the :SivisionConnect: service is established.
		/// </summary>
		Connected,

		/// <summary>
		/// Indicates that the connection to the :SivisionConnect: service is currently being closed.
		/// </summary>
		Disconnecting
	}
}
