using System.Globalization;
using System.Resources;

namespace Evvovik.SivisionConnect.Properties
{
	/// <summary>
	/// Texts of the yes/no type converter (YesNoTypeConverter.resx).
	/// </summary>
	internal class YesNoTypeConverter
	{
		private static ResourceManager resourceMan;

		internal static ResourceManager ResourceManager
		{
			get { return resourceMan ?? (resourceMan = new ResourceManager(typeof(YesNoTypeConverter))); }
		}

		/// <summary>Looks up the text shown for true ("Yes").</summary>
		internal static string YesAsTrue
		{
			get { return ResourceManager.GetString("YesAsTrue", CultureInfo.CurrentUICulture); }
		}

		/// <summary>Looks up the text shown for false ("No").</summary>
		internal static string NoAsFalse
		{
			get { return ResourceManager.GetString("NoAsFalse", CultureInfo.CurrentUICulture); }
		}
	}
}
