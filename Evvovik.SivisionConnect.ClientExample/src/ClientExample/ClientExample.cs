using System;
using System.Drawing;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using Evvovik.SivisionConnect.Camera;
using Evvovik.SivisionConnect.Client;
using Evvovik.SivisionConnect.Client.Camera;

namespace Evvovik.SivisionConnect.ClientExample
{
    /// <summary>
    /// The SDK's example of a camera client: edits the <see cref="ClientConfiguration"/> (loaded at
    /// start, saved on every change), connects a <see cref="SivisionConnectCameraClient"/> with its
    /// client key and port, mounts and activates its device and logs every callback.
    /// </summary>
    public class ClientExample : Form
    {
        /// <summary>
        /// Loaded by the field initializer, before the constructor body runs.
        /// </summary>
        private readonly ClientConfiguration _Configuration = ClientConfiguration.Load();
        private readonly SivisionConnectCameraClient _Client = new SivisionConnectCameraClient();
        private readonly PropertyGrid _PropertyGrid = new PropertyGrid { Dock = DockStyle.Fill };
        private readonly ListBox _Log = new ListBox { Dock = DockStyle.Fill, HorizontalScrollbar = true, IntegralHeight = false };

        public ClientExample()
        {
            Text = "SIVISION connect Client Example";
            ClientSize = new Size(1000, 600);

            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            AddButton(buttons, "Connect", Connect);
            AddButton(buttons, "Disconnect", Disconnect);
            // The device key is read on each click, so an edit in the grid applies to the next
            // call.
            AddButton(buttons, "Mount", () => Call("MountDevice", () => _Client.Service.MountDevice(_Configuration.DeviceKey.Id)));
            AddButton(buttons, "Unmount", () => Call("UnmountDevice", () => _Client.Service.UnmountDevice(_Configuration.DeviceKey.Id)));
            AddButton(buttons, "Activate", () => Call("ActivateDevice", () => _Client.Service.ActivateDevice(_Configuration.DeviceKey.Id)));
            AddButton(buttons, "Deactivate", () => Call("DeactivateDevice", () => _Client.Service.DeactivateDevice(_Configuration.DeviceKey.Id)));

            SplitContainer split = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
            split.Panel1.Controls.Add(_PropertyGrid);
            split.Panel2.Controls.Add(_Log);
            Controls.Add(split);
            // Docked controls are laid out in the reverse order of adding. The buttons, added
            // last, take the top, and the split fills the rest.
            Controls.Add(buttons);
            // Set after the split has been docked into the 1000-pixel client area. On the
            // container's default size, 470 would be out of range.
            split.SplitterDistance = 470;

            _PropertyGrid.SelectedObject = _Configuration;
            // Each change saves the whole configuration, off the UI thread. The log line names the
            // property and its new value.
            _PropertyGrid.PropertyValueChanged += (sender, e) => Call("Save configuration", () => { _Configuration.Save(); return e.ChangedItem.Label + " = " + e.ChangedItem.Value; });

            _Client.Connected += (sender, e) => OnConnected();
            _Client.Disconnected += (sender, e) => Log("Disconnected (reconnecting=" + e.IsReconnecting + ")");
            _Client.Callback.ServiceShuttingDown += (sender, e) => Log("ServiceShuttingDown: " + e);
            // Re-read on a pool thread, so the callback returns before the service is called.
            _Client.Callback.DeviceCollectionChanged += (sender, e) => { Log("DeviceCollectionChanged"); Call("GetDeviceCollection", GetDevices); };
            _Client.Callback.MountStateChanged += (sender, e) => Log("MountStateChanged: " + e);
            _Client.Callback.OperationStateChanged += (sender, e) => Log("OperationStateChanged: " + e);
            _Client.Callback.FootControllerPressed += (sender, e) => Log("FootControllerPressed: " + e);
        }

        private static void AddButton(FlowLayoutPanel panel, string text, Action click)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += (sender, e) => click();
            panel.Controls.Add(button);
        }

        private void Connect()
        {
            Call("Connect", () =>
            {
                // Set before Connect, so a changed port takes effect on the next connect.
                _Client.PortNumber = _Configuration.SivisionConnectPortNumber;
                _Client.Connect(new ClientKey(_Configuration.ClientKey.Id, _Configuration.ClientKey.Name));
                return _Client.State;
            });
        }

        private void Disconnect()
        {
            Call("Disconnect", () => { _Client.Disconnect(); return _Client.State; });
        }

        /// <summary>Runs after every (re)connect: hands the server the settings and lists its devices.</summary>
        private void OnConnected()
        {
            Log("Connected on port " + _Client.PortNumber);
            // One after the other: under Mono the replies of two calls at once may cross.
            ThreadPool.QueueUserWorkItem(state =>
            {
                Run("SetClientConfigurationSettings", () => { _Client.Service.SetClientConfigurationSettings(_Configuration.ClientConfigurationSettings); return _Configuration.ClientConfigurationSettings; });
                Run("GetDeviceCollection", GetDevices);
            });
        }

        private object GetDevices()
        {
            // An empty collection is logged as an empty string.
            return string.Join(", ", _Client.Service.GetDeviceCollection().Select(device => device.ToString()));
        }

        /// <summary>Runs a call off the UI thread and logs its result or its fault.</summary>
        private void Call(string name, Func<object> call)
        {
            ThreadPool.QueueUserWorkItem(state => Run(name, call));
        }

        /// <summary>Runs a call and logs its result or its fault.</summary>
        private void Run(string name, Func<object> call)
        {
            try
            {
                Log(name + ": " + call());
            }
            catch (FaultException exception)
            {
                // Only FaultException<T> has a Detail property; reflection reads it without
                // knowing T. For a plain FaultException, detail stays null.
                object detail = exception.GetType().GetProperty("Detail") != null ? exception.GetType().GetProperty("Detail").GetValue(exception, null) : null;
                Log(name + " failed: " + exception.GetType().Name + (detail != null ? " (" + detail.GetType().Name + " " + detail + ")" : string.Empty) + ": " + exception.Message);
            }
            catch (Exception exception)
            {
                Log(name + " failed: " + exception.GetType().Name + ": " + exception.Message);
            }
        }

        private void Log(string text)
        {
            string line = DateTime.Now.ToString("HH:mm:ss.fff") + "  " + text;
            // Each line also goes to the console, so lines logged before the window exists are not
            // lost.
            Console.WriteLine(line);
            // Before the handle exists, BeginInvoke would throw, so such lines reach only the
            // console.
            if (IsHandleCreated)
            {
                // Marshalled to the UI thread. Selecting the new item scrolls it into view.
                BeginInvoke((Action)(() => _Log.SelectedIndex = _Log.Items.Add(line)));
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The client is disposed with the form, which ends its connection.
            _Client.Dispose();
            base.OnFormClosed(e);
        }
    }
}
