/*
 * Binds the two plugin options to a WPF view by editing the VideoOptions held in a
 * VideoOptionsModel. Each setter skips unchanged values, writes the option, tells the model that
 * it changed, and then refreshes every binding.
 */
using System.ComponentModel;

using Evvovik.Shared.Tools;

namespace Evvovik.Business.SiVideo.Settings
{
    public class VideoOptionsViewModel : ViewModelBase
    {
        #region fields

        private readonly VideoOptionsModel _model;

        #endregion

        #region constructors

        public VideoOptionsViewModel(VideoOptionsModel model)
        {
            _model = model;
            _model.PropertyChanged += OnModelPropertyChanged;
        }

        #endregion

        #region properties

        public bool ClosePluginOption
        {
            get { return _model.Options.ClosePluginImmediatly; }

            set
            {
                if (_model.Options.ClosePluginImmediatly == value) return;

                _model.Options.ClosePluginImmediatly = value;
                // The model is notified only after the new value has been written into its
                // options.
                _model.HasModifiedOptions();
                RaisePropertyChanged(string.Empty);
            }
        }

        public bool MarkForImportOption
        {
            get { return _model.Options.SelectSavedImagesForImport; }

            set
            {
                if (_model.Options.SelectSavedImagesForImport == value) return;

                _model.Options.SelectSavedImagesForImport = value;
                _model.HasModifiedOptions();
                RaisePropertyChanged(string.Empty);
            }
        }

        #endregion

        #region methods

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The model's property name is ignored, so any change in the model refreshes both
            // options.
            RaisePropertyChanged(string.Empty);
        }

        #endregion
    }
}
