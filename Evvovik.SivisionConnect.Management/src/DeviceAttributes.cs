using System;
using System.Globalization;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Evvovik.SivisionConnect.Management
{
	/// <summary>
	/// Holds all camera device attributes.
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "http://sivisionconnect.example/management")]
	public class DeviceAttributes : IExtensibleDataObject
	{
		/// <summary>
		/// Gets or sets the current firmware version string. Is "-" if not available
		/// </summary>
		[DataMember]
		[DefaultValue("-")]
		[LocalizableDisplayName("FirmwareVersionDisplayName", typeof(Evvovik.SivisionConnect.Properties.DeviceAttributes))]
		[LocalizableDescription("FirmwareVersionDescription", typeof(Evvovik.SivisionConnect.Properties.DeviceAttributes))]
		[ReadOnly(true)]
		public String FirmwareVersion
		{
			// [DefaultValue("-")] is metadata only; a new instance holds null strings until set.
			// [ReadOnly(true)] only blocks editing in a property grid; the public setter still
			// serves code and deserialization.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the current hardware version string. Is "-" if not available
		/// </summary>
		[DataMember]
		[DefaultValue("-")]
		[LocalizableDisplayName("HardwareVersionDisplayName", typeof(Evvovik.SivisionConnect.Properties.DeviceAttributes))]
		[LocalizableDescription("HardwareVersionDescription", typeof(Evvovik.SivisionConnect.Properties.DeviceAttributes))]
		[ReadOnly(true)]
		public String HardwareVersion
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the device manufacture string. Is "-" if not available
		/// </summary>
		[DataMember]
		[DefaultValue("-")]
		[LocalizableDisplayName("ManufacturerDisplayName", typeof(Evvovik.SivisionConnect.Properties.DeviceAttributes))]
		[LocalizableDescription("ManufacturerDescription", typeof(Evvovik.SivisionConnect.Properties.DeviceAttributes))]
		[ReadOnly(true)]
		public String Manufacturer
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the device manufacture date string
		/// </summary>
		[DataMember]
		[DefaultValue("-")]
		[LocalizableDisplayName("ManufactureDateDisplayName", typeof(Evvovik.SivisionConnect.Properties.DeviceAttributes))]
		[LocalizableDescription("ManufactureDateDescription", typeof(Evvovik.SivisionConnect.Properties.DeviceAttributes))]
		[ReadOnly(true)]
		public DateTime ManufactureDate
		{
			// DateTime cannot be null, so a missing date arrives as DateTime.MinValue rather than
			// "-".
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the device serial number string. Is "-" if not available
		/// </summary>
		[DataMember]
		[DefaultValue("-")]
		[LocalizableDisplayName("SerialNumberDisplayName", typeof(Evvovik.SivisionConnect.Properties.DeviceAttributes))]
		[LocalizableDescription("SerialNumberDescription", typeof(Evvovik.SivisionConnect.Properties.DeviceAttributes))]
		[ReadOnly(true)]
		public String SerialNumber
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the device firmware update required
		/// </summary>
		[DataMember]
		[DefaultValue(false)]
		[TypeConverter(typeof(YesNoTypeConverter))]	// Y/N
		[LocalizableDisplayName("FirmwareUpdateRequiredDisplayName", typeof(Evvovik.SivisionConnect.Properties.DeviceAttributes))]
		[LocalizableDescription("FirmwareUpdateRequiredDescription", typeof(Evvovik.SivisionConnect.Properties.DeviceAttributes))]
		[ReadOnly(true)]
		public Boolean FirmwareUpdateRequired
		{
			// YesNoTypeConverter shows this flag as localized yes or no text in the property grid.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the device autofocusable
		/// </summary>
		[DataMember]
		[DefaultValue(false)]
		[TypeConverter(typeof(YesNoTypeConverter))]	// Y/N
		[LocalizableDisplayName("IsAutoFocusableDisplayName", typeof(Evvovik.SivisionConnect.Properties.DeviceAttributes))]
		[LocalizableDescription("IsAutoFocusableDescription", typeof(Evvovik.SivisionConnect.Properties.DeviceAttributes))]
		[ReadOnly(true)]
		public Boolean IsAutoFocusable
		{
			get;
			set;
		}

		/// <summary>
		/// Returns a textific representation of this. Mainly for debugging.
		/// </summary>
		public override string ToString()
		{
			// InvariantCulture keeps the date text the same on every machine. Null strings print
			// as empty. IsAutoFocusable is not part of the output.
			return String.Format(CultureInfo.InvariantCulture,
				"FirmwareVersion={0}, HardwareVersion={1}, Manufacturer={2}, ManufactureDate={3}, SerialNumber={4}, FirmwareUpdateRequired={5}",
				FirmwareVersion, HardwareVersion, Manufacturer, ManufactureDate, SerialNumber, FirmwareUpdateRequired);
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
