using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Evvovik.Api.Common.V2.CoreServices;
using Evvovik.Business.SiVideo.Settings;
using Evvovik.Video.Control;
using Evvovik.Video.DirectShow;
using Evvovik.Video.DirectShow.Extensions;
using Res = Evvovik.Business.SiVideo.Resources.Properties.Resources;

namespace Evvovik.Business.SiVideo.Presentation
{
    /// <summary>
    /// The video window beside the host's main window: live video of one camera and, on the right,
    /// the storyboard of the images saved in this session. Each saved image carries a check mark
    /// that selects it for import. While no video is live, the current storyboard image is shown in
    /// place of the video.
    /// </summary>
    public class VideoHostForm : Form
    {
        private const int ThumbnailWidth = 160;
        private const int ThumbnailHeight = 120;

        private readonly ILogger _logger;
        private readonly IntPtr _ownerHandle;
        private readonly PictureBox _imageView;
        private readonly ListView _storyboard;
        private readonly ImageList _thumbnails;
        private readonly List<Bitmap> _images = new List<Bitmap>();

        public UserControlCam userControlCam;

        /// <summary>
        /// Raised for each key released in this window.
        /// </summary>
        public event EventHandler<Keys> OnButtonPressed;

        /// <summary>
        /// Its SelectSavedImagesForImport gives the check mark of each newly saved image.
        /// </summary>
        public VideoOptionsModel OptionsModel { get; set; }

        public VideoHostForm(ILogger logger, System.Windows.Window owner)
        {
            _logger = logger;
            _ownerHandle = new WindowInteropHelper(owner).Handle;

            Size = new Size(1000, 640);
            StartPosition = FormStartPosition.CenterScreen;
            KeyPreview = true;
            BackColor = Color.Black;

            _thumbnails = new ImageList { ImageSize = new Size(ThumbnailWidth, ThumbnailHeight), ColorDepth = ColorDepth.Depth24Bit };
            _storyboard = new ListView
            {
                Dock = DockStyle.Right,
                Width = ThumbnailWidth + 40,
                View = View.LargeIcon,
                LargeImageList = _thumbnails,
                CheckBoxes = true,
                MultiSelect = false,
                HideSelection = false,
            };
            _storyboard.SelectedIndexChanged += (s, e) => ShowSelectedImage();
            _imageView = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, Visible = false };
            userControlCam = new UserControlCam { Dock = DockStyle.Fill };

            Controls.Add(userControlCam);
            Controls.Add(_imageView);
            Controls.Add(_storyboard);
        }

        /// <summary>
        /// Starts live video for a camera given by its GUID; the video comes from the first capture
        /// device present, in its own format.
        /// </summary>
        public bool StartVideo(string guidCamera)
        {
            _logger.Debug("VideoHostForm: start video for camera {0}.", guidCamera);
            return StartLiveVideo(string.Empty, 0, 0, 0);
        }

        /// <summary>
        /// Starts live video for a configured camera: its capture device in its preview format.
        /// </summary>
        public bool StartVideo(Camera camera)
        {
            _logger.Debug("VideoHostForm: start video for camera {0}.", camera.Name);
            return StartLiveVideo(camera.DeviceName, camera.PreviewWidth, camera.PreviewHeight, camera.PreviewBPP);
        }

