namespace Evvovik.SivisionConnect
{
  using Evvovik.SivisionConnect.Configuration;

  /// <summary>
  /// Converts a <see cref="ClientKey"/> from and to its text "(id, name)", e.g. for configuration properties.
  /// </summary>
  public class ClientKeyTypeConverter : IdNameTypeConverter
  {
    public ClientKeyTypeConverter()
      : base(text => ClientKey.Parse(text))
    {
    }
  }
}
