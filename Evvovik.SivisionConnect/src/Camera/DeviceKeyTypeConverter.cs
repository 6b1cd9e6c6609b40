namespace Evvovik.SivisionConnect.Camera
{
  using Evvovik.SivisionConnect.Configuration;

  /// <summary>
  /// Converts a <see cref="DeviceKey"/> from and to its text "(id, name)".
  /// </summary>
  public class DeviceKeyTypeConverter : IdNameTypeConverter
  {
    public DeviceKeyTypeConverter()
      : base(text => DeviceKey.Parse(text))
    {
    }
  }
}
