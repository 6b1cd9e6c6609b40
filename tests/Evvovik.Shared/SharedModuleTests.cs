/*
 * Checks that PluginSettings registers the shared video settings section only once, however often
 * it is asked, and that the section really exists afterwards.
 */
namespace Evvovik.Tests.SharedModule
{
    using System;
    using Evvovik.Api.Common.V1.Settings;
    using Evvovik.ImagingHost;
    using Evvovik.Shared.Settings;
    using Xunit;

    public class SharedModuleTests
    {
        [Fact]
        public void PluginSettingsRegistersTheVideoSectionOnceForAllModules()
        {
            var settings = new MemorySettings(new ConsoleLoggerFactory());
            var pluginSettings = new PluginSettings(settings);

            pluginSettings.EnsureVideoPluginSettingsSectionRegistered();
            pluginSettings.EnsureVideoPluginSettingsSectionRegistered();
            settings.Register(Evvovik.Shared.Properties.Resources.VideoSettingsID,
                              new SettingsCategoryConfiguration<object>(SettingsScope.Station, "page", 1, c => null, v => { }, v => { }));

            // A category registered under the video ID shows the section is in place, and asking
            // to register that same section again then throws.
            Assert.Throws<InvalidOperationException>(() => settings.RegisterSection(Evvovik.Shared.Properties.Resources.VideoSettingsID));
        }
    }
}