        private bool StartLiveVideo(string deviceName, int width, int height, int bpp)
        {
            _imageView.Visible = false;
            userControlCam.Visible = true;
            if (userControlCam.StartVideoOverlay(deviceName, width, height, bpp))
                return true;
            _logger.Error(string.Format("VideoHostForm: video of '{0}' does not start: {1}", deviceName, userControlCam.LastError));
            MessageBox.Show(this, Res.ERR_DeviceNotFound + Environment.NewLine + userControlCam.LastError, Res.ErrorTitle,
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }

        /// <summary>
        /// Ends the session: stops the video and drops the storyboard.
        /// </summary>
        public void StopVideo()
        {
            userControlCam.StopVideoOverlay();
            _storyboard.Items.Clear();
            _thumbnails.Images.Clear();
            _imageView.Image = null;
            foreach (var image in _images)
                image.Dispose();
            _images.Clear();
        }

        /// <summary>
        /// Called after the live video has closed: shows the storyboard images in its place. False
        /// when there are none, so nothing is left to show.
        /// </summary>
        public bool EndOfLiveVideo()
        {
            if (_images.Count == 0)
                return false;
            userControlCam.Visible = false;
            _imageView.Visible = true;
            if (_storyboard.SelectedIndices.Count == 0)
                SelectImage(_images.Count - 1);
            ShowSelectedImage();
            return true;
        }

        /// <summary>
        /// Adds the current video frame to the storyboard.
        /// </summary>
        public void SaveSingleVideoImage()
        {
            var image = userControlCam.SnapImage();
            if (image == null)
            {
                _logger.Error("VideoHostForm: no image from the capture device: " + userControlCam.LastError);
                return;
            }
            _images.Add(image);
            _thumbnails.Images.Add(new Bitmap(image, ThumbnailWidth, ThumbnailHeight));
            var item = new ListViewItem(_images.Count.ToString(), _thumbnails.Images.Count - 1)
            {
                Checked = OptionsModel == null || OptionsModel.Options.SelectSavedImagesForImport
            };
            _storyboard.Items.Add(item);
            SelectImage(_images.Count - 1);
            _logger.Debug("VideoHostForm: image {0} saved.", _images.Count);
        }

        public bool HasCapturedVideoImages()
        {
            return _images.Count > 0;
        }

        /// <summary>
        /// The storyboard images that are checked for import, in the order they were saved.
        /// </summary>
        public List<BitmapSource> GetCapturedVideoImages()
        {
            return CheckedImages().Select(image => image.ToBitmapSource()).ToList();
        }

        internal IEnumerable<Bitmap> CheckedImages()
        {
            return _images.Where((image, index) => _storyboard.Items[index].Checked);
        }

        /// <summary>
        /// Storyboard keys: Up and Down move to the previous and next image, X toggles the import
        /// mark of the current image, Ctrl+A marks all images and Ctrl+D none.
        /// </summary>
        public void HandleKeyboardMessage(Keys key)
        {
            if (_images.Count == 0)
                return;
            int current = _storyboard.SelectedIndices.Count > 0 ? _storyboard.SelectedIndices[0] : _images.Count - 1;
            switch (key)
            {
                case Keys.Up:
                    SelectImage(Math.Max(0, current - 1));
                    break;
                case Keys.Down:
                    SelectImage(Math.Min(_images.Count - 1, current + 1));
                    break;
                case Keys.X:
                    _storyboard.Items[current].Checked = !_storyboard.Items[current].Checked;
                    break;
                case Keys.A | Keys.Control:
                case Keys.D | Keys.Control:
                    foreach (ListViewItem item in _storyboard.Items)
                        item.Checked = key == (Keys.A | Keys.Control);
                    break;
            }
        }

        private void SelectImage(int index)
        {
            _storyboard.SelectedIndices.Clear();
            _storyboard.Items[index].Selected = true;
            _storyboard.EnsureVisible(index);
        }

        private void ShowSelectedImage()
        {
            if (_storyboard.SelectedIndices.Count > 0)
                _imageView.Image = _images[_storyboard.SelectedIndices[0]];
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            OnButtonPressed?.Invoke(this, e.KeyData);
        }

        /// <summary>
        /// Hides the window from any thread.
        /// </summary>
        public void HideThreadsafe()
        {
            if (InvokeRequired)
                BeginInvoke(new Action(Hide));
            else
                Hide();
        }

        /// <summary>
        /// Brings the host's main window to the front.
        /// </summary>
        public void ActivateSidexis()
        {
            if (_ownerHandle != IntPtr.Zero)
                SetForegroundWindow(_ownerHandle);
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                StopVideo();
            base.Dispose(disposing);
        }
    }
}
