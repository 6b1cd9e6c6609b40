namespace Evvovik.SivisionConnect.Configuration
{
  using System;
  using System.Globalization;
  using System.Text;
  using System.ServiceModel;
  using System.ServiceModel.Channels;

  /// <summary>
  /// The built-in WCF endpoint settings that the server and its clients share: net.tcp on localhost,
  /// the management service on <see cref="DefaultPortNumber"/> and the camera service on the next port,
  /// and alternate ports that a server publishes in the registry when it had to move.
  /// </summary>
  public class WcfConfiguration
  {
    /// <summary>
    /// The shared instance.
    /// </summary>
    public static readonly WcfConfiguration Instance = new WcfConfiguration();

    /// <summary>
    /// Gets the default port number (management service; the camera service uses the next one).
    /// </summary>
    public int DefaultPortNumber
    {
      get { return 53248; }
    }

    /// <summary>
    /// Gets the service name of the management service (endpoint path and registry value name).
    /// </summary>
    public string DefaultManagementServiceName
    {
      get { return "Management"; }
    }

    /// <summary>
    /// Gets the service name of the camera service (endpoint path and registry value name).
    /// </summary>
    public string DefaultCameraServiceName
    {
      get { return "Camera"; }
    }

    /// <summary>
    /// Gets a new instance of the default binding: net.tcp without transport security (SecurityMode.None),
    /// with text message encoding, as Mono reads no fault (FaultException&lt;T&gt;) from binary encoded messages.
    /// </summary>
    public Binding DefaultBinding
    {
      get
      {
        // Closing a channel under Mono may hang until the close timeout: keep it short.
        return new CustomBinding(
          new TextMessageEncodingBindingElement(MessageVersion.Soap12WSAddressing10, Encoding.UTF8),
          new TcpTransportBindingElement()) { CloseTimeout = TimeSpan.FromSeconds(2) };
      }
    }

    /// <summary>
    /// Gets the address of a service on this machine, e.g. net.tcp://localhost:53248/Management.
    /// </summary>
    public EndpointAddress GetEndpointAddress(int portNumber, string serviceName)
    {
      return new EndpointAddress(string.Format(CultureInfo.InvariantCulture, "net.tcp://localhost:{0}/{1}", portNumber, serviceName));
    }

    /// <summary>
    /// Gets the alternate port number of a service from the registry (the newest entry), else <paramref name="defaultPortNumber"/>.
    /// </summary>
    public int? GetAlternatePortNumber(string serviceName, int? defaultPortNumber)
    {
      return Evvovik.Win32.Registry.GetAlternatePortNumber(serviceName, defaultPortNumber.HasValue ? (ushort?)checked((ushort)defaultPortNumber.Value) : null);
    }

    /// <summary>
    /// Stores the alternate port number of a service in the registry; 0 removes it.
    /// </summary>
    public void SetAlternatePortNumber(string serviceName, int portNumber)
    {
      Evvovik.Win32.Registry.SetAlternatePortNumber(serviceName, checked((ushort)portNumber));
    }
  }
}
