/*
 * Converts between strings and System.Type so that configuration properties can hold a type name.
 * Strings are resolved case-insensitively with Type.GetType, and a Type is written back as its
 * full name plus the simple assembly name.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Evvovik.SivisionConnect.Server.Configuration
{
    /// <summary>
    /// type converter for System.Type
    /// </summary>
    /// <remarks>
    /// The usage of this requires a patch of the .Net framework if not executed in full trust
    /// see http://support.microsoft.com/kb/949618
    /// </remarks>
    internal class TypeTypeConverter : TypeConverter
    {
        /// <see cref="TypeConverter.CanConvertFrom(ITypeDescriptorContext,Type)" />
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return typeof (string).IsAssignableFrom(sourceType) || base.CanConvertFrom(context, sourceType);
        }

        /// <see cref="TypeConverter.CanConvertTo(ITypeDescriptorContext,Type)" />
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // This returns true for Type and for every type a Type value can be stored in, such as
            // object or MemberInfo.
            return destinationType.IsAssignableFrom(typeof (Type));
        }

        /// <see cref="TypeConverter.ConvertFrom(ITypeDescriptorContext,CultureInfo,Object)" />
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                // Passing true for throwOnError makes an unknown name throw instead of returning
                // null. Passing true for ignoreCase makes the lookup ignore case. A name without
                // an assembly part is resolved only in mscorlib and the calling assembly.
                return Type.GetType((string) value, true, true);
            }
            return base.ConvertFrom(context, culture, value);
        }

        /// <see cref="TypeConverter.ConvertTo(ITypeDescriptorContext,CultureInfo,Object,Type)" />
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
                                         Type destinationType)
        {
            // A destination of string, or of object, produces the text form.
            if (destinationType.IsAssignableFrom(typeof (string)))
            {
                // The version, culture and public key are left out. For example,
                // typeof(System.Uri) becomes "System.Uri, System", which Type.GetType can read
                // back when the assembly resolves by its simple name.
                return ((Type) value).FullName + ", " + ((Type) value).Assembly.GetName().Name;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
