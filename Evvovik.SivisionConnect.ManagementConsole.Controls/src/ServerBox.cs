/*
 * Displays the camera service port and whether the camera service is available, in two read-only
 * text boxes. It wires a BoxRefresh to its RefreshData method and to two delegates that attach and
 * detach its ServerConnectionStateChanged handler. Setting Management stores the object and passes
 * it to that BoxRefresh. Each connection-state event then redraws both boxes on the UI thread
 * through BoxRefresh.Show.
 */
namespace Evvovik.SivisionConnect.ManagementConsole.Controls
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using Management = Evvovik.SivisionConnect.Management;

    public partial class ServerBox : System.Windows.Forms.UserControl
    {
        #region Fields
        object _Management;
        readonly BoxRefresh Refresher;
        #endregion

        public ServerBox()
        {
            // Both delegates name the same handler, so a subscription made on a callback can be
            // undone with the same handler.
            Refresher = new BoxRefresh(this, RefreshData,
                callback => callback.ServerConnectionStateChanged += ServerConnectionStateChanged,
                callback => callback.ServerConnectionStateChanged -= ServerConnectionStateChanged);
            InitializeComponent();
            // DesignMode is still false inside a constructor, so LicenseManager.UsageMode is
            // checked as well to detect the designer.
            if (this.DesignMode || LicenseManager.UsageMode == LicenseUsageMode.Designtime) {
                return;
            }
        }

        public object Management
        {
            get { return _Management; }
            // The field is written before Refresher receives the value, so any refresh it starts
            // already sees the new object in _Management.
            set { Refresher.Management(_Management = value); }
        }

        /// <summary>
        /// Shows the camera service's port and whether the service is available, in green when it
        /// is online and in red when it is offline or the server is out of reach. Callbacks come
        /// on WCF threads, so the work moves to the UI thread first.
        /// </summary>
        void RefreshData()
        {
            if (BoxRefresh.Deferred(this, new Action(RefreshData)))
                return;
            // Convert.ToString turns the port into text, so 53249 becomes "53249". The boolean
            // from IsCameraServiceAvailable selects the online or the offline resource string.
            BoxRefresh.Show(_Management, textBox_Port, configuration => Convert.ToString(configuration.CurrentCameraServicePortNumber),
                textBox_IsCameraServiceAvailable, connectionState => connectionState.IsCameraServiceAvailable,
                Properties.Resources.SivisionConnectServiceStateOnline, Properties.Resources.SivisionConnectServiceStateOffline);
        }

        /// <summary>
        /// Refreshes the server display whenever the server connection state changes.
        /// </summary>
        void ServerConnectionStateChanged(object sender, Management.ServerConnectionStateChangedEventArgs e)
        {
            RefreshData();
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes only the designer components container; the child controls are disposed by the
        /// base class.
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
        /// The availability box starts red with white text until the first refresh changes it. Text
        /// and layout come from the resource file through ApplyResources.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerBox));
            this.textBox_Port = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textBox_IsCameraServiceAvailable = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBox_Port
            // 
            resources.ApplyResources(this.textBox_Port, "textBox_Port");
            this.textBox_Port.Name = "textBox_Port";
            this.textBox_Port.ReadOnly = true;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // textBox_IsCameraServiceAvailable
            // 
            resources.ApplyResources(this.textBox_IsCameraServiceAvailable, "textBox_IsCameraServiceAvailable");
            this.textBox_IsCameraServiceAvailable.BackColor = System.Drawing.Color.Red;
            this.textBox_IsCameraServiceAvailable.ForeColor = System.Drawing.Color.White;
            this.textBox_IsCameraServiceAvailable.Name = "textBox_IsCameraServiceAvailable";
            this.textBox_IsCameraServiceAvailable.ReadOnly = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.textBox_IsCameraServiceAvailable);
            this.groupBox1.Controls.Add(this.textBox_Port);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // ServerBox
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "ServerBox";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.TextBox textBox_Port;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBox_IsCameraServiceAvailable;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox1;
        #endregion
    }
}
