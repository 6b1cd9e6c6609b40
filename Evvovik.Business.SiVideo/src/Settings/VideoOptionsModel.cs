/*
 * Holds the plug-in's station-wide options and their settings page. Configure registers the page
 * as entry 3 under the shared video settings ID and loads the stored options at once; the page's
 * save and load callbacks then write and reread Options. Options is never null: the constructor
 * sets defaults, and loading falls back to defaults when nothing is stored. The page's content
 * controller is kept when the page is created, so HasModifiedOptions can mark the page changed;
 * until then that call does nothing.
 */
using System.ComponentModel;
using Evvovik.Api.Common.V1.Settings;
using Evvovik.Shared.Settings;

namespace Evvovik.Business.SiVideo.Settings
{
    /// <summary>
    /// The video plug-in's options, stored in the settings under VideoOptions.TypeIdentifier, and
    /// their settings page.
    /// </summary>
    public class VideoOptionsModel : INotifyPropertyChanged
    {
        private readonly ISettingsRegistrar _settingsRegistrar;
        private readonly ISettingsGateway _settingsGateway;
        private readonly PluginSettings _pluginSettings;
        /// <summary>
        /// Null until the settings host builds the page; set in the page factory and read only by
        /// HasModifiedOptions.
        /// </summary>
        private ISettingsContentController _settingsContentController;

        public event PropertyChangedEventHandler PropertyChanged;

        public VideoOptionsModel(ISettingsRegistrar settingsRegistrar, ISettingsGateway settingsGateway, PluginSettings pluginSettings)
        {
            _settingsRegistrar = settingsRegistrar;
            _settingsGateway = settingsGateway;
            _pluginSettings = pluginSettings;
            // Defaults, so Options is readable before Configure has loaded anything.
            Options = new VideoOptions();
        }

        public VideoOptions Options { get; private set; }

        /// <summary>
        /// Registers the settings page and loads the stored options.
        /// </summary>
        public void Configure()
        {
            _pluginSettings.EnsureVideoPluginSettingsSectionRegistered();
            _settingsRegistrar.Register(
                Evvovik.Shared.Properties.Resources.VideoSettingsID,
                new SettingsCategoryConfiguration<VideoOptionsView>(
                    SettingsScope.Station,
                    Resources.Properties.Resources.VideoOptions,
                    3,
                    settingsContentController =>
                    {
                        // Replaced each time the host builds the page, so HasModifiedOptions
                        // reaches the page currently shown.
                        _settingsContentController = settingsContentController;
                        return new VideoOptionsView(new VideoOptionsViewModel(this));
                    },
                    view => SaveOptions(),
                    view => LoadOptions()));
            // Loaded at once so Options holds the stored values before the page is ever opened.
            LoadOptions();
        }

        /// <summary>
        /// Tells the open settings page that the options were changed.
        /// </summary>
        public void HasModifiedOptions()
        {
            if (_settingsContentController != null)
                _settingsContentController.UpdateState(true, true);
        }

        private void LoadOptions()
        {
            // Loading assigns a new object, so code still holding the previous Options keeps the
            // old values; the change notification lets bindings pick up the new instance.
            Options = _settingsGateway.TryLoad<VideoOptions>(VideoOptions.TypeIdentifier, SettingsScope.Station) ?? new VideoOptions();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Options"));
        }

        private void SaveOptions()
        {
            // Same key and scope as LoadOptions, so the next load returns exactly what is saved
            // here.
            _settingsGateway.Save(VideoOptions.TypeIdentifier, Options, SettingsScope.Station);
        }
    }
}
