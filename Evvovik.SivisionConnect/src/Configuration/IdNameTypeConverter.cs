namespace Evvovik.SivisionConnect.Configuration
{
  using System;
  using System.ComponentModel;
  using System.Globalization;

  /// <summary>
  /// Converts an <see cref="IdName"/> from and to its text "(id, name)"; the keys of the same
  /// text form (ClientKey, DeviceKey) derive from it with their own Parse.
  /// </summary>
  public class IdNameTypeConverter : TypeConverter
  {
    private readonly Func<string, object> _parse;

    public IdNameTypeConverter()
      : this(text => IdName.Parse(text))
    {
    }

    protected IdNameTypeConverter(Func<string, object> parse)
    {
      _parse = parse;
    }

    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
    }

    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
      return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      string text = value as string;
      return text != null ? _parse(text) : base.ConvertFrom(context, culture, value);
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
      if (destinationType == typeof(string))
      {
        return value != null ? value.ToString() : string.Empty;
      }

      return base.ConvertTo(context, culture, value, destinationType);
    }
  }
}
