namespace Evvovik.SiucomPlus.ASP.SiVideo
{
	// Raised by the video controls when the capture engine fails; carries its error text.
	public delegate void ErrorHandler(string strError);
}
