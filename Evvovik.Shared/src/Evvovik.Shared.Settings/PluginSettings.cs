using Evvovik.Api.Common.V1.Settings;

namespace Evvovik.Shared.Settings
{
    /// <summary>
    /// The host's settings section that the video plug-ins' pages go into (id
    /// Resources.VideoSettingsID); the modules share one instance, so it is registered once.
    /// </summary>
    public class PluginSettings
    {
        private readonly ISettingsRegistrar _settingsRegistrar;
        private readonly object _sync = new object();
        private bool _videoSectionRegistered;

        public PluginSettings(ISettingsRegistrar settingsRegistrar)
        {
            _settingsRegistrar = settingsRegistrar;
        }

        public void EnsureVideoPluginSettingsSectionRegistered()
        {
            lock (_sync)
            {
                if (_videoSectionRegistered)
                {
                    return;
                }
                _settingsRegistrar.RegisterSection(Properties.Resources.VideoSettingsID);
                _videoSectionRegistered = true;
            }
        }
    }
}
