using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Evvovik.SivisionConnect.Management
{
	/// <summary>
	/// To be used with the <see cref="ISivisionConnectManagementServiceCallback.ConfigurationChanged"/> event.
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "http://sivisionconnect.example/management")]
	public class ConfigurationChangedEventArgs : EventArgs, IExtensibleDataObject
	{
		/// <summary>
		/// Constructor for code.
		/// </summary>
		public ConfigurationChangedEventArgs(Configuration configuration)
		{
			// The reference is stored as given, without a copy. Null is accepted, and ToString
			// then prints "Configuration=" with nothing after it.
			Configuration = configuration;
		}

		/// <summary>
		/// Gets the new configuration.
		/// </summary>
		[DataMember]
		public Configuration Configuration { get; protected set; }

		/// <summary>
		/// Returns a textific representation of this. Mainly for debugging.
		/// </summary>
		public override string ToString()
		{
			// The string relies on Configuration.ToString, so it contains the whole configuration
			// as XML.
			return "Configuration=" + Configuration;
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
