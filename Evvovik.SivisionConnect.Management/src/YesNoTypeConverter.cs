/*
 * Shows a Boolean as localized yes or no text and reads it back using resource strings.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

using Evvovik.SivisionConnect.Properties;

namespace Evvovik.SivisionConnect.Management
{
	/// <summary>
	/// Localisable TypeConverter for Boolean
	/// </summary>
	public class YesNoTypeConverter : BooleanConverter
	{
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
		{
			// destType is not consulted, so the result is always one of the two strings.
			if (!((bool)value))
				return Evvovik.SivisionConnect.Properties.YesNoTypeConverter.NoAsFalse;
			else
				return Evvovik.SivisionConnect.Properties.YesNoTypeConverter.YesAsTrue;
		}

		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			// Any text other than the exact yes string, including a differently cased one, becomes
			// false.
			return ((string)value) == Evvovik.SivisionConnect.Properties.YesNoTypeConverter.YesAsTrue;
		}
	}
}
