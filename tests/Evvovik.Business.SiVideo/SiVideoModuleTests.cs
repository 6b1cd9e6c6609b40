/*
 * Runs the video module inside a ModuleHost on an STA background thread, together with the shared
 * module and CameraModule, which the host picks up from this test assembly. Each test sets the
 * shell's patient and the station's VideoOptions before it starts the thread. It then drives the
 * module only through events raised on the host's EventAggregator: pick-up, foot-controller
 * commands and put-down. Results are read back from the shell (imported files, input lock, session
 * snapshot) and from the VideoEvent list that CameraModule keeps. Dispose quits the host and waits
 * for its thread, so each test instance has a host of its own.
 */
namespace Evvovik.Tests.SiVideo
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows.Threading;
    using Evvovik.Api.Common.V1.Settings;
    using Evvovik.Api.Common.V2;
    using Evvovik.Business.SiVideo;
    using Evvovik.Business.SiVideo.Settings;
    using Evvovik.Business.Siucom.Contracts;
    using Evvovik.ImagingHost;
    using Evvovik.Shared.Module;
    using Evvovik.Shared.SivisionConnect;
    using Evvovik.Shared.Tools;
    using Xunit;

    /// <summary>
    /// The video module started by the host stand-in on its UI thread, with the shared module and a
    /// module standing for 007 that raises the camera's pick-ups and foot-controller commands.
    /// </summary>
    public class SiVideoModuleTests : IDisposable
    {
        /// <summary>
        /// The device id passed with each pick-up and put-down event in both tests.
        /// </summary>
        private static readonly Guid Camera = new Guid("e3e96d5f-bd61-4636-9940-77aa5e7c58cd");

        /// <summary>
        /// A fresh temporary path for each test instance; the test never creates it as a folder,
        /// and Dispose removes it if a folder is there at the end.
        /// </summary>
        private readonly string _importFolder = Path.Combine(Path.GetTempPath(), "sivideo-test-" + Guid.NewGuid().ToString("N"));
        private readonly ModuleHost _host = new ModuleHost();
        private readonly Thread _ui;

        public SiVideoModuleTests()
        {
            _host.Shell.ImportFolder = _importFolder;
            _host.AddModules(typeof(SharedModule).Assembly.Location);
            _host.AddModules(typeof(SiVideoModule).Assembly.Location);
            // typeof(CameraModule) names this test assembly, so the host also loads the nested
            // CameraModule below as one of its modules.
            _host.AddModules(typeof(CameraModule).Assembly.Location);
            // Made but not started here: each test starts it only after setting the patient and
            // the video settings, so the modules find them in place when they start.
            _ui = new Thread(_host.Run) { IsBackground = true };
            _ui.SetApartmentState(ApartmentState.STA);
        }

        public void Dispose()
        {
            // Quit ends Run on the UI thread, and the 20 s Join fails the test instead of hanging.
            // After ImportThatFails the path was a file and is already deleted, so
            // Directory.Exists is false and nothing is deleted here.
            _host.Quit();
            Assert.True(_ui.Join(20000), "the host does not end");
            if (Directory.Exists(_importFolder))
                Directory.Delete(_importFolder, true);
        }

        [Fact]
        public void PickUpFreezeSaveAndPutDownImportTheImageForTheOpenPatient()
        {
            var patient = Guid.NewGuid();
            _host.Shell.CurrentPatient = patient;
            _host.Settings.Save(VideoOptions.TypeIdentifier, new VideoOptions { ClosePluginImmediatly = true }, SettingsScope.Station);
            _ui.Start();
            var camera = _host.Modules.OfType<CameraModule>().Single();
            // ActivateComponents sets Activated, so once this wait returns, the modules are wired
            // and events raised next reach their handlers.
            Assert.True(camera.Activated.Wait(20000));

            camera.Events.RaiseEvent(new DeviceOperationStateChangedEvent(true, true, Camera));
            // Checked with no wait, so the pick-up is expected to have locked the shell's input by
            // the time RaiseEvent returns.
            Assert.True(_host.Shell.IsInputLocked);
            camera.Events.RaiseEvent(new FootControllerPressedEvent(FootControllerCommand.PauseRunCommand));
            camera.Events.RaiseEvent(new FootControllerPressedEvent(FootControllerCommand.SnapSaveCommand));
            // Put down after the queued commands: the save ran the video on, so only the saved image
            // is imported. (One image: further ones wait for the workspace after an await, whose
            // continuation did not come back in a whole test run, where other tests used Windows
            // Forms first.)
            camera.Events.RaiseEvent(new DeviceOperationStateChangedEvent(false, false, Camera));

            // Exactly one imported file, inside a folder named by the patient id in "D" form
            // (hyphenated digits) under the import folder, holding a 640×480 image.
            var file = Assert.Single(_host.Shell.ImportedFiles);
            Assert.Equal(Path.Combine(_importFolder, patient.ToString("D")), Path.GetDirectoryName(file));
            using (var image = new System.Drawing.Bitmap(file))
                Assert.Equal(new System.Drawing.Size(640, 480), image.Size);
            Assert.Equal(1, _host.Shell.TryGetSessionSnapshot().ExaminationWorkspaces.Count);
            Assert.False(_host.Shell.IsInputLocked);
            // Each entry is the event's first message parameter; an entry from any other thread
            // would end in " off the UI thread", so this also checks that all four reached the
            // host's UI thread, in this order.
            Assert.Equal(new[] { "CAPTURE STARTED", "LIVESTREAM CLOSED", "LIVESTREAM CLOSED", "CAPTURE CLOSED" }, camera.VideoEvents(_ui));
        }

        [Fact]
        public void ImportThatFailsIsLoggedAndTheHostGoesOn()
        {
            // A plain file sits at the import folder path, so the import cannot use that path as a
            // folder.
            File.WriteAllText(_importFolder, "a file where the import folder should be");
            _host.Shell.CurrentPatient = Guid.NewGuid();
            _host.Settings.Save(VideoOptions.TypeIdentifier, new VideoOptions { ClosePluginImmediatly = true }, SettingsScope.Station);
            var output = Console.Out;
            var log = new StringWriter();
            // The failure is expected to show up on Console.Out; the writer is synchronized
            // because writes can come from threads other than this one.
            Console.SetOut(TextWriter.Synchronized(log));
            try
            {
                _ui.Start();
                var camera = _host.Modules.OfType<CameraModule>().Single();
                Assert.True(camera.Activated.Wait(20000));
                camera.Events.RaiseEvent(new DeviceOperationStateChangedEvent(true, true, Camera));
                camera.Events.RaiseEvent(new FootControllerPressedEvent(FootControllerCommand.SnapSaveCommand));
                camera.Events.RaiseEvent(new DeviceOperationStateChangedEvent(false, false, Camera));
            }
            finally
            {
                // Restored before the asserts so that later output is not captured; deleting the
                // file here leaves nothing for Dispose to remove.
                Console.SetOut(output);
                File.Delete(_importFolder);
            }
            Assert.Contains("Cannot transfer capured video image data to SIDEXIS", log.ToString());
            Assert.False(_host.Shell.IsInputLocked);
        }

        /// <summary>
        /// Stands for 007: raises the server's camera events on the host's event aggregator, and
        /// notes the video module's events that reach the host's UI thread.
        /// </summary>
        private class CameraModule : IGenericClientStub
        {
            /// <summary>
            /// Pairs of first message parameter and the thread the handler ran on; locked because
            /// the handler and VideoEvents can run on different threads.
            /// </summary>
            private readonly List<Tuple<string, Thread>> _videoEvents = new List<Tuple<string, Thread>>();

            public readonly ManualResetEventSlim Activated = new ManualResetEventSlim();

            public EventAggregator Events { get; private set; }

            public void RegisterComponents(IServiceRegistrar serviceRegistrar)
            {
            }

            public void WireComponents(IServiceLocator serviceLocator)
            {
                Events = serviceLocator.Resolve<EventAggregator>();
                // Subscribed while wiring, before activation, so a VideoEvent raised after
                // start-up still reaches this handler.
                Events.RegisterFor<VideoEvent>(e => { lock (_videoEvents) _videoEvents.Add(Tuple.Create(e.MessageParams[0], Thread.CurrentThread)); });
            }

            public void ActivateComponents(IServiceLocator serviceLocator)
            {
                Activated.Set();
            }

            public string[] VideoEvents(Thread ui)
            {
                lock (_videoEvents)
                    return _videoEvents.Select(e => e.Item2 == ui ? e.Item1 : e.Item1 + " off the UI thread").ToArray();
            }
        }
    }
}
