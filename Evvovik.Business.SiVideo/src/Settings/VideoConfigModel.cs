using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DirectX.Capture;
using Evvovik.Api.Common.V1.Settings;
using Evvovik.Shared.Settings;
using Evvovik.Video.Control;
using Evvovik.Video.DirectShow;

namespace Evvovik.Business.SiVideo.Settings
{
    /// <summary>
    /// The station's video camera: the capture devices present, the camera chosen among them, and
    /// the camera stored in the settings (ConfiguredCamera), which keeps its format across sessions.
    /// </summary>
    public class VideoConfigModel : INotifyPropertyChanged
    {
        private const string ConfigurationKey = "VideoConfiguration";

        private readonly ISettingsRegistrar _settingsRegistrar;
        private readonly ISettingsGateway _settingsGateway;
        private readonly PluginSettings _pluginSettings;
        private readonly ObservableCollection<Camera> _availableCameras = new ObservableCollection<Camera>();
        private Camera _selectedCamera;

        public event PropertyChangedEventHandler PropertyChanged;

        public VideoConfigModel(ISettingsRegistrar settingsRegistrar, ISettingsGateway settingsGateway, PluginSettings pluginSettings)
        {
            _settingsRegistrar = settingsRegistrar;
            _settingsGateway = settingsGateway;
            _pluginSettings = pluginSettings;
        }

        public ObservableCollection<Camera> AvailableCameras
        {
            get { return _availableCameras; }
        }

        /// <summary>
        /// The camera last saved in the settings; null until one is saved.
        /// </summary>
        public Camera ConfiguredCamera { get; private set; }

        public Camera SelectedCamera
        {
            get { return _selectedCamera; }
            set
            {
                _selectedCamera = value;
                OnPropertyChanged("SelectedCamera");
            }
        }

        /// <summary>
        /// The selected camera is a capture device present here, whose properties can be shown.
        /// </summary>
        public bool IsSupportedCamera
        {
            get { return _selectedCamera != null && Capture.HasPropertyPage(_selectedCamera.DeviceName, "Video Capture Filter"); }
        }

        public bool HasVideoInputSelection
        {
            get { return _selectedCamera != null && Capture.HasPropertyPage(_selectedCamera.DeviceName, "Video Crossbar"); }
        }

        /// <summary>
        /// Registers the settings page and loads the stored camera.
        /// </summary>
        public void Configure()
        {
            _pluginSettings.EnsureVideoPluginSettingsSectionRegistered();
            _settingsRegistrar.Register(
                Evvovik.Shared.Properties.Resources.VideoSettingsID,
                new SettingsCategoryConfiguration<VideoConfigView>(
                    SettingsScope.Station,
                    Resources.Properties.Resources.SivideoSettings,
                    1,
                    settingsContentController => new VideoConfigView(new VideoConfigViewModel(this)),
                    view => SaveConfiguration(),
                    view => LoadConfiguration()));
            LoadConfiguration();
        }

        /// <summary>
        /// Lists the capture devices present, each as a camera in the device's own format.
        /// </summary>
        public void RetrieveCaptureDevices()
        {
            _availableCameras.Clear();
            foreach (var device in Capture.VideoInputDevices)
            {
                var format = new Capture();
                _availableCameras.Add(new Camera
                {
                    Name = device,
                    DeviceName = device,
                    PreviewWidth = format.PreviewWidth,
                    PreviewHeight = format.PreviewHeight,
                    PreviewBPP = format.PreviewBPP,
                    StillWidth = format.Width,
                    StillHeight = format.Height,
                    StillBPP = format.PreviewBPP,
                    IsActive = true,
                });
            }
            OnPropertyChanged("AvailableCameras");
        }

        /// <summary>
        /// Selects the stored camera when it is present, with its stored format.
        /// </summary>
        private void LoadConfiguration()
        {
            ConfiguredCamera = _settingsGateway.TryLoad<Camera>(ConfigurationKey, SettingsScope.Station);
            RetrieveCaptureDevices();
            var camera = _availableCameras.FirstOrDefault(cam => ConfiguredCamera != null && cam.Name == ConfiguredCamera.Name);
            if (camera != null)
                camera.Update(ConfiguredCamera);
            SelectedCamera = camera;
        }

        private void SaveConfiguration()
        {
            if (_selectedCamera == null)
                return;
            _settingsGateway.Save(ConfigurationKey, _selectedCamera, SettingsScope.Station);
            ConfiguredCamera = _selectedCamera;
        }

        public void ShowProperties()
        {
            if (_selectedCamera != null)
                Capture.ShowPropertyPage(_selectedCamera.DeviceName, "Video Capture Filter", null);
        }

        public void ShowVideoSettings()
        {
            if (_selectedCamera != null)
                Capture.ShowPropertyPage(_selectedCamera.DeviceName, "Video Capture Pin", null);
        }

        public void ShowVideoInputSelection()
        {
            if (_selectedCamera != null)
                Capture.ShowPropertyPage(_selectedCamera.DeviceName, "Video Crossbar", null);
        }

        /// <summary>
        /// Shows the live video of the selected camera in a window of its own until it is closed.
        /// </summary>
        public void TestVideo()
        {
            var camera = _selectedCamera;
            if (camera == null)
                return;
            using (var form = new Form { Text = camera.Name, Width = 660, Height = 520, StartPosition = FormStartPosition.CenterScreen })
            {
                var video = new UserControlCam { Dock = DockStyle.Fill };
                form.Controls.Add(video);
                form.Shown += (s, e) => video.StartVideoOverlay(camera.DeviceName, camera.PreviewWidth, camera.PreviewHeight, camera.PreviewBPP);
                form.FormClosed += (s, e) => video.StopVideoOverlay();
                form.ShowDialog();
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
