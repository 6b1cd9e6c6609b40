using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DirectX.Capture;

namespace Evvovik.SiucomPlus.ASP.SiVideo.Controls
{
	/// <summary>
	/// Single video display, the one-picture twin of QuadframeVideoControl: live video in one picture
	/// box, which keeps the last saved image below it.
	/// </summary>
	public class FullframeVideoControl : UserControl, IVideoControl
	{
		delegate void SaveImageDelegate(Bitmap bm);
		delegate Bitmap SnapImageDelegate();

		public event ErrorHandler OnError;

		private readonly PictureBox pictureBoxVideo;
		private readonly OverlayControl m_ctrlOverlay;
		private readonly string m_strCaptureDevice;
		private readonly Form m_MainForm;
		private IntPtr m_ip = IntPtr.Zero;
		private Capture cam;

		// Access to capture filter
		public Capture CaptureEngine
		{
			get { return cam; }
			set { cam = value; }
		}

		public FullframeVideoControl(Form MainForm, string strCaptureDevice, OverlayControl OverlayCtrl)
		{
			m_MainForm = MainForm;
			m_strCaptureDevice = strCaptureDevice;
			m_ctrlOverlay = OverlayCtrl;

			BackColor = Color.FromArgb(231, 231, 222);
			pictureBoxVideo = new PictureBox
			{
				BackColor = Color.FromArgb(134, 122, 108),
				SizeMode = PictureBoxSizeMode.StretchImage,
				Image = Resources.DefaultImage,
			};
			Controls.Add(pictureBoxVideo);
		}

		// Place overlay control in center of PictureBox
		public void PlaceOverlay()
		{
			InitFullframeVideo();
			m_ctrlOverlay.Show();
			m_ctrlOverlay.Center();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			InitFullframeVideo();
		}

		// Fit the picture box to the aspect ratio of the capture device, centered
		private void InitFullframeVideo()
		{
			if (cam == null || Width == 0 || Height == 0)
				return;

			float containerAspectRatio = ((float)Width) / Height;
			float videoAspectRatio = ((float)cam.PreviewWidth) / cam.PreviewHeight;
			Size sizeDest = containerAspectRatio > videoAspectRatio ? new Size((int)(Height * videoAspectRatio), Height) : new Size(Width, (int)(Width / videoAspectRatio));

			pictureBoxVideo.Size = sizeDest;
			pictureBoxVideo.Location = new Point((Width - sizeDest.Width) / 2, (Height - sizeDest.Height) / 2);
		}

		// Start filter stream, or move a running stream into this view
		public void StartVideoOverlay(string strVideoDeviceGuid)
		{
			if (cam.IsRunning == false)
			{
				if (!cam.Run(m_strCaptureDevice, "", cam.PreviewWidth, cam.PreviewHeight, (short)cam.PreviewBPP, pictureBoxVideo, m_MainForm))
				{
					if (OnError != null)
						OnError(cam.LastError);
				}
			}
			else
			{
				cam.SwitchVideoTarget(pictureBoxVideo);
			}
		}

		// Pause video display
		public void PauseRun()
		{
			if (cam != null)
			{
				cam.PauseRun();
			}
		}

		public bool IsFullframe()
		{
			return true;
		}

		// Shutdown connection with still filter and release
		public void Exit()
		{
			if (m_ip != IntPtr.Zero)
			{
				Marshal.FreeCoTaskMem(m_ip);
				m_ip = IntPtr.Zero;
			}
		}

		// Show a copy of the bitmap in the picture box
		public void SaveImage(Bitmap b)
		{
			if (InvokeRequired)
			{
				Invoke(new SaveImageDelegate(SaveImage), new object[] { b });
				return;
			}

			if (b == null)
				return;

			Image old = pictureBoxVideo.Image;
			pictureBoxVideo.Image = (Bitmap)b.Clone();
			if (old != null)
				old.Dispose();
		}

		// Take snapshot from the still pin; it is shown here as well
		public Bitmap SnapImage()
		{
			if (InvokeRequired)
			{
				return (Bitmap)Invoke(new SnapImageDelegate(SnapImage));
			}

			if (cam == null)
				return null;

			Cursor.Current = Cursors.WaitCursor;

			Exit();
			m_ip = cam.SnapSingleImageFromStillPin();
			if (m_ip == IntPtr.Zero)
			{
				Cursor.Current = Cursors.Default;
				return null;
			}

			Bitmap b = new Bitmap(cam.Width, cam.Height, cam.Stride, cam.PixelFormat, m_ip);
			// The still pin delivers bottom-up rows
			b.RotateFlip(RotateFlipType.Rotate180FlipX);

			SaveImage(b);

			Cursor.Current = Cursors.Default;

			return b;
		}

		// Remove the shown image
		public void DeleteImages()
		{
			if (InvokeRequired)
			{
				Invoke(new ThreadStart(DeleteImages));
				return;
			}

			Image old = pictureBoxVideo.Image;
			pictureBoxVideo.Image = Resources.DefaultImage;
			if (old != null)
				old.Dispose();
		}
	}
}
