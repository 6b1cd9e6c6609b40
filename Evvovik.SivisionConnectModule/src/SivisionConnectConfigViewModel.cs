/*
 * View model for the settings page that exposes the model's live camera collection and a header
 * text taken from resources. Each PropertyChanged event from the model is raised again with an
 * empty property name, which WPF bindings read as every property, so the whole page refreshes
 * after a merge.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Evvovik.Shared.Tools;

namespace Evvovik.SivisionConnect
{
    public class SivisionConnectConfigViewModel : ViewModelBase
    {
        private readonly SivisionConnectConfigModel _model;

        public SivisionConnectConfigViewModel(SivisionConnectConfigModel model)
        {
            _model = model;
            _model.PropertyChanged += OnModelPropertyChanged;
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(string.Empty);
        }

        public string DisplayOfSivisionConnectSettingsText
        {
            get { return Evvovik.SivisionConnect.Resources.Properties.Resources.SivisionConnectSettingsHeader; }
        }

        public ObservableCollection<CameraModel> CameraConfigurations
        {
            get { return _model.CameraCollection; }
        }
    }
}
