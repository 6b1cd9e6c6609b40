/*
 * Presents the video device settings to a WPF view by wrapping a VideoConfigModel, which holds the
 * actual camera list, the selection and the device dialogs. Properties read the model on every get
 * and store nothing themselves, and commands forward straight to model methods. Change notices
 * from the model are passed on under the same property name, and a new camera selection refreshes
 * every binding at once.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

using Evvovik.Shared.Tools;
using Evvovik.Video.DirectShow;

namespace Evvovik.Business.SiVideo.Settings
{
    public class VideoConfigViewModel : ViewModelBase
    {
        #region fields

        private readonly VideoConfigModel _model;

        #endregion

        #region constructors

        public VideoConfigViewModel(VideoConfigModel model)
        {
            _model = model;
            // The handler is attached for the lifetime of the view model and is never detached
            // here, so the model keeps this instance reachable.
            _model.PropertyChanged += OnModelPropertyChanged;
        }

        #endregion

        #region properties

        public ObservableCollection<Camera> AvailableCameras
        {
            get { return _model.AvailableCameras; }
        }

        public Camera SelectedCamera
        {
            get { return _model.SelectedCamera; }

            set
            {
                if (_model.SelectedCamera == value) return;

                _model.SelectedCamera = value;
                // An empty property name tells WPF that all properties changed, so VideoSize,
                // DeviceCanBeEdited, DeviceCanBeTested and DeviceHasVideoinputSelection are read
                // again for the new camera.
                RaisePropertyChanged(string.Empty);
            }
        }

        public string VideoSize
        {
            get
            {
                if (_model.SelectedCamera != null)
                {
                    // The camera's preview width and height fill the placeholders of a localized
                    // resource string.
                    return string.Format(Resources.Properties.Resources.VideoSignalDimension,
                                              _model.SelectedCamera.PreviewWidth,
                                              _model.SelectedCamera.PreviewHeight);
                }

                // With no camera selected the label is blank rather than null.
                return string.Empty;
            }
        }

        public bool DeviceCanBeEdited
        {
            get { return _model.IsSupportedCamera; }
        }

        public bool DeviceCanBeTested
        {
            get
            {
                if (_model.SelectedCamera == null) return false;

                // Testing needs both a selected camera and a non-empty camera list.
                return _model.AvailableCameras.Any();
            }
        }

        public bool DeviceHasVideoinputSelection
        {
            get { return _model.HasVideoInputSelection; }
        }

        #endregion

        #region commands

        public ICommand PropertiesCommand
        {
            // Each get builds a new command instance around the same private method.
            get { return new UiCommand(ShowProperties); }
        }

        public ICommand VideoSettingsCommand
        {
            get { return new UiCommand(ShowVideoSettings); }
        }

        public ICommand TestCommand
        {
            get { return new UiCommand(TestVideo); }
        }

        public ICommand VideoInputSelectionCommand
        {
            get { return new UiCommand(ShowVideoInputSelection); }
        }

        #endregion

        #region methods

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The model's property name is forwarded unchanged, so only view-model properties that
            // share that name are refreshed.
            RaisePropertyChanged(e.PropertyName);
        }

        private void ShowProperties()
        {
            _model.ShowProperties();
        }

        private void ShowVideoSettings()
        {
            _model.ShowVideoSettings();
        }

        private void TestVideo()
        {
            _model.TestVideo();
        }

        private void ShowVideoInputSelection()
        {
            _model.ShowVideoInputSelection();
        }

        #endregion
    }
}
