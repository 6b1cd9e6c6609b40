using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Evvovik.SivisionConnect.Management
{
	/// <summary>
	/// Holds <see cref="ISivisionConnectManagementService"/> connection states.
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "http://sivisionconnect.example/management")]
	public class ServerConnectionState : IExtensibleDataObject
	{
		/// <summary>
		/// Constructor for code.
		/// </summary>
		public ServerConnectionState(bool isDentalUnitConnected, bool isCameraServiceAvailable)
		{
			// Apart from deserialization, this constructor is the only way to set the two flags,
			// so an instance does not change afterwards.
			_IsDentalUnitConnected = isDentalUnitConnected;
			_IsCameraServiceAvailable = isCameraServiceAvailable;
		}

		/// <summary>
		/// Gets the connection state of the dental unit.
		/// </summary>
		public bool IsDentalUnitConnected
		{
			get { return _IsDentalUnitConnected; }
		}

		/// <summary>
		/// Gets whether the camera service is started and available.
		/// </summary>
		public bool IsCameraServiceAvailable
		{
			get { return _IsCameraServiceAvailable; }
		}

		/// <summary>
		/// Returns a textific representation of this. Mainly for debugging.
		/// </summary>
		public override string ToString()
		{
			return "IsDentalUnitConnected=" + IsDentalUnitConnected + ", IsCameraServiceAvailable=" + IsCameraServiceAvailable;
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

		/// <summary>
		/// The data members are the private fields, named like the properties, so the properties
		/// need no setters. Renaming a Name changes the wire format.
		/// </summary>
		[DataMember(Name = "IsDentalUnitConnected")]
		private bool _IsDentalUnitConnected;
		[DataMember(Name = "IsCameraServiceAvailable")]
		private bool _IsCameraServiceAvailable;
	}
}
