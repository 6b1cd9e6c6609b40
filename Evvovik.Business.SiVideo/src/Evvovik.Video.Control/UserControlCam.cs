using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DirectX.Capture;

namespace Evvovik.Video.Control
{
    /// <summary>
    /// Live video of one capture device (DirectX.Capture), rendered into this control. A paused
    /// video still counts as running: it holds its frame until PauseRun or StopVideoOverlay.
    /// </summary>
    public class UserControlCam : UserControl
    {
        private Capture _capture;

        /// <summary>
        /// Raised when the running capture device can no longer deliver images.
        /// </summary>
        public event Action DoFatalError;

        public UserControlCam()
        {
            BackColor = Color.Black;
        }

        /// <summary>
        /// Name of the capture device of the current (or last) video.
        /// </summary>
        public string CaptureDeviceName { get; private set; } = string.Empty;

        /// <summary>
        /// Why the last start or snapshot failed; empty when it did not.
        /// </summary>
        public string LastError { get; private set; } = string.Empty;

        /// <summary>
        /// Starts the live video of a device; an empty name takes the first device present, and a
        /// size of 0 the device's own format.
        /// </summary>
        public bool StartVideoOverlay(string deviceName, int width, int height, int bpp)
        {
            StopVideoOverlay();
            if (string.IsNullOrEmpty(deviceName) && DirectX.Capture.Capture.VideoInputDevices.Length > 0)
                deviceName = DirectX.Capture.Capture.VideoInputDevices[0];
            CaptureDeviceName = deviceName ?? string.Empty;
            _capture = new Capture();
            if (bpp <= 0)
                bpp = _capture.PreviewBPP;
            if (!_capture.Run(CaptureDeviceName, "", width, height, (short)bpp, this, FindForm()))
            {
                LastError = _capture.LastError;
                _capture.Dispose();
                _capture = null;
                return false;
            }
            LastError = string.Empty;
            return true;
        }

        public void StopVideoOverlay()
        {
            if (_capture == null)
                return;
            _capture.Dispose();
            _capture = null;
        }

        public bool IsRunning()
        {
            return _capture != null && _capture.IsRunning;
        }

        public bool IsPaused()
        {
            return _capture != null && _capture.IsPaused;
        }

        /// <summary>
        /// Freezes the live video, or lets a frozen one run again.
        /// </summary>
        public void PauseRun()
        {
            if (_capture != null)
                _capture.PauseRun();
        }

        /// <summary>
        /// Takes the current frame from the still pin; null (and DoFatalError) when the device
        /// delivers none.
        /// </summary>
        public Bitmap SnapImage()
        {
            if (_capture == null)
                return null;
            IntPtr ip = _capture.SnapSingleImageFromStillPin();
            if (ip == IntPtr.Zero)
            {
                LastError = _capture.LastError;
                DoFatalError?.Invoke();
                return null;
            }
            try
            {
                using (var frame = new Bitmap(_capture.Width, _capture.Height, _capture.Stride, _capture.PixelFormat, ip))
                {
                    // The still pin delivers bottom-up rows; the copy owns its pixels after the
                    // buffer is freed.
                    var image = frame.Clone(new Rectangle(0, 0, frame.Width, frame.Height), PixelFormat.Format32bppArgb);
                    image.RotateFlip(RotateFlipType.Rotate180FlipX);
                    return image;
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(ip);
            }
        }

        /// <summary>
        /// Shows the format page of the capture device.
        /// </summary>
        public void ShowVideoConfig()
        {
            DirectX.Capture.Capture.ShowPropertyPage(CaptureDeviceName, "Video Capture Pin", this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                StopVideoOverlay();
            base.Dispose(disposing);
        }
    }
}
