// Stand-in for DirectX.Capture.Capture, a capture library over DirectShow that is not on NuGet and
// has no device here. It holds only the members that its callers use. Its one "device" is a test
// picture generator: Run shows a moving test picture in a video window laid over the target control,
// PauseRun freezes it, and SnapSingleImageFromStillPin copies the current frame into a CoTaskMem
// buffer (bottom-up rows, as a still pin delivers them) that the caller frees.
// Set DXCAPTURE_UNPLUGGED=1 to have no device (Run then fails with LastError set, VideoInputDevices is
// empty); a device name other than "" or "Test picture" is not found either. Its property pages are a
// plain message box with the device's format.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DirectX.Capture
{
	public class Capture : IDisposable
	{
		public const string TestPictureDevice = "Test picture";

		private enum GraphState { Stopped, Running, Paused }

		private GraphState m_State = GraphState.Stopped;
		private VideoWindow m_Window;
		private Timer m_Timer;
		private Bitmap m_Frame;
		private int m_nFrame;

		public int PreviewWidth { get; set; } = 640;
		public int PreviewHeight { get; set; } = 480;
		public int PreviewBPP { get; set; } = 24;
		public string LastError { get; private set; } = "";

		// Names of the video capture devices present.
		public static string[] VideoInputDevices
		{
			get { return Environment.GetEnvironmentVariable("DXCAPTURE_UNPLUGGED") == "1" ? new string[0] : new[] { TestPictureDevice }; }
		}

		// Shows a property page of a device ("Video Capture Filter", "Video Capture Pin"); false when
		// the device has no such page (the test picture has no "Video Crossbar").
		public static bool ShowPropertyPage(string strVideoDevice, string strPage, IWin32Window owner)
		{
			if (!HasPropertyPage(strVideoDevice, strPage))
				return false;
			Capture format = new Capture();
			MessageBox.Show(owner, string.Format("{0}\n{1} x {2}, {3} bits", TestPictureDevice, format.PreviewWidth, format.PreviewHeight, format.PreviewBPP), strPage);
			return true;
		}

		public static bool HasPropertyPage(string strVideoDevice, string strPage)
		{
			return Array.IndexOf(VideoInputDevices, string.IsNullOrEmpty(strVideoDevice) ? TestPictureDevice : strVideoDevice) >= 0
				&& (strPage == "Video Capture Filter" || strPage == "Video Capture Pin");
		}

		// Format of the still images (32 bits a pixel: Mono's Bitmap reads a caller's buffer only so)
		public int Width { get { return PreviewWidth; } }
		public int Height { get { return PreviewHeight; } }
		public int Stride { get { return Width * 4; } }
		public PixelFormat PixelFormat { get { return PixelFormat.Format32bppArgb; } }

		// A paused graph is still running: it holds its frame and only moves on with Run or PauseRun.
		public bool IsRunning { get { return m_State != GraphState.Stopped; } }
		public bool IsStopped { get { return m_State == GraphState.Stopped; } }
		public bool IsPaused { get { return m_State == GraphState.Paused; } }

		// Builds the graph for a device and starts the preview in the target control.
		public bool Run(string strVideoDevice, string strCompressor, int nWidth, int nHeight, short nBPP, Control ctrlTarget, Form mainForm)
		{
			Stop();
			if (VideoInputDevices.Length == 0)
			{
				LastError = "No video capture device found.";
				return false;
			}
			if (!string.IsNullOrEmpty(strVideoDevice) && strVideoDevice != TestPictureDevice)
			{
				LastError = "Video capture device not found: " + strVideoDevice;
				return false;
			}
			if (nWidth > 0 && nHeight > 0)
			{
				PreviewWidth = nWidth;
				PreviewHeight = nHeight;
			}
			LastError = "";
			m_Frame?.Dispose();
			m_Frame = new Bitmap(PreviewWidth, PreviewHeight, PixelFormat.Format24bppRgb);
			m_Window = new VideoWindow(this);
			SwitchVideoTarget(ctrlTarget);
			m_Timer = new Timer { Interval = 66 };
			m_Timer.Tick += (s, e) => NextFrame();
			NextFrame();
			return Run();
		}

		// Runs the graph again after a pause; false when there is no graph.
		public bool Run()
		{
			if (m_Window == null)
				return false;
			m_State = GraphState.Running;
			m_Timer.Start();
			return true;
		}

		// Toggles between running and paused.
		public void PauseRun()
		{
			if (m_State == GraphState.Running)
			{
				m_Timer.Stop();
				m_State = GraphState.Paused;
			}
			else if (m_State == GraphState.Paused)
				Run();
		}

		public void Stop()
		{
			m_State = GraphState.Stopped;
			if (m_Timer != null)
			{
				m_Timer.Dispose();
				m_Timer = null;
			}
			if (m_Window != null)
			{
				m_Window.Parent = null;
				m_Window.Dispose();
				m_Window = null;
			}
		}

		// Moves the video window into another control.
		public void SwitchVideoTarget(Control ctrlTarget)
		{
			if (m_Window == null || ctrlTarget == null)
				return;
			m_Window.Parent = ctrlTarget;
			m_Window.Dock = DockStyle.Fill;
			m_Window.BringToFront();
		}

		// Copies the current frame into a new CoTaskMem buffer, rows bottom-up; the caller frees it.
		public IntPtr SnapSingleImageFromStillPin()
		{
			if (m_Frame == null)
			{
				LastError = "Graph not running.";
				return IntPtr.Zero;
			}
			IntPtr ip = Marshal.AllocCoTaskMem(Stride * Height);
			BitmapData data = m_Frame.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, PixelFormat);
			try
			{
				byte[] row = new byte[Stride];
				for (int y = 0; y < Height; y++)
				{
					Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, Math.Min(Stride, data.Stride));
					Marshal.Copy(row, 0, ip + (Height - 1 - y) * Stride, Stride);
				}
			}
			finally
			{
				m_Frame.UnlockBits(data);
			}
			return ip;
		}

		// Draws the next test picture: colour bars, a bar running across and the frame number.
		private void NextFrame()
		{
			m_nFrame++;
			using (Graphics g = Graphics.FromImage(m_Frame))
			{
				Color[] bars = { Color.White, Color.Yellow, Color.Cyan, Color.Lime, Color.Magenta, Color.Red, Color.Blue, Color.Black };
				int w = (Width + bars.Length - 1) / bars.Length;
				for (int i = 0; i < bars.Length; i++)
					using (Brush b = new SolidBrush(bars[i]))
						g.FillRectangle(b, i * w, 0, w, Height);
				int x = (m_nFrame * 8) % Width;
				g.FillRectangle(Brushes.Gray, x, Height / 3, Width / 10, Height / 3);
				using (Font f = new Font(FontFamily.GenericSansSerif, Height / 12f))
					g.DrawString("Frame " + m_nFrame, f, Brushes.Black, 10, Height - Height / 6);
			}
			m_Window?.Invalidate();
		}

		public void Dispose()
		{
			Stop();
			m_Frame?.Dispose();
			m_Frame = null;
		}

		// The window the preview is rendered into, a child of the target control.
		private class VideoWindow : Control
		{
			private readonly Capture m_Capture;

			public VideoWindow(Capture capture)
			{
				m_Capture = capture;
				SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				if (m_Capture.m_Frame != null)
				{
					e.Graphics.InterpolationMode = InterpolationMode.Low;
					e.Graphics.DrawImage(m_Capture.m_Frame, ClientRectangle);
				}
			}
		}
	}
}
