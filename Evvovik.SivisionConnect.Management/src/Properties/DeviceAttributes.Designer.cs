namespace Evvovik.SivisionConnect.Properties
{
	/// <summary>
	/// Texts of the device attribute properties (DeviceAttributes.resx), read by the Localizable* attributes.
	/// </summary>
	internal class DeviceAttributes
	{
	}
}
