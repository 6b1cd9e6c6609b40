/*
 * Drives the management console's boxes against one started server, shared by the class through
 * the StartedServer fixture. ConsoleWindow shows the boxes in a form on its own STA thread with
 * its own message loop and hands each box the management client. It gives tests Ui to run a call
 * on that thread and Until to poll a condition there. The tests click and read controls through
 * these helpers, waiting for server callbacks, the simulator link and configuration changes rather
 * than reading them at once.
 */
namespace Evvovik.Tests.SivisionConnect.ManagementConsole
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using Evvovik.SivisionConnect;
    using Evvovik.SivisionConnect.Camera;
    using Evvovik.SivisionConnect.Management;
    using Evvovik.SivisionConnect.ManagementConsole.Controls;
    using Evvovik.Tests.SivisionConnect.Server;
    using Xunit;

    /// <summary>
    /// Boxes in a window on their own UI thread, as the console shows them, with a management client
    /// of the started server handed to them.
    /// </summary>
    internal sealed class ConsoleWindow : IDisposable
    {
        /// <summary>
        /// Twenty seconds, used as the wait for each UI call and, as whole seconds, by Until.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);
        /// <summary>
        /// Assigned on the UI thread before the shown event is set, so it is ready once the
        /// constructor returns.
        /// </summary>
        private Form _Form;

        public ConsoleWindow(TestManagementClient management, params Control[] boxes)
        {
            Management = management;
            Boxes = boxes;
            var shown = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                _Form = new Form { Width = 1200, Height = 900 };
                var panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
                panel.Controls.AddRange(boxes);
                _Form.Controls.Add(panel);
                foreach (var box in boxes)
                    box.GetType().GetProperty("Management").SetValue(box, management);
                _Form.Shown += (s, e) => shown.Set();
                // Application.Run pumps this thread's messages until the form closes; every call
                // through Ui runs here.
                Application.Run(_Form);
            }) { IsBackground = true };
            // WinForms needs a single-threaded apartment, and that can only be set before the
            // thread starts.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(shown.Wait(Timeout), "the window did not open");
        }

        public TestManagementClient Management { get; private set; }

        public Control[] Boxes { get; private set; }

        /// <summary>
        /// Runs on the UI thread; a box that blocks it (a message box) fails the test after the timeout.
        /// </summary>
        public T Ui<T>(Func<T> action)
        {
            // BeginInvoke queues the function on the form's thread; EndInvoke gives back its
            // result as an object, or rethrows what it threw.
            var result = _Form.BeginInvoke(action);
            Assert.True(result.AsyncWaitHandle.WaitOne(Timeout), "the UI thread is blocked");
            return (T)_Form.EndInvoke(result);
        }

        public void Until(Func<bool> condition, string what)
        {
            // Each poll goes through Ui, so the condition always reads controls on their own
            // thread.
            ServerProcess.WaitFor(() => Ui(condition), what, (int)Timeout.TotalSeconds);
        }

        public static T FindControl<T>(object box, string name)
        {
            // Searches nested controls too; Single fails unless exactly one control has the name.
            return (T)(object)((Control)box).Controls.Find(name, true).Single();
        }

        public void Dispose()
        {
            // Close is queued rather than awaited and ends the message loop; the client leaves
            // right after.
            _Form.BeginInvoke(new Action(_Form.Close));
            Management.Leave();
        }
    }

    /// <summary>
    /// The console's jobs against a started server (029/030): the boxes show it, the simulator plays
    /// its dental unit, the administration box changes its configuration.
    /// </summary>
    public class ConsoleTests : IClassFixture<StartedServer>
    {
        private static readonly Guid SimuCam = new Guid(ServerProcess.SimuCamId);
        private readonly ServerProcess _Server;

        public ConsoleTests(StartedServer server)
        {
            _Server = server.Server;
        }

        private ConsoleWindow Open(params Control[] boxes)
        {
            // Unlike in BoxesShowTheServer, the client is connected before the boxes get it.
            var management = new TestManagementClient(_Server.ManagementPort);
            management.Connect(false);
            return new ConsoleWindow(management, boxes);
        }

        [Fact]
        public void BoxesShowTheServer()
        {
            // A camera client registered on the server, so its key should appear in the
            // application list.
            var camera = new TestCameraClient(_Server.CameraPort, "Shown");
            camera.Connect(false);
            var server = new ServerBox();
            var applications = new ApplicationBox();
            var cameras = new CameraBox();
            var dentalUnit = new DentalUnitBox();
            var about = new AboutBox();
            try
            {
                // The boxes get their client before it connects (a console started before the
                // server): they read the server once it connects.
                using (var window = new ConsoleWindow(new TestManagementClient(_Server.ManagementPort), server, applications, cameras, dentalUnit, about))
                {
                    window.Management.Connect(false);
                    // The boxes fill asynchronously after the connect, so the first check polls;
                    // once the port shows, the other values are read directly.
                    window.Until(() => ConsoleWindow.FindControl<TextBox>(server, "textBox_Port").Text == _Server.CameraPort.ToString(), "the camera port");
                    Assert.Equal("Online", window.Ui(() => ConsoleWindow.FindControl<TextBox>(server, "textBox_IsCameraServiceAvailable").Text));
                    Assert.Equal("127.0.0.1", window.Ui(() => ConsoleWindow.FindControl<TextBox>(dentalUnit, "textBox_IpAddress").Text));
                    Assert.Contains(window.Ui(() => ConsoleWindow.FindControl<ListBox>(applications, "listBox_Applications").Items.Cast<ClientKey>().ToArray()), key => key == camera.ClientKey);
                    Assert.Contains("Evvovik.SivisionConnect.Server,", window.Ui(() => ConsoleWindow.FindControl<TextBox>(about, "textBox_ActivatedLibraries").Text));
                    // A real version, not the zero default.
                    Assert.NotEqual("0.0.0.0", window.Ui(() => ConsoleWindow.FindControl<Label>(about, "labelVersionNumber").Text));

                    // Selecting SimuCam in the list makes the property grid show that camera's
                    // attributes, which are read back in the same UI call.
                    var attributes = window.Ui(() =>
                    {
                        var list = ConsoleWindow.FindControl<ListBox>(cameras, "listBoxCameras");
                        list.SelectedItem = list.Items.Cast<DeviceInformation>().Single(device => device.DeviceKey.Id == SimuCam);
                        return ConsoleWindow.FindControl<PropertyGrid>(cameras, "propertyGrid1").SelectedObject as DeviceAttributes;
                    });
                    Assert.NotNull(attributes.SerialNumber);
                    Assert.True(window.Ui(() => ConsoleWindow.FindControl<CheckBox>(cameras, "checkBox_IsConnected").Checked));

                    // A client that leaves is gone from the list through the server's callback.
                    camera.Leave();
                    window.Until(() => ConsoleWindow.FindControl<ListBox>(applications, "listBox_Applications").Items.Count == 0, "the client list to follow");
                }
            }
            finally
            {
                // Leaves the camera client also when the test fails before the earlier Leave.
                camera.Leave();
            }
        }

        /// <summary>
        /// What the simulator sends shows in the boxes; that it reaches a camera client is the
        /// server's test (tests/Evvovik.SivisionConnect.Server).
        /// </summary>
        [Fact]
        public void SimulatorPickUpShowsInTheCameraBox()
        {
            var simulator = new CameraSimulatorBox();
            var dentalUnit = new DentalUnitBox();
            var cameras = new CameraBox();
            using (var window = Open(simulator, dentalUnit, cameras))
            {
                var start = ConsoleWindow.FindControl<Button>(simulator, "button_StartSimulation");
                // The start button is enabled once the simulator listens; after the click, the
                // server must connect to it and the dental-unit box must show the link.
                window.Until(() => start.Enabled, "the simulator to listen");
                // Ui needs a result, so the clicks return true.
                window.Ui(() => { start.PerformClick(); return true; });
                window.Until(() => ConsoleWindow.FindControl<GroupBox>(simulator, "groupBox_Camera").Enabled, "the server to connect to the simulator");
                window.Until(() => ConsoleWindow.FindControl<TextBox>(dentalUnit, "textBox_ConnectionStateDentalUnit").Text == "Connected", "the dental-unit box to show the link");

                var list = ConsoleWindow.FindControl<ListBox>(cameras, "listBoxCameras");
                // Each poll tries to select SimuCam; the assignment yields null until the camera
                // is listed, and the wait ends on the first poll that selects it.
                window.Until(() => (list.SelectedItem = list.Items.Cast<DeviceInformation>().SingleOrDefault(device => device.DeviceKey.Id == SimuCam)) != null, "the camera");
                window.Ui(() => { ConsoleWindow.FindControl<RadioButton>(simulator, "radioButton_CameraPickedUp").PerformClick(); return true; });
                // Each radio button click travels through the simulator and the server before the
                // camera box's check box follows, hence Until.
                window.Until(() => ConsoleWindow.FindControl<CheckBox>(cameras, "checkBox_IsPickedUp").Checked, "the camera box to show the pick-up");
                window.Ui(() => { ConsoleWindow.FindControl<RadioButton>(simulator, "radioButton_CameraPutDown").PerformClick(); return true; });
                window.Until(() => !ConsoleWindow.FindControl<CheckBox>(cameras, "checkBox_IsPickedUp").Checked, "the camera box to show the put-down");

                window.Ui(() => { ConsoleWindow.FindControl<Button>(simulator, "button_StopSimulation").PerformClick(); return true; });
                window.Until(() => !ConsoleWindow.FindControl<GroupBox>(simulator, "groupBox_Camera").Enabled, "the simulation to stop");
            }
        }

        [Fact]
        public void ApplySetsTheDentalUnitAddress()
        {
            var administration = new ServerAdministrationBox();
            using (var window = Open(administration))
            {
                var grid = ConsoleWindow.FindControl<PropertyGrid>(administration, "propertyGrid1");
                // The configuration grid is filled only once the user counts as admin.
                window.Ui(() => administration.UserIsAdmin = true);
                window.Until(() => grid.SelectedObject is Configuration, "the configuration");
                Assert.NotEqual(string.Empty, window.Ui(() => ConsoleWindow.FindControl<TextBox>(administration, "textBox_ServiceStatus").Text));

                var configuration = window.Ui(() => (Configuration)grid.SelectedObject);
                // The object is the one the grid shows, changed here off the UI thread before
                // Apply sends it.
                configuration.DentalUnitIpAddress = "127.0.0.3";
                window.Ui(() => { ConsoleWindow.FindControl<Button>(administration, "button_Apply").PerformClick(); return true; });
                // The test expects Apply to have reached the server by the time the click returns,
                // so the server already reports the new address.
                Assert.Equal("127.0.0.3", window.Management.Service.GetConfiguration().DentalUnitIpAddress);
                Configuration changed;
                // The server also announces the change through a callback; TryTake waits up to
                // fifteen seconds for it.
                Assert.True(window.Management.Configurations.TryTake(out changed, 15000), "the server did not tell the change");
                Assert.Equal("127.0.0.3", changed.DentalUnitIpAddress);

                // The grid holds what the server made of it; back to the address of the other tests.
                window.Ui(() => { ((Configuration)grid.SelectedObject).DentalUnitIpAddress = "127.0.0.1"; ConsoleWindow.FindControl<Button>(administration, "button_Apply").PerformClick(); return true; });
                Assert.Equal("127.0.0.1", window.Management.Service.GetConfiguration().DentalUnitIpAddress);
            }
        }
    }
}
