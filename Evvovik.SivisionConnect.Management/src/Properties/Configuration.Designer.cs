namespace Evvovik.SivisionConnect.Properties
{
	/// <summary>
	/// Texts of the configuration properties (Configuration.resx), read by the Localizable* attributes.
	/// </summary>
	internal class Configuration
	{
	}
}
