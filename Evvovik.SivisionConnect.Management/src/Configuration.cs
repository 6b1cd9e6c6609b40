using System;
using System.Xml;
using System.Text;
using System.Configuration;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using Evvovik.SivisionConnect.Configuration;
using Evvovik.DentalUnitControl.CanoIP.Configuration;

namespace Evvovik.SivisionConnect.Management
{
	/// <summary>
	/// Holds the mutable configuration of the host service.
	/// </summary>
	[DataContract(Namespace = "http://sivisionconnect.example/management")]
	public class Configuration : CurrentConfiguration, INotifyPropertyChanged, IExtensibleDataObject
	{
		/// <summary>
		/// Constructor to support XML serialization.
		/// </summary>
		public Configuration()
		{
		}

		/// <summary>
		/// Constructor for code.
		/// </summary>
		public Configuration(string currentDentalUnitIpAddress, int? currentManagementServicePortNumber, int? currentCameraServicePortNumber, LogLevel currentLogLevel) :
			base(currentDentalUnitIpAddress, currentManagementServicePortNumber, currentCameraServicePortNumber, currentLogLevel)
		{
		}

		/// <summary>
		/// Gets or sets the management service port number. Changes to this property have no immediate effect and will only apply after a server restart.
		/// </summary>
		/// <seealso cref="CurrentManagementServicePortNumber"/>
		[DataMember]
		[DefaultValue(53248)]
		[LocalizableDisplayName("ManagementServicePortDisplayName", typeof(Evvovik.SivisionConnect.Properties.Configuration))]
		[LocalizableDescription("ManagementServicePortDescription", typeof(Evvovik.SivisionConnect.Properties.Configuration))]
		[LocalizableCategory("ManagementCategory", typeof(Evvovik.SivisionConnect.Properties.Configuration))]
		public int? ManagementServicePortNumber
		{
			get { return _ManagementServicePortNumber; }
			set
			{
				// Assigning the current value does nothing: no validation and no PropertyChanged.
				if (value != _ManagementServicePortNumber)
				{
					// Create a new property validator
					if (value != null)
						new IntegerValidator(49152, 65535).Validate(value);

					// Check for conflicting with camera service port
					if (value == CameraServicePortNumber)
						throw new ArgumentException("Port number already assigned to camera service");

					// All checks run before this write, so a rejected value leaves the old port
					// and raises no event. The field is written before notifying, so handlers read
					// the new value.
					_ManagementServicePortNumber = value;
					OnPropertyChanged("ManagementServicePortNumber");
				}
			}
		}
		/// <summary>
		/// [DefaultValue] only describes a default for designers. A new instance starts with null
		/// here, not 53248. The same holds for the camera port and the unit address.
		/// </summary>
		int? _ManagementServicePortNumber = null;

		/// <summary>
		/// Gets or sets the camera service port number. Changes to this property have no immediate effect and will only apply after a server restart.
		/// </summary>
		/// <seealso cref="CurrentCameraServicePortNumber"/>
		[DataMember]
		[DefaultValue(53249)]
		[LocalizableDisplayName("CameraServicePortDisplayName", typeof(Evvovik.SivisionConnect.Properties.Configuration))]
		[LocalizableDescription("CameraServicePortDescription", typeof(Evvovik.SivisionConnect.Properties.Configuration))]
		[LocalizableCategory("CameraCategory", typeof(Evvovik.SivisionConnect.Properties.Configuration))]
		public int? CameraServicePortNumber
		{
			get { return _CameraServicePortNumber; }
			set
			{
				// Null skips the 49152 to 65535 range check. A value equal to the management port
				// is rejected before anything is stored.
				if (value != _CameraServicePortNumber)
				{
					// Create a new property validator
					if (value != null)
						new IntegerValidator(49152, 65535).Validate(value);

					// Check for conflicting with management service port
					if (value == ManagementServicePortNumber)
						throw new ArgumentException("Port number already assigned to management service");

					_CameraServicePortNumber = value;
					OnPropertyChanged("CameraServicePortNumber");
				}
			}
		}
		int? _CameraServicePortNumber = null;

