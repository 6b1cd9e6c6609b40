/*
 * A WinForms box that shows the state of the hosting Windows service, lets an admin start or stop
 * it, and shows the server's configuration in a property grid for editing. The constructor starts
 * a thread-pool loop that calls RefreshData(false) until the control is disposed. Setting
 * UserIsAdmin, pressing Refresh and a ConfigurationChanged notification each call
 * RefreshData(true), which also reloads the grid. Management hands the client to a BoxRefresh
 * helper, which is also given how to attach and detach ConfigurationChanged. A stop started here
 * sets _stopping; a later refresh that sees Stopped clears it and raises ServiceStopped.
 */
namespace Evvovik.SivisionConnect.ManagementConsole.Controls
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Xml.Serialization;
    using System.Windows.Forms;

    using Evvovik.Diagnostics;
    using Management = Evvovik.SivisionConnect.Management;
    using System.ServiceProcess;
    using Evvovik.SivisionConnect.Client.Management;

    public partial class ServerAdministrationBox : System.Windows.Forms.UserControl, IManagementConsoleBox
    {
        #region Fields
        /// <summary>
        /// One static logger shared by every instance of the box.
        /// </summary>
        static IAppLog AppLog = AppLogManager.GetLogger(typeof(ServerAdministrationBox));

        bool _UserIsAdmin;
        /// <summary>
        /// Kept as object and cast to SivisionConnectManagementClient where it is used; if the cast
        /// fails, the result is null.
        /// </summary>
        object _Management;
        readonly BoxRefresh Refresher;
        /// <summary>
        /// Cleared on every successful status read, so a service that disappears again is logged
        /// again.
        /// </summary>
        private bool HostingWindowsServiceNotFoundLogged;
        #endregion

        #region Management Server Administration

        public ServerAdministrationBox()
        {
            // BoxRefresh receives the full refresh action plus lambdas that add and remove
            // ConfigurationChanged on a callback object; when it calls them is up to BoxRefresh.
            Refresher = new BoxRefresh(this, () => RefreshData(true),
                callback => callback.ConfigurationChanged += ConfigurationChanged,
                callback => callback.ConfigurationChanged -= ConfigurationChanged);
            InitializeComponent();
            // In the designer the box returns here, so no polling thread is started.
            if (this.DesignMode || LicenseManager.UsageMode == LicenseUsageMode.Designtime) {
                return;
            }

            System.Threading.ThreadPool.QueueUserWorkItem(
                state =>
                {
                    System.Threading.AutoResetEvent autoResetEvent = new System.Threading.AutoResetEvent(false);
                    // Signalling the event on Disposed wakes the loop at once instead of after the
                    // next timeout; the handle checks keep Set off a closed handle.
                    Disposed += (s, e) =>
                    {
                        if (!autoResetEvent.SafeWaitHandle.IsClosed && !autoResetEvent.SafeWaitHandle.IsInvalid)
                            autoResetEvent.Set();
                    };
                    while (!IsDisposed)
                    {
                        // WaitOne returns true only when signalled, which ends the loop; a 2500 ms
                        // timeout returns false and leads to a status refresh.
                        if (autoResetEvent.WaitOne(2500))
                            break;
                        // This runs on a pool thread; RefreshData moves the call to the UI thread
                        // itself.
                        RefreshData(false);
                    }
                    autoResetEvent.Dispose();
                });
        }


        /// <summary>
        /// Another name for Management, so setting either one reaches the Refresher.
        /// </summary>
        public object ManagementService
        {
            get { return Management; }
            set { Management = value; }
        }

        public bool UserIsAdmin
        {
            get { return _UserIsAdmin; }
            set
            {
                _UserIsAdmin = value;
                if (value)
                {
                    AppLog.WriteEntry(this, AppLogEntryType.Info, @"User is Admin - enable admin controls!");
                }
                // Enabled here whatever the status; RefreshData(true) below narrows it to the
                // Stopped and Running states.
                button_ServiceControl.Enabled = value;

                RefreshData(true);
            }
        }

        public object Management
        {
            get { return _Management; }
            // The field is stored first, then the same value is passed to the Refresher.
            set { Refresher.Management(_Management = value); }
        }

        /// <summary>
        /// Shows the state of the hosting Windows service (the poll comes here every 2.5 seconds)
        /// and raises ServiceStopped once a stop asked for here has ended. With
        /// reloadConfiguration the server's configuration is read into the grid again, editable
        /// for admins only. Calls from other threads move to the UI thread; before the box has a
        /// window there is nothing to show.
        /// </summary>
        void RefreshData(bool reloadConfiguration)
        {
            // A true result means the call was moved or dropped, so this call does nothing more.
            if (BoxRefresh.Deferred(this, new Action<bool>(RefreshData), reloadConfiguration))
                return;

            try
            {
                // Refresh drops the cached status, so Status reads the current state.
                m_serviceController.Refresh();
                var status = m_serviceController.Status;
                textBox_ServiceStatus.Text = status.ToString();
                // Only Stopped and Running enable the button, matching the two cases that
                // button_ServiceControl_Click acts on.
                button_ServiceControl.Enabled = UserIsAdmin
                    && (status == ServiceControllerStatus.Stopped || status == ServiceControllerStatus.Running);
                HostingWindowsServiceNotFoundLogged = false;
                // Example: an admin stops a Running service, polls see StopPending, then Stopped,
                // and ServiceStopped is raised once before _stopping is cleared.
                if (_stopping && status == ServiceControllerStatus.Stopped)
                {
                    _stopping = false;
                    ServiceStopped?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                // No such service, or no service manager at all (Mono): said in the box, logged once.
                textBox_ServiceStatus.Text = Properties.Resources.WindowsServiceNotFound;
                if (!HostingWindowsServiceNotFoundLogged)
                {
                    HostingWindowsServiceNotFoundLogged = true;
                    AppLog.WriteEntry(this, AppLogEntryType.Warning, @"Windows service not found: " + ex.Message);
                }
            }

            if (reloadConfiguration)
            {
                var client = _Management as SivisionConnectManagementClient;
                var configuration = client.Synchronized(service => service.GetConfiguration(), true);
                // Read-only is set before the object is selected, so a non-admin never gets an
                // editable grid.
                propertyGrid1.IsReadOnly = !UserIsAdmin;
                propertyGrid1.SelectedObject = configuration;
                // Apply is offered only to an admin, and only when a configuration came back.
                button_Apply.Enabled = UserIsAdmin && (configuration != null);
            }
        }

        /// <summary>
        /// Sends the edited configuration to the server and shows what the server made of it.
        /// Values that the configuration's own validators refuse never reach it; a refusal by the
        /// server is logged and shown.
        /// </summary>
        private void button_Apply_Click(object sender, EventArgs e)
        {
            // If the grid holds no Configuration, the check below throws into the catch.
            var configuration = propertyGrid1.SelectedObject as Management.Configuration;
            var client = _Management as SivisionConnectManagementClient;
            try
            {
                if ((configuration == null) || (client == null) || (client.Service == null))
                    throw new InvalidOperationException("No configuration or no connection to the management service");
                // The grid then shows the configuration returned by SetConfiguration, not the
                // edited one.
                propertyGrid1.SelectedObject = client.Synchronized(service => service.SetConfiguration(configuration));
            }
            catch (Exception ex)
            {
                // The full exception, stack included, goes to the log; the user sees only the
                // resource message.
                AppLog.WriteEntry(this, AppLogEntryType.Error, @"Could not update configuration: " + ex);
                MessageBox.Show(
                    Properties.Resources.CouldNotUpdateConfiguration_Message,
                    Properties.Resources.Error_Title,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        void ConfigurationChanged(object sender, Management.ConfigurationChangedEventArgs e)
        {
            // We're in the main gui thread;
            // read the config again from service
            RefreshData(true);
        }

        /// <summary>
        /// Indicates that the service has been stopped. It should
        /// close any open management console ASAP.
        /// </summary>
        public event EventHandler ServiceStopped;

        /// <summary>
        /// Set only by a stop request from this box; cleared when a refresh sees Stopped or when
        /// the request fails.
        /// </summary>
        bool _stopping = false;

        /// <summary>
        /// Created in InitializeComponent with the service name already given.
        /// </summary>
        ServiceController m_serviceController;

        private void button_ServiceControl_Click(object sender, EventArgs e)
        {
            // Disabled first so a second click cannot send another command; the next refresh or
            // the catch below turns it back on.
            button_ServiceControl.Enabled = false;
            try
            {
                switch (m_serviceController.Status)
                {
                    case ServiceControllerStatus.Stopped:
                        {
                            m_serviceController.Start();
                            break;
                        }
                    case ServiceControllerStatus.Running:
                        {
                            _stopping = true;
                            m_serviceController.Stop();
                            break;
                        }
                    // Pending states are ignored; the button stays disabled until a poll sees
                    // Stopped or Running.
                    default:
                        {
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // A failed stop must not later raise ServiceStopped.
                _stopping = false;
                // Anyway, this will not succeed if we're running without admin permissions!
                if (UserIsAdmin)
                    button_ServiceControl.Enabled = true;
                MessageBox.Show(
                    string.Format(CultureInfo.CurrentUICulture, Properties.Resources.CouldNotControlWindowsService, ex.Message),
                    Properties.Resources.Error_Title,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                AppLog.WriteEntry(this, AppLogEntryType.Critical, @"Windows service not found!");
                return;
            }
        }

        /// <summary>
        /// Reloads both the service state and the configuration.
        /// </summary>
        private void button_Refresh_Click(object sender, EventArgs e)
        {
            RefreshData(true);
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// base.Dispose raises Disposed, which signals the polling loop to end.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Layout and texts come from the control's resources; the control fields are assigned
        /// here, before the constructor checks for design mode.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerAdministrationBox));
            this.button_ServiceControl = new System.Windows.Forms.Button();
            this.textBox_ServiceStatus = new System.Windows.Forms.TextBox();
            // Named in the constructor: Mono's ServiceName setter closes the controller first, which it does not implement.
            this.m_serviceController = new System.ServiceProcess.ServiceController("SivisionConnectServer");
            this.propertyGrid1 = new Evvovik.SivisionConnect.ManagementConsole.Controls.ReadOnlyPropertyGrid();
            this.button_Apply = new System.Windows.Forms.Button();
            this.button_Refresh = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBoxConfiguration = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.groupBoxConfiguration.SuspendLayout();
            this.SuspendLayout();
            // 
            // button_ServiceControl
            // 
            resources.ApplyResources(this.button_ServiceControl, "button_ServiceControl");
            this.button_ServiceControl.Name = "button_ServiceControl";
            this.button_ServiceControl.UseVisualStyleBackColor = true;
            this.button_ServiceControl.Click += new System.EventHandler(this.button_ServiceControl_Click);
            // 
            // textBox_ServiceStatus
            // 
            resources.ApplyResources(this.textBox_ServiceStatus, "textBox_ServiceStatus");
            this.textBox_ServiceStatus.Name = "textBox_ServiceStatus";
            this.textBox_ServiceStatus.ReadOnly = true;
            // 
            // propertyGrid1
            // 
            resources.ApplyResources(this.propertyGrid1, "propertyGrid1");
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.ToolbarVisible = false;
            // 
            // button_Apply
            // 
            resources.ApplyResources(this.button_Apply, "button_Apply");
            this.button_Apply.Name = "button_Apply";
            this.button_Apply.UseVisualStyleBackColor = true;
            this.button_Apply.Click += new System.EventHandler(this.button_Apply_Click);
            // 
            // button_Refresh
            // 
            resources.ApplyResources(this.button_Refresh, "button_Refresh");
            this.button_Refresh.Name = "button_Refresh";
            this.button_Refresh.UseVisualStyleBackColor = true;
            this.button_Refresh.Click += new System.EventHandler(this.button_Refresh_Click);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.textBox_ServiceStatus);
            this.groupBox1.Controls.Add(this.button_ServiceControl);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // groupBoxConfiguration
            // 
            resources.ApplyResources(this.groupBoxConfiguration, "groupBoxConfiguration");
            this.groupBoxConfiguration.Controls.Add(this.propertyGrid1);
            this.groupBoxConfiguration.Controls.Add(this.button_Apply);
            this.groupBoxConfiguration.Controls.Add(this.button_Refresh);
            this.groupBoxConfiguration.Name = "groupBoxConfiguration";
            this.groupBoxConfiguration.TabStop = false;
            // 
            // ServerAdministrationBox
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxConfiguration);
            this.Controls.Add(this.groupBox1);
            this.Name = "ServerAdministrationBox";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBoxConfiguration.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button button_ServiceControl;
        private System.Windows.Forms.TextBox textBox_ServiceStatus;
        /// <summary>
        /// Its IsReadOnly is switched by RefreshData according to UserIsAdmin.
        /// </summary>
        private Evvovik.SivisionConnect.ManagementConsole.Controls.ReadOnlyPropertyGrid propertyGrid1;
        private System.Windows.Forms.Button button_Apply;
        private System.Windows.Forms.Button button_Refresh;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBoxConfiguration;

        #endregion
    }
}
