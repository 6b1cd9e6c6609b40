using System.Drawing;

namespace Evvovik.SiucomPlus.ASP.SiVideo.Controls
{
	// A video display the application can select: fullframe or quadframe.
	public interface IVideoControl
	{
		void StartVideoOverlay(string strVideoDeviceGuid);
		void PauseRun();
		Bitmap SnapImage();
		bool IsFullframe();
	}
}