		/// <summary>
		/// Gets or sets the ip address of the dental unit. Changes to this property are immediately reflected by the server.
		/// </summary>
		/// <seealso cref="CurrentDentalUnitIpAddress"/>
		[DataMember]
		[DefaultValue("192.168.50.50")]
		[LocalizableDisplayName("DentalUnitIpAddressDisplayName", typeof(Evvovik.SivisionConnect.Properties.Configuration))]
		[LocalizableDescription("DentalUnitIpAddressDescription", typeof(Evvovik.SivisionConnect.Properties.Configuration))]
		[LocalizableCategory("DentalUnitCategory", typeof(Evvovik.SivisionConnect.Properties.Configuration))]
		public string DentalUnitIpAddress
		{
			get { return _DentalUnitIpAddress; }
			set
			{
				// Null skips validation and is stored as given.
				if (value != _DentalUnitIpAddress)
				{
					// Create a new property validator
					if (value != null)
						new IpAddressValidator().Validate(value);

					_DentalUnitIpAddress = value;
					OnPropertyChanged("DentalUnitIpAddress");
				}
			}
		}
		string _DentalUnitIpAddress;

		/// <summary>
		/// Gets or sets the preferred client for all camera devices. Changes to this property are immediately reflected by the server.
		/// </summary>
		/// <seealso cref="CurrentCameraServicePortNumber"/>
		[DataMember]
		[DefaultValue(typeof(IdName), "Empty")]
		[Category("Camera")]
		[Browsable(false)]
		[Description("The preferred client for all camera devices. A change to this property is immediately reflected by the server. E.g. ({D76F957C-CE33-4950-883B-722B0C0F4EB6}, My Video Application)")]
		public virtual IdName PreferredCameraClient
		{
			get { return _PreferredCameraClient; }
			set
			{
				// Unlike the port and address setters, this value is not validated.
				if (value != _PreferredCameraClient)
				{
					_PreferredCameraClient = value;
					OnPropertyChanged("PreferredCameraClient");
				}
			}
		}
		IdName _PreferredCameraClient;

		/// <summary>
		/// Gets or sets the the log level. Changes to this property are immediately reflected by the server.
		/// </summary>
		/// <seealso cref="CurrentLogLevel"/>
		[DataMember]
		[DefaultValue(typeof(LogLevel), "Info")]
		[LocalizableDisplayName("ServerLogLevelDisplayName", typeof(Evvovik.SivisionConnect.Properties.Configuration))]
		[LocalizableDescription("ServerLogLevelDescription", typeof(Evvovik.SivisionConnect.Properties.Configuration))]
		[LocalizableCategory("ServerCategory", typeof(Evvovik.SivisionConnect.Properties.Configuration))]
		public LogLevel? LogLevel
		{
			get { return _LogLevel; }
			set
			{
				if (value != _LogLevel)
				{
					_LogLevel = value;
					OnPropertyChanged("LogLevel");
				}
			}
		}
		/// <summary>
		/// This initializer runs only for constructed instances. DataContractSerializer does not
		/// run it, so a message without LogLevel deserializes to null.
		/// </summary>
		LogLevel? _LogLevel = Evvovik.SivisionConnect.Management.LogLevel.Info;

		/// <summary>
		/// Delegate event raised when a property is changed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises the <see cref="PropertyChanged"/> event.
		/// </summary>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Handlers run synchronously inside the setter. An exception from a handler reaches
			// the caller after the field has already changed.
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Returns a textific representation of this. Mainly for debugging.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// The output also includes the inherited Current* members and any extension data.
			DataContractSerializer serializer = new DataContractSerializer(GetType());
			using (XmlWriter xw = XmlWriter.Create(sb, new XmlWriterSettings() { OmitXmlDeclaration = true }))
				serializer.WriteObject(xw, this);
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
