namespace Evvovik.Tests.SiVideo
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Threading;
    using Evvovik.Business.SiVideo;
    using Evvovik.Business.SiVideo.Presentation;
    using Evvovik.Business.SiVideo.Settings;
    using Evvovik.Business.Siucom.Contracts;
    using Evvovik.ImagingHost;
    using Evvovik.Shared.Module;
    using Evvovik.Shared.SivisionConnect;
    using Evvovik.Shared.Tools;
    using Xunit;

    /// <summary>
    /// The video module in the host stand-in, on a UI thread of its own. Mono has no WPF main window,
    /// so the module's Init cannot make the video window: the test hands it one, as Init would.
    /// </summary>
    public class SiVideoModuleTests : IDisposable
    {
        private static readonly Guid Camera = new Guid("e3e96d5f-bd61-4636-9940-77aa5e7c58cd");
        private static readonly BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        private readonly Thread _ui;
        private readonly Dispatcher _dispatcher;
        private readonly DispatcherFrame _frame = new DispatcherFrame();
        private readonly object _otherUiDispatcher;
        private readonly ModuleHost _host;
        private readonly SiVideoModule _module;
        private readonly VideoHostForm _form;
        private readonly EventAggregator _events;
        private readonly List<string> _videoEvents = new List<string>();
        private readonly string _importFolder = Path.Combine(Path.GetTempPath(), "sivideo-test-" + Guid.NewGuid().ToString("N"));

        public SiVideoModuleTests()
        {
            AppDomain.CurrentDomain.AssemblyResolve += Program.ResolveWpfStandIn;
            var ready = new ManualResetEventSlim();
            Dispatcher dispatcher = null;
            _ui = new Thread(() =>
            {
                dispatcher = Dispatcher.CurrentDispatcher;
                ready.Set();
                // The WPF loop of the host also pumps the Windows Forms windows' messages.
                var pump = new DispatcherTimer(TimeSpan.FromMilliseconds(20), DispatcherPriority.Background,
                                               (s, e) => System.Windows.Forms.Application.DoEvents(), dispatcher);
                pump.Start();
                // A frame of its own: Mono's Dispatcher.Run can run on one thread of the process only.
                Dispatcher.PushFrame(_frame);
            }) { IsBackground = true };
            _ui.SetApartmentState(ApartmentState.STA);
            _ui.Start();
            Assert.True(ready.Wait(5000));
            _dispatcher = dispatcher;
            // The module's handlers run on the dispatcher of the first UI thread; another test may
            // have made one before, so this one is set as that thread.
            var uiDispatcher = typeof(DispatcherContext).GetField("_uiDispatcher", BindingFlags.NonPublic | BindingFlags.Static);
            _otherUiDispatcher = uiDispatcher.GetValue(null);
            uiDispatcher.SetValue(null, _dispatcher);

            var made = OnUi(() =>
            {
                var host = new ModuleHost();
                host.Shell.ImportFolder = _importFolder;
                host.AddModules(typeof(SharedModule).Assembly.Location);
                host.AddModules(typeof(SiVideoModule).Assembly.Location);
                host.Start();
                var module = host.Modules.OfType<SiVideoModule>().Single();
                var form = new VideoHostForm(new ConsoleLogger("test"), IntPtr.Zero) { OptionsModel = (VideoOptionsModel)Field(module, "_videoOptionsModel") };
                typeof(SiVideoModule).GetField("_myVideoForm", Private).SetValue(module, form);
                // SetTempFolderName reads WMI, which Mono lacks; its name for a machine without network.
                typeof(SiVideoModule).GetField("_uniqueTempFolderName", Private).SetValue(module, "SivideoTemp_");
                var events = (EventAggregator)Field(module, "_eventAggregator");
                events.RegisterFor<VideoEvent>(e => { lock (_videoEvents) _videoEvents.Add(e.MessageParams[0]); });
                return new object[] { host, module, form, events };
            });
            _host = (ModuleHost)made[0];
            _module = (SiVideoModule)made[1];
            _form = (VideoHostForm)made[2];
            _events = (EventAggregator)made[3];
        }

        public void Dispose()
        {
            OnUi(() => { _form.StopVideo(); _form.Dispose(); return 0; });
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => _frame.Continue = false));
            typeof(DispatcherContext).GetField("_uiDispatcher", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, _otherUiDispatcher);
            if (Directory.Exists(_importFolder))
                Directory.Delete(_importFolder, true);
        }

        [Fact]
        public void PickedUpCameraOpensTheWindowWithLiveVideoAndLocksInput()
        {
            _events.RaiseEvent(new DeviceOperationStateChangedEvent(true, true, Camera));

            Assert.True(Wait(() => _form.userControlCam.IsRunning()));
            Assert.True(OnUi(() => _form.Visible));
            Assert.True(_host.Shell.IsInputLocked);
            Assert.Equal("Test picture", _form.userControlCam.CaptureDeviceName);
            Assert.True(Wait(() => VideoEvents.Contains("CAPTURE STARTED")));
        }

        [Fact]
        public void FootControllerFreezesTheVideoAndSnapsAnImageThatRunsOn()
        {
            PickUp();

            _events.RaiseEvent(new FootControllerPressedEvent(FootControllerCommand.PauseRunCommand));
            Assert.True(Wait(() => _form.userControlCam.IsPaused()));

            _events.RaiseEvent(new FootControllerPressedEvent(FootControllerCommand.SnapSaveCommand));
            Assert.True(Wait(() => _form.HasCapturedVideoImages()));
            Assert.True(Wait(() => !_form.userControlCam.IsPaused()));
            Assert.True(_form.userControlCam.IsRunning());
        }

        [Fact]
        public void PutDownSavesAFrozenFrameAndKeepsTheImagesShown_WithoutImagesItHides()
        {
            PickUp();
            _events.RaiseEvent(new FootControllerPressedEvent(FootControllerCommand.PauseRunCommand));
            Assert.True(Wait(() => _form.userControlCam.IsPaused()));

            _events.RaiseEvent(new DeviceOperationStateChangedEvent(false, false, Camera));

            Assert.False(_form.userControlCam.IsRunning());
            Assert.Equal(1, OnUi(() => _form.CheckedImages().Count()));
            Assert.True(OnUi(() => _form.Visible));
            Assert.Contains("LIVESTREAM CLOSED", VideoEvents);

            PickUp();
            _events.RaiseEvent(new DeviceOperationStateChangedEvent(false, false, Camera));
            Assert.Equal(1, OnUi(() => _form.CheckedImages().Count()));

            OnUi(() => { _form.StopVideo(); return 0; });
            PickUp();
            _events.RaiseEvent(new DeviceOperationStateChangedEvent(false, false, Camera));
            Assert.False(OnUi(() => _form.Visible));
            Assert.False(_host.Shell.IsInputLocked);
            Assert.Contains("CAPTURE CLOSED", VideoEvents);
        }

        [Fact]
        public void OkImportsTheMarkedImagesIntoATempFolder_OrForTheCurrentPatient()
        {
            ((VideoOptionsModel)Field(_module, "_videoOptionsModel")).Options.ClosePluginImmediatly = true;
            PickUp();
            Snap(3);
            OnUi(() => { _form.HandleKeyboardMessage(System.Windows.Forms.Keys.X); return 0; });

            _events.RaiseEvent(new DeviceOperationStateChangedEvent(false, false, Camera));

            var files = _host.Shell.ImportedFiles;
            Assert.Equal(2, files.Count);
            Assert.All(files, file => Assert.Equal(Path.Combine(_importFolder, "SivideoTemp_"), Path.GetDirectoryName(file)));
            using (var image = new System.Drawing.Bitmap(files[0]))
                Assert.Equal(new System.Drawing.Size(640, 480), image.Size);
            Assert.False(OnUi(() => _form.Visible));
            Assert.False(_form.HasCapturedVideoImages());

            var patient = Guid.NewGuid();
            _host.Shell.CurrentPatient = patient;
            PickUp();
            Snap(1);
            _events.RaiseEvent(new DeviceOperationStateChangedEvent(false, false, Camera));

            Assert.Equal(3, _host.Shell.ImportedFiles.Count);
            Assert.Equal(Path.Combine(_importFolder, patient.ToString("D")), Path.GetDirectoryName(_host.Shell.ImportedFiles[2]));
            Assert.Equal(1, _host.Shell.TryGetSessionSnapshot().ExaminationWorkspaces.Count);
        }

        private void PickUp()
        {
            _events.RaiseEvent(new DeviceOperationStateChangedEvent(true, true, Camera));
            Assert.True(Wait(() => _form.userControlCam.IsRunning()));
        }

        private void Snap(int count)
        {
            int before = OnUi(() => _form.CheckedImages().Count());
            for (int i = 0; i < count; i++)
                _events.RaiseEvent(new FootControllerPressedEvent(FootControllerCommand.SnapSaveCommand));
            Assert.True(Wait(() => _form.CheckedImages().Count() == before + count));
        }

        private List<string> VideoEvents
        {
            get { lock (_videoEvents) return _videoEvents.ToList(); }
        }

        private static object Field(object target, string name)
        {
            return target.GetType().GetField(name, Private).GetValue(target);
        }

        private T OnUi<T>(Func<T> action)
        {
            T value = default(T);
            Exception error = null;
            var done = new ManualResetEventSlim();
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                try { value = action(); }
                catch (Exception ex) { error = ex; }
                finally { done.Set(); }
            }));
            Assert.True(done.Wait(10000), "UI thread does not answer");
            if (error != null)
                throw new TargetInvocationException(error);
            return value;
        }

        private bool Wait(Func<bool> condition)
        {
            var until = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < until)
            {
                // Waits in the UI queue, behind the handlers queued so far.
                if (OnUi(condition))
                    return true;
                Thread.Sleep(20);
            }
            return false;
        }
    }
}
