namespace Evvovik.Tests.SivisionConnectModule
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using Evvovik.Api.Common.V1.Settings;
    using Evvovik.Api.Common.V2;
    using Evvovik.ImagingHost;
    using Evvovik.Shared.Module;
    using Evvovik.Shared.Settings;
    using Evvovik.Shared.SivisionConnect;
    using Evvovik.Shared.Tools;
    using Evvovik.SivisionConnect;
    using Evvovik.SivisionConnect.Configuration;
    using Evvovik.Tests.SivisionConnect.Server;
    using Microsoft.Win32;
    using Xunit;
    using FootControllerCommand = Evvovik.Shared.SivisionConnect.FootControllerCommand;
    using UnitFootControllerCommand = Evvovik.DentalUnitControl.Camera.FootControllerCommand;

    /// <summary>
    /// The module as the imaging host runs it, against a started server and a dental unit.
    /// </summary>
    public class SivisionConnectModuleTests
    {
        private static readonly Guid SimuCam = new Guid(ServerProcess.SimuCamId);

        /// <summary>
        /// One queue holds every event kind, so items of another type or failing match are
        /// discarded until one fits, within 20 seconds overall.
        /// </summary>
        private static T Next<T>(BlockingCollection<object> events, Func<T, bool> match)
        {
            var end = DateTime.UtcNow.AddSeconds(20);
            object item;
            while (events.TryTake(out item, TimeSpan.FromTicks(Math.Max(0, (end - DateTime.UtcNow).Ticks))))
            {
                if (item is T && match((T)item))
                    return (T)item;
            }
            throw new TimeoutException("No " + typeof(T).Name + " came");
        }

        [Fact]
        public void DentalUnitAndServerConfigurationComeOutOnTheHostsEventAggregator()
        {
            // StartedServer is created directly, not as a class fixture, so this test owns its
            // daemon; AlternatePorts is disposed first, restoring the registry while the server
            // still runs.
            using (var started = new StartedServer())
            using (new AlternatePorts(started.Server))
            {
                var dentalUnit = new SimulatedDentalUnit();
                var unit = dentalUnit.Unit;
                var management = new TestManagementClient(started.Server.ManagementPort);
                management.Connect(false);
                var host = new ModuleHost();
                // The third assembly is this test assembly, which carries VideoModule.
                host.AddModules(typeof(SharedModule).Assembly.Location);
                host.AddModules(typeof(CameraClientModel).Assembly.Location);
                host.AddModules(typeof(VideoModule).Assembly.Location);
                var video = host.Modules.OfType<VideoModule>().Single();
                // host.Run blocks this thread until Quit; the apartment is set before Start
                // because it cannot change afterwards, and IsBackground keeps a hung host from
                // holding the test process open.
                var ui = new Thread(host.Run) { IsBackground = true };
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                try
                {
                    management.Service.ConnectCameraSimulator(true, (ushort)dentalUnit.Port);
                    Assert.Equal("127.0.0.1", Next<DentalUnitIpAddressChangedEvent>(video.Events, e => true).DentalUnitIpAddress);
                    // The module mounts the cameras its settings enable: every new one.
                    ServerProcess.WaitFor(() => management.Service.GetServerConnectionState().IsDentalUnitConnected &&
                                                management.Service.GetDeviceInformation(new[] { SimuCam }).Single().MountQueue.Any(), "the dental unit and the module's mount");

                    // Pick-up and foot controller events travel from the unit through the server
                    // to the module, which republishes them on the aggregator.
                    unit.SendUserInteractionCameraEvent(true, true);
                    Next<DeviceOperationStateChangedEvent>(video.Events, e => e.DeviceId == SimuCam && e.IsPickedUp);
                    unit.SendUserInteractionFootcontrollerEvent(UnitFootControllerCommand.ShowNextPictureUp);
                    // Through the module, ShowNextPictureUp arrives as SnapSaveCommand and
                    // ShowNextPictureDown as PauseRunCommand, whereas the raw camera client in the
                    // server tests sees Increment for the first.
                    Assert.Equal(FootControllerCommand.SnapSaveCommand, Next<FootControllerPressedEvent>(video.Events, e => true).Command);
                    unit.SendUserInteractionFootcontrollerEvent(UnitFootControllerCommand.ShowNextPictureDown);
                    Assert.Equal(FootControllerCommand.PauseRunCommand, Next<FootControllerPressedEvent>(video.Events, e => true).Command);
                }
                finally
                {
                    // Waits for activation before Quit, ignoring whether the 20 seconds ran out,
                    // then turns the dental unit link off.
                    video.Activated.Wait(20000);
                    host.Quit();
                    management.Service.ConnectCameraSimulator(false, (ushort)dentalUnit.Port);
                    management.Leave();
                    dentalUnit.Dispose();
                    // false means host.Run did not return within 20 seconds of Quit.
                    Assert.True(ui.Join(20000), "the host does not end");
                }
            }
        }

        /// <summary>
        /// Stands for the video module: takes the module's events from the host's event aggregator.
        /// </summary>
        private class VideoModule : IGenericClientStub
        {
            /// <summary>
            /// Filled from whatever thread the aggregator publishes on and drained by Next on the
            /// test thread.
            /// </summary>
            public readonly BlockingCollection<object> Events = new BlockingCollection<object>();

            public readonly ManualResetEventSlim Activated = new ManualResetEventSlim();

            public void RegisterComponents(IServiceRegistrar serviceRegistrar)
            {
            }

            public void WireComponents(IServiceLocator serviceLocator)
            {
                var aggregator = serviceLocator.Resolve<EventAggregator>();
                // All three event types go into the one queue in arrival order.
                aggregator.RegisterFor<DeviceOperationStateChangedEvent>(Events.Add);
                aggregator.RegisterFor<FootControllerPressedEvent>(Events.Add);
                aggregator.RegisterFor<DentalUnitIpAddressChangedEvent>(Events.Add);
            }

            public void ActivateComponents(IServiceLocator serviceLocator)
            {
                Activated.Set();
            }
        }

        /// <summary>
        /// The registry's alternate ports, where a started server publishes its ports and where the
        /// clients without a configured port find them, set to the test server's; what stood there
        /// before is put back.
        /// </summary>
        private sealed class AlternatePorts : IDisposable
        {
            private const string Key = @"SOFTWARE\Evvovik Dental Systems\SIVISION connect";
            private readonly List<Tuple<RegistryKey, string, object>> _saved = new List<Tuple<RegistryKey, string, object>>();

            public AlternatePorts(ServerProcess server)
            {
                // Records, for both hives and both services, the port value and its timestamp
                // value as found, with null where the key or value is absent, and only then writes
                // the test server's ports.
                foreach (var hive in new[] { Registry.LocalMachine, Registry.CurrentUser })
                {
                    using (var key = hive.OpenSubKey(Key))
                    {
                        foreach (var service in new[] { "Management", "Camera" })
                        {
                            foreach (var name in new[] { "alternate" + service + "PortNumber", "alternate" + service + "PortNumber.timestamp" })
                                _saved.Add(Tuple.Create(hive, name, key == null ? null : key.GetValue(name)));
                        }
                    }
                }
                WcfConfiguration.Instance.SetAlternatePortNumber(WcfConfiguration.Instance.DefaultManagementServiceName, server.ManagementPort);
                WcfConfiguration.Instance.SetAlternatePortNumber(WcfConfiguration.Instance.DefaultCameraServiceName, server.CameraPort);
            }

            public void Dispose()
            {
                foreach (var saved in _saved)
                {
                    using (var key = saved.Item1.OpenSubKey(Key, true))
                    {
                        // Values that were absent are deleted and the others written back; a hive
                        // whose key does not exist at dispose time is left as it is.
                        if (key != null && saved.Item3 == null)
                            key.DeleteValue(saved.Item2, false);
                        else if (key != null)
                            key.SetValue(saved.Item2, saved.Item3);
                    }
                }
            }
        }

        /// <summary>
        /// Exposes the protected OnCameraListChangedEvent so the test can raise a camera list
        /// change directly.
        /// </summary>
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
            // The stored configuration holds one camera, disabled.
            settings.Save(CameraConfiguration.TypeIdentifier,
                          new CameraConfiguration { CameraConfigurations = new ObservableCollection<CameraModel> { new CameraModel(stored, "stored", false) } },
                          SettingsScope.Station);
            var cameras = new CameraList();
            var model = new SivisionConnectConfigModel(cameras, settings, new ConsoleLoggerFactory(), settings, new DispatcherContext(), new PluginSettings(settings));

            // The incoming list has a camera unknown to the settings and the stored camera
            // reported as enabled.
            cameras.Change(new CameraModel(added, "added", false), new CameraModel(stored, "stored", true));

            // The merged list keeps the incoming order, enables the new camera and keeps the
            // stored camera disabled, although the incoming list said enabled.
            Assert.Equal(new[] { added, stored }, model.CameraCollection.Select(camera => camera.Id));
            Assert.Equal(new[] { true, false }, model.CameraCollection.Select(camera => camera.Enabled));
        }
    }
}
