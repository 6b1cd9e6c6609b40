namespace Evvovik.SivisionConnect.Configuration
{
  using System;
  using System.Globalization;

  /// <summary>
  /// Writes and reads registry timestamps in the one fixed format "dd.MM.yyyy HH:mm:ss" (invariant
  /// culture), the format that Evvovik.Win32.Registry writes and parses.
  /// </summary>
  public class FixFormatDateTimeConverter
  {
    public const string Format = "dd.MM.yyyy HH:mm:ss";

    /// <summary>
    /// The shared instance.
    /// </summary>
    public static readonly FixFormatDateTimeConverter Instance = new FixFormatDateTimeConverter();

    public string ToString(DateTime value)
    {
      return value.ToString(Format, CultureInfo.InvariantCulture);
    }

    public DateTime FromString(string value)
    {
      return DateTime.ParseExact(value, Format, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
    }
  }
}
