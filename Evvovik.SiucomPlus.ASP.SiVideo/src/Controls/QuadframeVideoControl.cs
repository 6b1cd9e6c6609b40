/*
 * Lays out four picture boxes as a 2×2 grid matched to the capture engine's preview aspect ratio,
 * routes the shared Capture stream into one selected tile, and stores snapped stills in that tile.
 * The selected tile index (1 to 4) is read and written by the switch, save, delete and retrieval
 * methods, and the overlay control is told the new index through SwitchTo after each change.
 * CaptureEngine must be assigned before switching, snapping or placing the overlay, because those
 * paths dereference cam. Public entry points re-invoke themselves on the UI thread. Unmanaged
 * snapshot memory stays in m_ip until the next snap or Exit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DirectX.Capture;
using Evvovik.SiucomPlus.ASP.SiVideo;
using Evvovik.SiucomPlus.ASP.SiVideo.Controls;
using System.Diagnostics;

namespace Evvovik.SiucomPlus.ASP.SiVideo.Controls
{
	/// <summary>
	/// Summary description for QuadframeVideoControl.
	/// </summary>
	public class QuadframeVideoControl : System.Windows.Forms.UserControl, IVideoControl
	{
		#region Designer code
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Sets only the initial design-time sizes and positions; InitQuadframeVideo replaces them
		/// whenever the control is resized.
		/// </summary>
		private void InitializeComponent()
		{
			this.pictureBoxVideo4 = new System.Windows.Forms.PictureBox();
			this.pictureBoxVideo3 = new System.Windows.Forms.PictureBox();
			this.pictureBoxVideo2 = new System.Windows.Forms.PictureBox();
			this.pictureBoxVideo1 = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxVideo4)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxVideo3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxVideo2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxVideo1)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBoxVideo4
			// 
			this.pictureBoxVideo4.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(134)))), ((int)(((byte)(122)))), ((int)(((byte)(108)))));
			this.pictureBoxVideo4.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.pictureBoxVideo4.Location = new System.Drawing.Point(161, 144);
			this.pictureBoxVideo4.Name = "pictureBoxVideo4";
			this.pictureBoxVideo4.Size = new System.Drawing.Size(107, 81);
			this.pictureBoxVideo4.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBoxVideo4.TabIndex = 4;
			this.pictureBoxVideo4.TabStop = false;
			// 
			// pictureBoxVideo3
			// 
			this.pictureBoxVideo3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(134)))), ((int)(((byte)(122)))), ((int)(((byte)(108)))));
			this.pictureBoxVideo3.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.pictureBoxVideo3.Location = new System.Drawing.Point(36, 144);
			this.pictureBoxVideo3.Name = "pictureBoxVideo3";
			this.pictureBoxVideo3.Size = new System.Drawing.Size(107, 81);
			this.pictureBoxVideo3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBoxVideo3.TabIndex = 5;
			this.pictureBoxVideo3.TabStop = false;
			// 
			// pictureBoxVideo2
			// 
			this.pictureBoxVideo2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(134)))), ((int)(((byte)(122)))), ((int)(((byte)(108)))));
			this.pictureBoxVideo2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.pictureBoxVideo2.Location = new System.Drawing.Point(161, 57);
			this.pictureBoxVideo2.Name = "pictureBoxVideo2";
			this.pictureBoxVideo2.Size = new System.Drawing.Size(107, 81);
			this.pictureBoxVideo2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBoxVideo2.TabIndex = 2;
			this.pictureBoxVideo2.TabStop = false;
			// 
			// pictureBoxVideo1
			// 
			this.pictureBoxVideo1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(134)))), ((int)(((byte)(122)))), ((int)(((byte)(108)))));
			this.pictureBoxVideo1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.pictureBoxVideo1.Location = new System.Drawing.Point(36, 57);
			this.pictureBoxVideo1.Name = "pictureBoxVideo1";
			this.pictureBoxVideo1.Size = new System.Drawing.Size(107, 81);
			this.pictureBoxVideo1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBoxVideo1.TabIndex = 3;
			this.pictureBoxVideo1.TabStop = false;
			// 
			// QuadframeVideoControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(231)))), ((int)(((byte)(231)))), ((int)(((byte)(222)))));
			this.Controls.Add(this.pictureBoxVideo4);
			this.Controls.Add(this.pictureBoxVideo3);
			this.Controls.Add(this.pictureBoxVideo2);
			this.Controls.Add(this.pictureBoxVideo1);
			this.Name = "QuadframeVideoControl";
			this.Size = new System.Drawing.Size(304, 282);
			this.Resize += new System.EventHandler(this.QuadframeVideoControl_Resize);
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxVideo4)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxVideo3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxVideo2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxVideo1)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		#region nested types
		/// <summary>
		/// These delegate types let SaveImage, SnapImage and SnapSingleImage re-invoke themselves
		/// through Control.Invoke when called off the UI thread.
		/// </summary>
		delegate void SaveImageDelegate(Bitmap bm);
		delegate Bitmap SnapImageDelegateQF();
		delegate Bitmap SnapSingleImageDelegateQF();
		#endregion // nested types

		#region Events
		/// <summary>
		/// Adding or removing a handler uses a compare-and-swap loop. If another thread changed
		/// OnErrorEvent between the read and the exchange, the loop rebuilds the delegate from the
		/// newer value and retries, so no concurrent subscription is lost.
		/// </summary>
		public event ErrorHandler OnError
		{
			add
			{
				ErrorHandler initial;
				ErrorHandler current = OnErrorEvent;
				do
				{
					initial = current;
					ErrorHandler updated = (ErrorHandler)System.Delegate.Combine(initial, value);
					current = Interlocked.CompareExchange(ref OnErrorEvent, updated, initial);
				}
				while (current != initial);
			}
			remove
			{
				ErrorHandler initial;
				ErrorHandler current = OnErrorEvent;
				do
				{
					initial = current;
					ErrorHandler updated = (ErrorHandler)System.Delegate.Remove(initial, value);
					current = Interlocked.CompareExchange(ref OnErrorEvent, updated, initial);
				}
				while (current != initial);
			}
		}
		#endregion // Events
		/// <summary>
		/// Raised by SwitchVideoControl with cam.LastError when starting the stream fails.
		/// </summary>
		private ErrorHandler OnErrorEvent;
		/// <summary>
		/// Holds the unmanaged buffer returned by SnapSingleImageFromStillPin. The Bitmap built in
		/// SnapSingleImage uses this memory directly, so the buffer is freed only before the next
		/// snap or in Exit.
		/// </summary>
		private IntPtr m_ip = IntPtr.Zero;
		/// <summary>
		/// The index follows the layout in InitQuadframeVideo: 1 top-left, 2 top-right, 3
		/// bottom-left, 4 bottom-right.
		/// </summary>
		private int m_nVideoControl = 1; // Selected element
		#region member variables of QuadframeVideoControl
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.PictureBox pictureBoxVideo4;
		private System.Windows.Forms.PictureBox pictureBoxVideo3;
		private System.Windows.Forms.PictureBox pictureBoxVideo2;
		private System.Windows.Forms.PictureBox pictureBoxVideo1;
		private OverlayControl m_ctrlOverlay;
		private Capture cam;
		private string m_strCaptureDevice;
		private System.Windows.Forms.Form m_MainForm;
		// Access to capture filter
		public Capture CaptureEngine
		{
			get
			{
				return cam;

			}
			set
			{
				cam = value;
			}
		}
		// Capture device guid did load
		public string CaptureDevice
		{
			get
			{
				return m_strCaptureDevice;
			}
			set
			{
				m_strCaptureDevice = value;
			}
		}
		#endregion // member variables of QuadframeVideoControl
		// Access to the main VideoAppliaction form
		public Form MainForm
		{
			get
			{
				return m_MainForm;
			}
			set
			{
				m_MainForm = value;
			}
		}
		/// <summary>
		/// The designer constructor leaves the main form, device string and overlay unset; only the
		/// three-argument constructor supplies them.
		/// </summary>
		public QuadframeVideoControl()
		{
			//
			// Required for Windows Form Designer support
			//
			this.InitializeComponent();
		}
		// Constructor for QuadframeVideoControl
		public QuadframeVideoControl(Form MainForm, string strCaptureDevice, OverlayControl OverlayCtrl)
		{
			// Pass references of main form on to CaptureEngine
			m_MainForm = MainForm;
			m_strCaptureDevice = strCaptureDevice;
			m_ctrlOverlay = OverlayCtrl;
			this.InitializeComponent();
		}
		// Show video control with single video display
		public new void Show()
		{
			// Invoke blocks until Show has run again on the UI thread.
			if (this.InvokeRequired)
			{
				this.Invoke(new ThreadStart(Show));
			}
			else
				base.Show();
		}
		// Switch between different video displays and start video stream with selected device
		private void SwitchVideoControl(int nIndex)
		{
			Control ctrlVideoTarget = null;
			// An out-of-range index returns early, before the stream or the selection is touched.
			if (nIndex < 1 || nIndex > 4)
				return;

			switch (nIndex)
			{
				case 1:
					ctrlVideoTarget = this.pictureBoxVideo1;
					break;

				case 2:
					ctrlVideoTarget = this.pictureBoxVideo2;
					break;

				case 3:
					ctrlVideoTarget = this.pictureBoxVideo3;
					break;

				case 4:
					ctrlVideoTarget = this.pictureBoxVideo4;
					break;
			}
			// When the stream is stopped, the tiles are laid out first and the graph is then
			// started with the selected tile as its render target. When it is already running,
			// only the target is redirected.
			if (cam.IsRunning == false)
			{
				// Raises Resize, which runs QuadframeVideoControl_Resize and sizes the tiles from
				// the current preview dimensions before Run uses them.
				this.OnResize(new EventArgs());

				if (!cam.Run(m_strCaptureDevice, "", cam.PreviewWidth, cam.PreviewHeight, (short)cam.PreviewBPP, ctrlVideoTarget, m_MainForm))
				{
					if (OnErrorEvent != null)
						OnErrorEvent(cam.LastError);
				}
			}
			else
			{
				cam.SwitchVideoTarget(ctrlVideoTarget);
			}
			// The selection is recorded and passed to the overlay even when Run failed and OnError
			// was raised.
			m_nVideoControl = nIndex;
			m_ctrlOverlay.SwitchTo(m_nVideoControl);
		}

		// Switch between different video displays and start video stream with selected device
		public void Switch2NextVideoControl()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new ThreadStart(Switch2NextVideoControl));
				return;
			}

			// GetNextImageIndex walks the tiles clockwise: 1, 2, 4, 3, then back to 1.
			int nNext = GetNextImageIndex();
			SwitchVideoControl(nNext);
		}
		// Get the selected video control
		private PictureBox GetSelectedVideoControl()
		{
			// Returns null if the index is outside 1 to 4.
			PictureBox pBox = null;
			switch (m_nVideoControl)
			{
				case 1:
					pBox = pictureBoxVideo1;
					break;
				case 2:
					pBox = pictureBoxVideo2;
					break;
				case 3:
					pBox = pictureBoxVideo3;
					break;
				case 4:
					pBox = pictureBoxVideo4;
					break;
			}
			return pBox;
		}
		// Get the Nth video control
		private PictureBox GetVideoControl(int nIndex)
		{
			PictureBox pBox = null;
			switch (nIndex)
			{
				case 1:
					pBox = pictureBoxVideo1;
					break;
				case 2:
					pBox = pictureBoxVideo2;
					break;
				case 3:
					pBox = pictureBoxVideo3;
					break;
				case 4:
					pBox = pictureBoxVideo4;
					break;
			}
			return pBox;
		}

		// Initialize quadframevideo resolution as determined by the size parameter
		private void InitQuadframeVideo(Size sizeVideo, bool SetDefaultImages)
		{
			// Example with a 400×200 container and 640×480 video: the container ratio of 2.0
			// exceeds 1.333, so the frame is 200 high and 266 wide at X = 67. Each tile is then
			// 133×100, placed at (67,0), (200,0), (67,100) and (200,100).
			Size sizeVideoContainer = this.Size;

			Size sizeDest = new Size();
			Point ptDest = new Point();

			// Adapt the size of the video displays to the aspect ratio of the video capture device
			float containerAspectRatio = ((float)sizeVideoContainer.Width) / sizeVideoContainer.Height;
			float videoAspectRatio = ((float)sizeVideo.Width) / sizeVideo.Height;

			// Format images by comparing the container's and the video's aspect ratios
			if (containerAspectRatio > videoAspectRatio)
			{
				sizeDest.Height = sizeVideoContainer.Height;

				sizeDest.Width = (int)(sizeDest.Height * videoAspectRatio);

				ptDest.Y = 0;

				ptDest.X = (sizeVideoContainer.Width - sizeDest.Width) / 2;
			}
			else
			{
				sizeDest.Width = sizeVideoContainer.Width;

				sizeDest.Height = (int)(sizeDest.Width / videoAspectRatio);

				ptDest.X = 0;

				ptDest.Y = (sizeVideoContainer.Height - sizeDest.Height) / 2;
			}

			Size vidSize = new Size();
			// Integer halving can leave one pixel of the fitted frame unused when its width or
			// height is odd.
			vidSize.Width = sizeDest.Width / 2;
			vidSize.Height = sizeDest.Height / 2;

			// Setup quadframe display

			this.pictureBoxVideo1.Size = vidSize;
			this.pictureBoxVideo2.Size = vidSize;
			this.pictureBoxVideo3.Size = vidSize;
			this.pictureBoxVideo4.Size = vidSize;

			Point ptVideo = ptDest;

			// Tiles 1 and 2 form the top row, and 4 sits below 2. The point is then reset so that
			// 3 sits below 1.
			this.pictureBoxVideo1.Location = ptVideo;

			ptVideo.X += vidSize.Width;

			this.pictureBoxVideo2.Location = ptVideo;

			ptVideo.Y += vidSize.Height;

			this.pictureBoxVideo4.Location = ptVideo;

			ptVideo = ptDest;

			ptVideo.Y += vidSize.Height;

			this.pictureBoxVideo3.Location = ptVideo;

			// Only empty tiles receive the default image, so stored snapshots survive a resize.
			if (SetDefaultImages)
				SetDefaultImage();

			// Forces an immediate repaint so the moved tiles show before the overlay is
			// positioned.
			this.Update();
		}

		// Place overlay control in center of PictureBox
		public void PlaceOverlay()
		{
			// The tiles are laid out without touching their images before the overlay is shown and
			// centred, so centring uses the new layout.
			QuadFrameVideoControl_Update(false);
			m_ctrlOverlay.Show();
			m_ctrlOverlay.Center();
		}

		// View will be adjusted to new frame size
		private void QuadFrameVideoControl_Update(bool SetDefaultImages)
		{
			// Unlike the Resize handler, this path has no null check on cam.
			Size sizeVideo = new Size(cam.PreviewWidth, cam.PreviewHeight);

			InitQuadframeVideo(sizeVideo, SetDefaultImages);
		}

		// View will be adjusted to new frame size
		private void QuadframeVideoControl_Resize(object sender, EventArgs e)
		{
			// InitializeComponent raises Resize before the capture engine is handed in.
			if (cam == null)
				return;

			Size sizeVideo = new Size(cam.PreviewWidth, cam.PreviewHeight);

			InitQuadframeVideo(sizeVideo, true);
		}

		// Set default images for all clients
		private void SetDefaultImage()
		{
			if (pictureBoxVideo1.Image == null) pictureBoxVideo1.Image = Resources.DefaultImage;
			if (pictureBoxVideo2.Image == null) pictureBoxVideo2.Image = Resources.DefaultImage;
			if (pictureBoxVideo3.Image == null) pictureBoxVideo3.Image = Resources.DefaultImage;
			if (pictureBoxVideo4.Image == null) pictureBoxVideo4.Image = Resources.DefaultImage;
		}

		// Pause video display
		public void PauseRun()
		{
			if (cam != null)
			{
				cam.PauseRun();
			}
		}

		// Start filter stream
		public void StartVideoOverlay(string strVideoDeviceGuid)
		{
			// Restarts the stream into the current tile, or into tile 1 when the index is 0.
			if (m_nVideoControl == 0)
				SwitchVideoControl(1);
			else
				SwitchVideoControl(m_nVideoControl);
		}

		// Stop filter stream
		public void StopVideoOverlay()
		{
			this.Exit();
		}

		// This is necessary for the calling app to know whether its a single video or quadframe program.
		public bool IsFullframe()
		{
			// Returning false lets the owner send snapshots taken here to the fullframe display
			// instead.
			return false;
		}

		// Shutdown connection with still filter and release
		public void Exit()
		{
			// cleanup snapped image
			if (m_ip != IntPtr.Zero)
			{
				// Freeing the buffer invalidates any Bitmap that SnapSingleImage built over it.
				Marshal.FreeCoTaskMem(m_ip);
				m_ip = IntPtr.Zero;
			}
		}

		// Save bitmap image to corresponding picture box
		public void SaveImage(Bitmap b)
		{
			if (this.InvokeRequired)
			{
				Invoke(new SaveImageDelegate(SaveImage), new object[] { b });
				return;
			}

			// A null snapshot, such as SnapSingleImage returns when cam is null, leaves the tile
			// unchanged.
			if (b == null)
				return;

			PictureBox pBox = GetSelectedVideoControl();
			if (pBox != null)
			{
				if (pBox.Image != null)
				{
					// Disposing the old image also invalidates any Bitmap obtained earlier from
					// GetSelectedImage for this tile.
					pBox.Image.Dispose();
					pBox.Image = null;
				}

				// The tile keeps a clone, so it owns an Image object it can later dispose
				// independently of the caller's bitmap.
				pBox.Image = (Bitmap)b.Clone();
			}
		}

		// Take snapshot
		public Bitmap SnapImage()
		{
			if (this.InvokeRequired)
			{
				return (Bitmap)Invoke(new SnapImageDelegateQF(SnapImage));
			}

			return SnapSingleImage();
		}

		// CTRL-1
		public void DeleteImages()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new ThreadStart(DeleteImages));
				return;
			}

			// Clears all four tiles, refills them with the default image and resets the selection
			// to tile 1. The stream is redirected only when the control is visible and the camera
			// is not stopped.
			for (int n = 1; n <= 4; n++)
			{
				PictureBox pBox = GetVideoControl(n);

				if (pBox != null)
				{
					if (pBox.Image != null)
					{
						pBox.Image.Dispose();
						pBox.Image = null;
					}
				}
			}

			SetDefaultImage();
			if (this.Visible == true && cam.IsStopped == false)
			{
				SwitchVideoControl(1);
			}
			else m_nVideoControl = 1;

			m_ctrlOverlay.SwitchTo(m_nVideoControl);
		}

		// CTRL-7
		public void NextImage()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new ThreadStart(NextImage));
				return;
			}

			int nNext = GetNextImageIndex();
			// When hidden or stopped, only the index advances; the next StartVideoOverlay renders
			// into that tile.
			if (this.Visible == true && cam.IsStopped == false)
			{
				SwitchVideoControl(nNext);
			}
			else m_nVideoControl = nNext;

			m_ctrlOverlay.SwitchTo(m_nVideoControl);
		}

		// CTRL - 3
		public void PrevImage()
		{
			// Steps numerically, so 1 wraps to 4. This is not the reverse of the clockwise order
			// used by NextImage (for example, 2 goes back to 1, while NextImage moves from 1 to
			// 2).
			int nPrev = m_nVideoControl - 1;
			if (nPrev < 1) nPrev = 4;
			if (this.Visible == true && cam.IsStopped == false)
			{
				SwitchVideoControl(nPrev);
			}
			else m_nVideoControl = nPrev;

			m_ctrlOverlay.SwitchTo(m_nVideoControl);
		}

		// In SiVideo there is a selected window in the quadframe. What is displayed in the
		// assembly tab as well as in OPImage? 
		// This should be an image from this assembly window.
		public Bitmap GetSelectedImage()
		{
			// Get the selected image and save in xray single...
			PictureBox pBox = GetVideoControl(m_nVideoControl);

			// Returns the tile's own Image object, not a copy; SaveImage or DeleteImages on that
			// tile disposes it.
			if (pBox != null)
				return (Bitmap)pBox.Image;

			return null;
		}

		//
		// Support methods
		//

		// Get the index of the next free video image control
		private int GetNextImageIndex()
		{
			// Any index outside 1 to 4 falls back to 1.
			int nResult = 1;

			switch (m_nVideoControl)
			{
				case 1:
					nResult = 2;
					break;

				case 2:
					nResult = 4;
					break;

				case 3:
					nResult = 1;
					break;

				case 4:
					nResult = 3;
					break;
			}

			return nResult;
		}

		// Still for EasyCap
		// Duplicated from VideoControl

		private Bitmap SnapSingleImage()
		{
			if (this.InvokeRequired)
			{
				return (Bitmap)Invoke(new SnapSingleImageDelegateQF(SnapSingleImage), null);
			}

			// SaveImage ignores the null this returns.
			if (cam == null)
				return null;

			// Busy Cursor
			Cursor.Current = Cursors.WaitCursor;

			// cleanup old images
			if (m_ip != IntPtr.Zero)
			{
				// Freed before snapping again, so a Bitmap returned by an earlier call no longer
				// has valid pixel data.
				Marshal.FreeCoTaskMem(m_ip);
				m_ip = IntPtr.Zero;
			}

			// snap single images from a video source
			m_ip = cam.SnapSingleImageFromStillPin();

			// create bitmap of image stream
			Bitmap b = new Bitmap(cam.Width, cam.Height, cam.Stride, cam.PixelFormat, m_ip);

			// Use non flipped bitmap for all procedures --> moved from PixelGrabber to SnapSingleImage
			b.RotateFlip(RotateFlipType.Rotate180FlipX);

			// The tile stores a clone, while the returned bitmap still uses the m_ip buffer.
			SaveImage(b);

			Cursor.Current = Cursors.Default;

			return b;
		}
	}
}
