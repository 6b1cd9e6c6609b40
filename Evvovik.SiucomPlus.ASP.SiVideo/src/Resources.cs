using System.Drawing;

namespace Evvovik.SiucomPlus.ASP.SiVideo
{
	internal static class Resources
	{
		internal const string IDS_ERR_ERROR_CAPTION = "SIVIDEO - Error";

		// A new blank image on every call: the views dispose the images they replace.
		internal static Bitmap DefaultImage
		{
			get { return new Bitmap(320, 240); }
		}
	}
}
