using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Evvovik.SiucomPlus.ASP;
using Evvovik.SiucomPlus.ASP.SiVideo;
using Evvovik.SiucomPlus.ASP.SiVideo.Controls;
using Evvovik.SiucomPlus.ASP.SiVideo.Dialogs;
using Xunit;

namespace Evvovik.Tests.SiVideo
{
	// Runs the plug-in in a shown host form (WinForms under Mono needs a display: run.sh gives one).
	public sealed class VideoApplicationTests : IDisposable
	{
		private class Host : Form, IASPHost
		{
			public Host() { ClientSize = new Size(640, 480); }
			public Size GetPanelSize() { return ClientSize; }
			public void AddApplicationControl(Control ctrl) { Controls.Add(ctrl); }
		}

		private readonly Host m_Host = new Host();
		private readonly VideoApplication m_App = new VideoApplication();

		private void Start(string strCaptureDevice = "")
		{
			m_App.CaptureDevice = strCaptureDevice;
			m_Host.Show();
			m_App.Init(m_Host);
		}

		public void Dispose()
		{
			m_App.Exit();
			foreach (Form f in Application.OpenForms.OfType<ErrorForm>().ToList())
				f.Dispose();
			m_Host.Dispose();
		}

		private void Send(string strCommand)
		{
			m_App.HandleCommand("<Command><Param>" + strCommand + "</Param></Command>");
		}

		private FullframeVideoControl Full { get { return m_Host.Controls.OfType<FullframeVideoControl>().Single(); } }
		private QuadframeVideoControl Quad { get { return m_Host.Controls.OfType<QuadframeVideoControl>().Single(); } }
		private PictureBox Slot(int n) { return (PictureBox)Quad.Controls["pictureBoxVideo" + n]; }
		private ErrorForm Error { get { return Application.OpenForms.OfType<ErrorForm>().SingleOrDefault(); } }

		// A snapped test picture starts with a white bar; the blank default image is transparent.
		private static bool HasPicture(Image img)
		{
			return ((Bitmap)img).GetPixel(4, 4).ToArgb() == Color.White.ToArgb();
		}

		[Fact]
		public void LiveFreezeSaveToggleDeleteOff()
		{
			Start();
			Send("CAMERA ON");
			Assert.Equal(VideoApplication.VideoState.LIVE, m_App.State);
			Assert.True(Full.CaptureEngine.IsRunning);

			// Freezing saves the still into the selected quad slot
			Send("FS PEDAL");
			Assert.Equal(VideoApplication.VideoState.FREEZED, m_App.State);
			Assert.True(HasPicture(Slot(1).Image));

			// Save moves on to the next slot and goes live again
			Send("CAMERA SAVE");
			Assert.Equal(VideoApplication.VideoState.LIVE, m_App.State);
			Assert.False(HasPicture(Slot(2).Image));

			Send("BOF TOGGLE");
			Assert.True(Quad.Visible);
			Assert.False(Full.Visible);
			Assert.True(HasPicture(Slot(1).Image));
			Assert.Equal(1, Slot(2).Controls.Count); // the live video window

			Send("FS RIGHT");
			Assert.Equal(1, Slot(4).Controls.Count);

			Send("BOF DELETE");
			Assert.False(HasPicture(Slot(1).Image));
			Assert.Equal(1, Slot(1).Controls.Count);

			Send("CAMERA OFF");
			Assert.Equal(VideoApplication.VideoState.OFF, m_App.State);
			Assert.True(Full.CaptureEngine.IsStopped);

			// No transition for the pedal while off
			Send("FS PEDAL");
			Assert.Equal(VideoApplication.VideoState.OFF, m_App.State);
		}

		[Fact]
		public void CameraOnFromQuad_SwitchesToFullframe_AndFreezeInQuadResumesOnNextSlot()
		{
			Start();
			Send("BOF TOGGLE");
			Assert.True(Quad.Visible);

			Send("CAMERA ON");
			Assert.True(Full.Visible);

			Send("BOF TOGGLE");
			Send("CAMERA FREEZE");
			Assert.Equal(VideoApplication.VideoState.FREEZED, m_App.State);

			Send("FS RIGHT");
			Assert.Equal(VideoApplication.VideoState.LIVE, m_App.State);
			Assert.True(Quad.Visible);
		}

		[Fact]
		public void CaptureFailure_ShowsErrorForm_NextCommandClosesIt()
		{
			Start("missing device");
			Send("CAMERA ON");
			Assert.True(Error.Visible);

			// CAMERA OFF closes the error and is replayed in the state before it
			Send("CAMERA OFF");
			Assert.False(Error.Visible);
			Assert.Equal(VideoApplication.VideoState.OFF, m_App.State);

			// Any other command that closes it is consumed
			Send("CAMERA ON");
			Assert.True(Error.Visible);
			Send("FS PEDAL");
			Assert.False(Error.Visible);
			Assert.Equal(VideoApplication.VideoState.LIVE, m_App.State);
		}
	}
}
