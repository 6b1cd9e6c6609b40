using System;
using System.Text;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using Evvovik.SivisionConnect.Camera;

namespace Evvovik.SivisionConnect.Management
{
	/// <summary>
	/// Holds all camera device states.
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "http://sivisionconnect.example/management")]
	public class DeviceInformation : IExtensibleDataObject
	{
		/// <summary>
		/// Gets or sets the device key information.
		/// </summary>
		[DataMember]
		public DeviceKey DeviceKey
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the preferred client key.
		/// </summary>
		[DataMember]
		public ClientKey PreferredClientKey
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the mount queue.
		/// </summary>
		[DataMember]
		public ClientKey[] MountQueue
		{
			// Holds ClientKey values in queue order, as ToString prints them.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the device connect state.
		/// </summary>
		/// <seealso cref="InUse"/>
		[DataMember]
		public Boolean IsConnected
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the device in-use state.
		/// </summary>
		/// <seealso cref="IsConnected"/>
		[DataMember]
		public bool? InUse
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets if a device is configured in an active device holder.
		/// Inserting a new device or removing a device from it's device holder changes
		/// this property to false until the holder is not queried again.
		/// </summary>
		[DataMember]
		public bool? ConfiguredInActiveDeviceHolder
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the device operation state.
		/// </summary>
		[DataMember]
		public OperationState? OperationState
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the device attributes.
		/// </summary>
		[DataMember]
		public DeviceAttributes Attributes
		{
			get;
			set;
		}

		/// <summary>
		/// Returns a textific representation of this object form debugging.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// A null MountQueue is treated as empty. An empty array prints as
			// "MountQueue=()".
			foreach (ClientKey key in MountQueue ?? new ClientKey[0])
			{
				// The separator goes only before the second and later keys, giving "a, b".
				if (sb.Length > 0)
					sb.Append(", ");
				sb.Append(key);
			}
			// Attributes, OperationState and the state flags are not included in this text.
			return "DeviceKey=" + DeviceKey + ", PreferredClientKey=" + PreferredClientKey + ", MountQueue=(" + sb + ")";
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
