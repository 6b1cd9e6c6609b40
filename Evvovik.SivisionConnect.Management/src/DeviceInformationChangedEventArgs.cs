using System;
using System.Text;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Evvovik.SivisionConnect.Management
{
	/// <summary>
	/// To be used with the <see cref="ISivisionConnectManagementServiceCallback.DeviceInformationChanged"/> event.
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "http://sivisionconnect.example/management")]
	public class DeviceInformationChangedEventArgs : EventArgs, IExtensibleDataObject
	{
		/// <summary>
		/// Constructor for code.
		/// </summary>
		public DeviceInformationChangedEventArgs(params Guid[] deviceIds)
		{
			// With params, callers can pass ids one by one. Calling with none stores an empty
			// array. Passing null explicitly stores null, and ToString then throws.
			DeviceIds = deviceIds;
		}

		/// <summary>
		/// Gets the changed device guid array.
		/// </summary>
		[DataMember]
		public Guid[] DeviceIds { get; protected set; }

		/// <summary>
		/// Returns a textific representation of this. Mainly for debugging.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("(");
			foreach (Guid deviceId in DeviceIds)
			{
				// The buffer already holds "(", so a length above 1 means an id is present. Two
				// ids print as "(id1, id2)".
				if (sb.Length > 1)
					sb.Append(", ");
				sb.Append(deviceId);
			}
			sb.Append(")");
			return sb.ToString();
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
