namespace Evvovik.SivisionConnect.Configuration
{
  using System;
  using System.Configuration;
  using System.Globalization;

  /// <summary>
  /// Configuration of one service channel (server or client side): its port, or a custom endpoint
  /// configuration instead of the built-in endpoint.
  /// </summary>
  public class ServiceConfigurationElement : ConfigurationElement, ICloneable
  {
    /// <summary>
    /// Gets or sets the port number; null means the default (or alternate) port.
    /// </summary>
    [ConfigurationProperty("portNumber", IsRequired = false)]
    public int? PortNumber
    {
      get { return (int?)this["portNumber"]; }
      set { this["portNumber"] = value; }
    }

    /// <summary>
    /// Gets or sets whether the built-in endpoint (<see cref="WcfConfiguration"/>) is used rather than
    /// <see cref="CustomEndpointConfigurationName"/>.
    /// </summary>
    [ConfigurationProperty("useBuiltInServiceEndpoint", DefaultValue = true)]
    public bool UseBuiltInServiceEndpoint
    {
      get { return (bool)this["useBuiltInServiceEndpoint"]; }
      set { this["useBuiltInServiceEndpoint"] = value; }
    }

    /// <summary>
    /// Gets or sets the name of the endpoint configuration (system.serviceModel) to use when the
    /// built-in endpoint is not used.
    /// </summary>
    [ConfigurationProperty("customEndpointConfigurationName", IsRequired = false)]
    public string CustomEndpointConfigurationName
    {
      get { return (string)this["customEndpointConfigurationName"]; }
      set { this["customEndpointConfigurationName"] = value; }
    }

    object ICloneable.Clone()
    {
      return this.Clone();
    }

    /// <summary>
    /// Creates a copy of this element.
    /// </summary>
    public ServiceConfigurationElement Clone()
    {
      return new ServiceConfigurationElement
      {
        PortNumber = this.PortNumber,
        UseBuiltInServiceEndpoint = this.UseBuiltInServiceEndpoint,
        CustomEndpointConfigurationName = this.CustomEndpointConfigurationName,
      };
    }

    public override string ToString()
    {
      return string.Format(CultureInfo.InvariantCulture, "PortNumber={0}, UseBuiltInServiceEndpoint={1}, CustomEndpointConfigurationName={2}",
        this.PortNumber, this.UseBuiltInServiceEndpoint, this.CustomEndpointConfigurationName);
    }
  }
}
