using System.Xml;
using System.Text;
using System.Runtime.Serialization;

namespace Evvovik.SivisionConnect.Management
{
	/// <summary>
	/// Holds the immutable current configuration of the host service.
	/// </summary>
	[DataContract(Namespace = "http://sivisionconnect.example/management")]
	public class CurrentConfiguration
	{
		/// <summary>
		/// Constructor to support XML serialization.
		/// </summary>
		public CurrentConfiguration()
		{
		}

		/// <summary>
		/// Constructor for code.
		/// </summary>
		public CurrentConfiguration(string currentDentalUnitIpAddress, int? currentManagementServicePortNumber, int? currentCameraServicePortNumber, LogLevel currentLogLevel)
		{
			// The two port parameters have the same type and come in management, camera order, so
			// swapping them still compiles.
			_currentDentalUnitIpAddress = currentDentalUnitIpAddress;
			_currentCameraServicePortNumber = currentCameraServicePortNumber;
			_currentManagementServicePortNumber = currentManagementServicePortNumber;
			_currentLogLevel = currentLogLevel;
		}

		/// <summary>
		/// Gets the current management service port number.
		/// </summary>
		/// <seealso cref="Configuration.ManagementServicePortNumber"/>
		[LocalizableDisplayName("ManagementServicePortCurrentDisplayName", typeof(Evvovik.SivisionConnect.Properties.Configuration))]
		[LocalizableDescription("ManagementServicePortCurrentDescription", typeof(Evvovik.SivisionConnect.Properties.Configuration))]
		[LocalizableCategory("ManagementCategory", typeof(Evvovik.SivisionConnect.Properties.Configuration))]
		public int? CurrentManagementServicePortNumber
		{
			// None of the Current* properties has a setter. Values come only from this constructor
			// or from deserialization into the private fields below.
			get { return _currentManagementServicePortNumber; }
		}

		/// <summary>
		/// Gets the current camera service port number.
		/// </summary>
		/// <seealso cref="Configuration.CameraServicePortNumber"/>
		[LocalizableDisplayName("CameraServicePortCurrentDisplayName", typeof(Evvovik.SivisionConnect.Properties.Configuration))]
		[LocalizableDescription("CameraServicePortCurrentDescription", typeof(Evvovik.SivisionConnect.Properties.Configuration))]
		[LocalizableCategory("CameraCategory", typeof(Evvovik.SivisionConnect.Properties.Configuration))]
		public int? CurrentCameraServicePortNumber
		{
			get { return _currentCameraServicePortNumber; }
		}

		/// <summary>
		/// Gets the current ip address of the dental unit.
		/// </summary>
		/// <seealso cref="Configuration.DentalUnitIpAddress"/>
		[LocalizableDisplayName("DentalUnitIpAddressCurrentDisplayName", typeof(Evvovik.SivisionConnect.Properties.Configuration))]
		[LocalizableDescription("DentalUnitIpAddressCurrentDescription", typeof(Evvovik.SivisionConnect.Properties.Configuration))]
		[LocalizableCategory("DentalUnitCategory", typeof(Evvovik.SivisionConnect.Properties.Configuration))]
		public string CurrentDentalUnitIpAddress
		{
			get { return _currentDentalUnitIpAddress; }
		}

		/// <summary>
		/// Gets the current log level.
		/// </summary>
		/// <seealso cref="Configuration.LogLevel"/>
		[LocalizableDisplayName("ServerCurrentLogLevelDisplayName", typeof(Evvovik.SivisionConnect.Properties.Configuration))]
		[LocalizableDescription("ServerCurrentLogLevelDescription", typeof(Evvovik.SivisionConnect.Properties.Configuration))]
		[LocalizableCategory("ServerCategory", typeof(Evvovik.SivisionConnect.Properties.Configuration))]
		public LogLevel CurrentLogLevel
		{
			get { return _currentLogLevel; }
		}

		/// <summary>
		/// Returns a textific representation of this. Mainly for debugging.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// GetType() serializes the runtime type, so a derived instance writes its own members
			// as well as these.
			DataContractSerializer serializer = new DataContractSerializer(GetType());
			// The writer must be disposed before sb is read so that buffered output is flushed.
			// OmitXmlDeclaration makes the text start at the root element.
			using (XmlWriter xw = XmlWriter.Create(sb, new XmlWriterSettings() { OmitXmlDeclaration = true }))
				serializer.WriteObject(xw, this);
			return sb.ToString();
		}

		/// <summary>
		/// The private fields carry the data members, which keeps the properties read-only. Each
		/// Name matches its public property, so renaming a Name changes the wire format.
		/// </summary>
		[DataMember(Name="CurrentManagementServicePortNumber")]
		private int? _currentManagementServicePortNumber;
		[DataMember(Name="CurrentCameraServicePortNumber")]
		private int? _currentCameraServicePortNumber;
		[DataMember(Name="CurrentDentalUnitIpAddress")]
		private string _currentDentalUnitIpAddress;
		[DataMember(Name="CurrentLogLevel")]
		private LogLevel _currentLogLevel;
	}
}
