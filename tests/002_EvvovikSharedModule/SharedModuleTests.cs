namespace Evvovik.Tests.SharedModule
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows.Threading;
    using Evvovik.Api.Common.V1.Settings;
    using Evvovik.ImagingHost;
    using Evvovik.Shared.Settings;
    using Evvovik.Shared.SivisionConnect;
    using Evvovik.Shared.Tools;
    using Xunit;

    public class SharedModuleTests
    {
        [Fact]
        public void EventAggregatorCallsTheHandlersOfTheRaisedTypeOnly()
        {
            var aggregator = new EventAggregator(new ConsoleLoggerFactory());
            var calls = new List<string>();
            aggregator.RegisterFor<FootControllerPressedEvent>(e => calls.Add("first " + (int)e.Command));
            aggregator.RegisterFor<DeviceOperationStateChangedEvent>(e => calls.Add("device"));
            aggregator.RegisterFor<FootControllerPressedEvent>(e => calls.Add("second " + (int)e.Command));

            aggregator.RaiseEvent(new FootControllerPressedEvent(FootControllerCommand.SnapSaveCommand));
            aggregator.RaiseEvent(new IpAddressRequestedEvent());

            Assert.Equal(new[] { "first 2", "second 2" }, calls);
        }

        [Fact]
        public void DispatcherContextMadeOnABackgroundThreadRunsOnTheUiDispatcher()
        {
            int uiThread = 0;
            var ready = new ManualResetEventSlim();
            var ui = new Thread(() =>
            {
                uiThread = Thread.CurrentThread.ManagedThreadId;
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    new DispatcherContext();
                    ready.Set();
                }));
                Dispatcher.Run();
            }) { IsBackground = true };
            ui.Start();
            Assert.True(ready.Wait(5000));

            int invokedOn = 0;
            new DispatcherContext().Invoke(() => invokedOn = Thread.CurrentThread.ManagedThreadId);
            var begun = new ManualResetEventSlim();
            int begunOn = 0;
            new DispatcherContext().BeginInvoke(() => { begunOn = Thread.CurrentThread.ManagedThreadId; begun.Set(); });

            Assert.True(begun.Wait(5000));
            Assert.Equal(uiThread, invokedOn);
            Assert.Equal(uiThread, begunOn);
        }

        [Fact]
        public void PluginSettingsRegistersTheVideoSectionOnceForAllModules()
        {
            var settings = new MemorySettings(new ConsoleLoggerFactory());
            var pluginSettings = new PluginSettings(settings);

            pluginSettings.EnsureVideoPluginSettingsSectionRegistered();
            pluginSettings.EnsureVideoPluginSettingsSectionRegistered();
            settings.Register(Evvovik.Shared.Properties.Resources.VideoSettingsID,
                              new SettingsCategoryConfiguration<object>(SettingsScope.Station, "page", 1, c => null, v => { }, v => { }));

            Assert.Throws<InvalidOperationException>(() => settings.RegisterSection(Evvovik.Shared.Properties.Resources.VideoSettingsID));
        }
    }
}
