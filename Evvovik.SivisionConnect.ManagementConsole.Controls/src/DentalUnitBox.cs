/*
 * Displays the dental unit's IP address and its connection state in two read-only text boxes
 * inside a group box. The control builds a BoxRefresh from its refresh method and from two
 * delegates that attach and detach its ServerConnectionStateChanged handler on a callback object.
 * Assigning Management stores the object and passes it on to that BoxRefresh. Each state-change
 * event then calls RefreshData, which moves to the UI thread when needed and fills both boxes
 * through BoxRefresh.Show.
 */
namespace Evvovik.SivisionConnect.ManagementConsole.Controls
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using Management = Evvovik.SivisionConnect.Management;

    public partial class DentalUnitBox : System.Windows.Forms.UserControl
    {
        #region Fields
        object _Management;
        readonly BoxRefresh Refresher;
        #endregion

        public DentalUnitBox()
        {
            // The add and remove delegates name the same handler method, so a subscription made on
            // a callback can be undone with the same handler.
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
            // The assignment expression yields the new value, so _Management already holds it when
            // Refresher receives it, and RefreshData reads that field.
            set { Refresher.Management(_Management = value); }
        }

        /// <summary>
        /// Shows the dental unit's address (the loopback address while the simulator stands in) and
        /// whether the server is connected to it, in green or red. Callbacks come on WCF threads,
        /// so the work moves to the UI thread first.
        /// </summary>
        void RefreshData()
        {
            if (BoxRefresh.Deferred(this, new Action(RefreshData)))
                return;
            // The first selector gives the text for the address box. The boolean from the second
            // selector chooses which of the two resource strings the status box shows.
            BoxRefresh.Show(_Management, textBox_IpAddress, configuration => configuration.CurrentDentalUnitIpAddress,
                textBox_ConnectionStateDentalUnit, connectionState => connectionState.IsDentalUnitConnected,
                Properties.Resources.NetworkConnectionStateConnected, Properties.Resources.NetworkConnectionStateNotConnected);
        }

        /// <summary>
        /// Refreshes the dental unit display whenever the server connection state changes.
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

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DentalUnitBox));
            this.textBox_ConnectionStateDentalUnit = new System.Windows.Forms.TextBox();
            this.textBox_IpAddress = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBox_ConnectionStateDentalUnit
            // 
            resources.ApplyResources(this.textBox_ConnectionStateDentalUnit, "textBox_ConnectionStateDentalUnit");
            this.textBox_ConnectionStateDentalUnit.BackColor = System.Drawing.Color.Red;
            this.textBox_ConnectionStateDentalUnit.ForeColor = System.Drawing.Color.White;
            this.textBox_ConnectionStateDentalUnit.Name = "textBox_ConnectionStateDentalUnit";
            this.textBox_ConnectionStateDentalUnit.ReadOnly = true;
            // 
            // textBox_IpAddress
            // 
            resources.ApplyResources(this.textBox_IpAddress, "textBox_IpAddress");
            this.textBox_IpAddress.Name = "textBox_IpAddress";
            this.textBox_IpAddress.ReadOnly = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.textBox_ConnectionStateDentalUnit);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.textBox_IpAddress);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // DentalUnitBox
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "DentalUnitBox";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.TextBox textBox_ConnectionStateDentalUnit;
        private System.Windows.Forms.TextBox textBox_IpAddress;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox1;
        #endregion
    }
}
