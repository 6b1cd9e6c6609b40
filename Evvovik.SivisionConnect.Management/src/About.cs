using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Evvovik.SivisionConnect.Management
{
	using Version = System.Version;
	/// <summary>
	/// Holds information about the server.
	/// </summary>
	[DataContract(Namespace = "http://sivisionconnect.example/management")]
	public class About : IExtensibleDataObject
	{
		/// <summary>
		/// Get or sets the SivisionConnect server version.
		/// </summary>
		[DataMember]
		public Version ServerVersion
		{
			// Stays null when the sender omits it. ExtensionData below keeps members this contract
			// does not know, so they survive a round trip.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the SivisionConnect host version.
		/// </summary>
		[DataMember]
		public Version HostVersion
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the SivisionConnect Release Notes.
		/// </summary>
		[DataMember]
		public string[] ReleaseNotes
		{
			// Both arrays stay null, not empty, when the sender omits them.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the list of redistributable and optional components.
		/// </summary>
		[DataMember]
		public string[] ActivatedLibraries
		{
			get;
			set;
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
