using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Evvovik.SivisionConnect.Management
{
	/// <summary>
	/// To be used with the <see cref="ISivisionConnectManagementServiceCallback.ServerConnectionStateChanged"/> event.
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "http://sivisionconnect.example/management")]
	public class ServerConnectionStateChangedEventArgs : EventArgs, IExtensibleDataObject
	{
		/// <summary>
		/// Constructor for code.
		/// </summary>
		public ServerConnectionStateChangedEventArgs(ServerConnectionState connectionState)
		{
			// The reference is stored as given. Null is accepted, and ToString then prints
			// "ConnectionState=" alone.
			ConnectionState = connectionState;
		}

		/// <summary>
		/// Gets the server connection state.
		/// </summary>
		[DataMember]
		public ServerConnectionState ConnectionState { get; protected set; }

		/// <summary>
		/// Returns a textific representation of this. Mainly for debugging.
		/// </summary>
		public override string ToString()
		{
			// Relies on ServerConnectionState.ToString for both flags.
			return "ConnectionState=" + ConnectionState;
		}

		/// <summary>
		/// Gets or sets <see cref="ExtensionData"/>.
		/// </summary>
		[Browsable(false)]
		public ExtensionDataObject ExtensionData
		{
			get;
			set;
		}
	}
}
