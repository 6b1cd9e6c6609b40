/*
 * Shows, in a list box, the camera clients reported by the object assigned to Management. The
 * constructor gives a BoxRefresh the RefreshData method and two delegates that attach and detach
 * CameraClientsChanged on a callback, and each Management assignment is passed on to it. When the
 * event fires, RefreshData clears the list and refills it with the ClientKey array from
 * GetCameraClients, called through the client's Synchronized method.
 */
namespace Evvovik.SivisionConnect.ManagementConsole.Controls
{
    using System;
    using Evvovik.SivisionConnect.Client;
    using Evvovik.SivisionConnect.Client.Management;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Evvovik.SivisionConnect.Management;
    using Evvovik.Diagnostics;

    public partial class ApplicationBox : UserControl
    {
        private object _Management;
        private readonly BoxRefresh Refresher;
        private IContainer components;
        private ListBox listBox_Applications;

        public ApplicationBox()
        {
            Refresher = new BoxRefresh(this, RefreshData,
                callback => callback.CameraClientsChanged += CameraClientsChanged,
                callback => callback.CameraClientsChanged -= CameraClientsChanged);
            this.InitializeComponent();
            // At run time this removes the eight placeholder items added in InitializeComponent,
            // but keeps them in the designer.
            if (!(base.DesignMode || (LicenseManager.UsageMode == LicenseUsageMode.Designtime)))
            {
                this.listBox_Applications.Items.Clear();
            }
        }

        public object Management
        {
            get => this._Management;
            // The value is stored first, and that same value is then handed to the refresher.
            set { Refresher.Management(this._Management = value); }
        }

        /// <summary>
        /// Lists the camera clients registered with the server. Callbacks come on WCF threads, so
        /// the work moves to the UI thread first. Without a connection the list is empty.
        /// </summary>
        private void RefreshData()
        {
            if (BoxRefresh.Deferred(this, new Action(RefreshData)))
                return;
            var client = this._Management as SivisionConnectManagementClient;
            // The delegate is built on the first refresh and cached in the static field, so later
            // refreshes reuse it.
            var cameraClients = client.Synchronized(SynchronizedInvoker ?? (SynchronizedInvoker = GetCameraClients), true);
            this.listBox_Applications.Items.Clear();
            // If the call yields null, the list stays empty after the Clear above.
            if (cameraClients != null)
            {
                this.listBox_Applications.Items.AddRange(cameraClients);
            }
        }

        private void CameraClientsChanged(object sender, EventArgs e)
        {
            RefreshData();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.listBox_Applications = new ListBox();
            base.SuspendLayout();
            this.listBox_Applications.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.listBox_Applications.FormattingEnabled = true;
            this.listBox_Applications.Items.AddRange(new object[] { "1", "2", "3", "4", "5", "6", "7", "8" });
            this.listBox_Applications.Location = new System.Drawing.Point(3, 3);
            this.listBox_Applications.Name = "listBox_Applications";
            this.listBox_Applications.Size = new System.Drawing.Size(0x17a, 0x6c);
            this.listBox_Applications.TabIndex = 2;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.listBox_Applications);
            base.Name = "ApplicationConfig";
            base.Size = new System.Drawing.Size(0x180, 0x80);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Static, so one cached delegate serves every ApplicationBox instance.
        /// </summary>
        private static SynchronizedInvoker<ClientKey[], ISivisionConnectManagementService> SynchronizedInvoker;

        private static ClientKey[] GetCameraClients(ISivisionConnectManagementService service) => 
            service.GetCameraClients();

    }
}
