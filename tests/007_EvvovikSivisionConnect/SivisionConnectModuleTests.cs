namespace Evvovik.Tests.SivisionConnectModule
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;
    using Evvovik.ImagingHost;
    using Evvovik.Api.Common.V1.Settings;
    using Evvovik.Shared.Settings;
    using Evvovik.Shared.SivisionConnect;
    using Evvovik.Shared.Tools;
    using Evvovik.SivisionConnect;
    using Evvovik.SivisionConnect.Camera;
    using Evvovik.SivisionConnect.Management;
    using Xunit;
    using CameraCommand = Evvovik.SivisionConnect.Camera.FootControllerCommand;
    using FootControllerCommand = Evvovik.Shared.SivisionConnect.FootControllerCommand;

    /// <summary>
    /// The module's client models, with the server's callbacks handed to their clients' callback
    /// handlers as WCF hands them in.
    /// </summary>
    public class SivisionConnectModuleTests
    {
        private static T Callback<T>(object model, string clientField)
        {
            var client = model.GetType().GetField(clientField, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(model);
            return (T)client.GetType().GetProperty("Callback").GetValue(client);
        }

        [Fact]
        public void CameraCallbacksComeOutAsPickUpAndFootControllerEventsThatTheVideoModuleActsOn()
        {
            var aggregator = new EventAggregator(new ConsoleLoggerFactory());
            var events = new BlockingCollection<object>();
            aggregator.RegisterFor<DeviceOperationStateChangedEvent>(events.Add);
            aggregator.RegisterFor<FootControllerPressedEvent>(events.Add);
            var model = new CameraClientModel(new ConsoleLoggerFactory(), aggregator);
            var callback = Callback<ISivisionConnectCameraServiceCallback>(model, "_cameraClient");
            var device = Guid.NewGuid();

            callback.OperationStateChanged(new OperationStateChangedEventArgs(device, new OperationState(true, true)));
            callback.FootControllerPressed(new FootControllerPressedEventArgs(CameraCommand.Shutdown));
            callback.FootControllerPressed(new FootControllerPressedEventArgs(CameraCommand.Increment));
            callback.FootControllerPressed(new FootControllerPressedEventArgs(CameraCommand.Decrement));

            var pickUp = Assert.IsType<DeviceOperationStateChangedEvent>(events.Take());
            Assert.Equal(device, pickUp.DeviceId);
            Assert.True(pickUp.IsPickedUp && pickUp.IsActivated);
            Assert.Equal(FootControllerCommand.SnapSaveCommand, Assert.IsType<FootControllerPressedEvent>(events.Take()).Command);
            Assert.Equal(FootControllerCommand.PauseRunCommand, Assert.IsType<FootControllerPressedEvent>(events.Take()).Command);
            Assert.Equal(0, events.Count);
        }

        [Fact]
        public void ServerConfigurationIsPublishedAsTheDentalUnitAddressAndAgainOnRequest()
        {
            var aggregator = new EventAggregator(new ConsoleLoggerFactory());
            var addresses = new BlockingCollection<string>();
            aggregator.RegisterFor<DentalUnitIpAddressChangedEvent>(e => addresses.Add(e.DentalUnitIpAddress));
            var model = new ManagementClient(new ConsoleLoggerFactory(), aggregator);
            var callback = Callback<ISivisionConnectManagementServiceCallback>(model, "_managementClient");

            aggregator.RaiseEvent(new IpAddressRequestedEvent());
            callback.ConfigurationChanged(new ConfigurationChangedEventArgs(new Configuration { DentalUnitIpAddress = "127.0.0.1" }));
            aggregator.RaiseEvent(new IpAddressRequestedEvent());

            Assert.Equal(new[] { "127.0.0.1", "127.0.0.1" }, addresses.ToArray());
        }

        private class CameraList : CameraClientModel
        {
            public CameraList() : base(new ConsoleLoggerFactory(), new EventAggregator(new ConsoleLoggerFactory()))
            {
            }

            public void Change(params CameraModel[] cameras)
            {
                OnCameraListChangedEvent(cameras.ToList());
            }
        }

        [Fact]
        public void CameraListIsMergedWithTheStoredChoicesNewCamerasEnabled()
        {
            var stored = Guid.NewGuid();
            var added = Guid.NewGuid();
            var settings = new MemorySettings(new ConsoleLoggerFactory());
            settings.Save(CameraConfiguration.TypeIdentifier,
                          new CameraConfiguration { CameraConfigurations = new ObservableCollection<CameraModel> { new CameraModel(stored, "stored", false) } },
                          SettingsScope.Station);
            var cameras = new CameraList();
            var model = new SivisionConnectConfigModel(cameras, settings, new ConsoleLoggerFactory(), settings, new DispatcherContext(), new PluginSettings(settings));

            cameras.Change(new CameraModel(added, "added", false), new CameraModel(stored, "stored", true));

            Assert.Equal(new[] { added, stored }, model.CameraCollection.Select(camera => camera.Id));
            Assert.Equal(new[] { true, false }, model.CameraCollection.Select(camera => camera.Enabled));
        }
    }
}
