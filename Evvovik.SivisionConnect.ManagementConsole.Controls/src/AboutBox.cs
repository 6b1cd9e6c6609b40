/*
 * Shows the server's identity in a fixed panel: a version label and a read-only text block built
 * from three management service queries. Setting Management hands the connection to a BoxRefresh,
 * which also receives RefreshData and the lambdas that subscribe and unsubscribe the
 * connection-state handler. Each of those events reruns the full refresh. The three service calls
 * go through static invokers that are created on first use and shared by every AboutBox.
 */
namespace Evvovik.SivisionConnect.ManagementConsole.Controls
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Evvovik.SivisionConnect.Client;
    using Evvovik.SivisionConnect.Client.Management;
    using Evvovik.SivisionConnect.Management;
    using Evvovik.Diagnostics;

    public partial class AboutBox : UserControl
    {
        /// <summary>
        /// Typed as object; RefreshData casts it with as, so a value of any other type yields a
        /// null client.
        /// </summary>
        private object _Management;
        private readonly BoxRefresh Refresher;
        private IContainer components;
        private PictureBox pictureBox1;
        private Label labelApplicationName;
        private TextBox textBox_ActivatedLibraries;
        private Label labelVersion;
        private Label labelVersionNumber;

        public AboutBox()
        {
            // The refresher gets the refresh method plus two lambdas that add and remove
            // ServerConnectionStateChanged on a callback object, so the handler is attached and
            // detached through the refresher rather than in this class.
            Refresher = new BoxRefresh(this, RefreshData,
                callback => callback.ServerConnectionStateChanged += ServerConnectionStateChanged,
                callback => callback.ServerConnectionStateChanged -= ServerConnectionStateChanged);
            InitializeComponent();
            if (!DesignMode)
            {
                if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                {
                    return;
                }
            }
        }

        public object Management
        {
            get
            {
                return _Management;
            }
            // The field is assigned before Refresher receives the value, so a refresh started by
            // that call already reads the new client through the getter.
            set { Refresher.Management(_Management = value); }
        }

        /// <summary>
        /// Reads the server's version, libraries, connection state and configuration. Callbacks
        /// come on WCF threads, so the work moves to the UI thread first. Without a connection
        /// the fields are left empty.
        /// </summary>
        private void RefreshData()
        {
            if (BoxRefresh.Deferred(this, new Action(RefreshData)))
                return;
            var client = Management as SivisionConnectManagementClient;
            // Each ?? assignment builds the static invoker once from the method group, and later
            // refreshes in this or any other AboutBox reuse it. The three queries are separate
            // calls, and the code below allows any of them to return null.
            var about = client.Synchronized(AboutInvoker ?? (AboutInvoker = GetAbout), true);
            var connectionState = client.Synchronized(ServerConnectionStateInvoker ?? (ServerConnectionStateInvoker = GetServerConnectionState), true);
            var configuration = client.Synchronized(ConfigurationInvoker ?? (ConfigurationInvoker = GetConfiguration), true);

            labelVersionNumber.Text = (about != null) && (about.ServerVersion != null) ? about.ServerVersion.ToString() : "0.0.0.0";
            var lines = new System.Collections.Generic.List<string>();
            // Every line depends on about: with a null About the text box is cleared, even if
            // connection state and configuration were read.
            if (about != null)
            {
                lines.Add("Host version: " + about.HostVersion);
                if (connectionState != null)
                    lines.Add(connectionState.ToString());
                if (configuration != null)
                    lines.Add("DentalUnitIpAddress=" + configuration.CurrentDentalUnitIpAddress + ", ManagementServicePortNumber=" + configuration.CurrentManagementServicePortNumber + ", CameraServicePortNumber=" + configuration.CurrentCameraServicePortNumber + ", LogLevel=" + configuration.CurrentLogLevel);
                // Blank lines split three blocks. For example, two libraries and one release note
                // give the host line, state line, config line, a blank, two library lines, a blank
                // and one note line.
                lines.Add(string.Empty);
                // Null arrays become empty ones because List.AddRange throws on null.
                lines.AddRange(about.ActivatedLibraries ?? new string[0]);
                lines.Add(string.Empty);
                lines.AddRange(about.ReleaseNotes ?? new string[0]);
            }
            textBox_ActivatedLibraries.Lines = lines.ToArray();
        }

        /// <summary>
        /// Any change of the server connection state reloads the whole panel.
        /// </summary>
        private void ServerConnectionStateChanged(object sender, ServerConnectionStateChangedEventArgs e)
        {
            // Sender and event arguments are ignored, and the whole panel is read again.
            RefreshData();
        }


        /// <summary>
        /// Managed components are released only on an explicit dispose, not on the finalizer path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only the libraries text box is anchored on all four sides, so it alone stretches with
        /// the panel. It is read-only with wrapping off, so long lines scroll sideways.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutBox));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.labelApplicationName = new System.Windows.Forms.Label();
            this.textBox_ActivatedLibraries = new System.Windows.Forms.TextBox();
            this.labelVersion = new System.Windows.Forms.Label();
            this.labelVersionNumber = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.SystemColors.Control;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(3, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(52, 52);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // labelApplicationName
            // 
            this.labelApplicationName.AutoSize = true;
            this.labelApplicationName.Font = new System.Drawing.Font("Arial", 16F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelApplicationName.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.labelApplicationName.Location = new System.Drawing.Point(61, 3);
            this.labelApplicationName.Name = "labelApplicationName";
            this.labelApplicationName.Size = new System.Drawing.Size(193, 26);
            this.labelApplicationName.TabIndex = 1;
            this.labelApplicationName.Text = "SIVISION connect";
            // 
            // textBox_ActivatedLibraries
            // 
            this.textBox_ActivatedLibraries.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_ActivatedLibraries.Location = new System.Drawing.Point(3, 113);
            this.textBox_ActivatedLibraries.Multiline = true;
            this.textBox_ActivatedLibraries.Name = "textBox_ActivatedLibraries";
            this.textBox_ActivatedLibraries.ReadOnly = true;
            this.textBox_ActivatedLibraries.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox_ActivatedLibraries.Size = new System.Drawing.Size(378, 284);
            this.textBox_ActivatedLibraries.TabIndex = 32;
            this.textBox_ActivatedLibraries.WordWrap = false;
            // 
            // labelVersion
            // 
            this.labelVersion.AutoSize = true;
            this.labelVersion.Font = new System.Drawing.Font("Arial", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelVersion.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.labelVersion.Location = new System.Drawing.Point(61, 30);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(85, 25);
            this.labelVersion.TabIndex = 33;
            this.labelVersion.Text = "Version";
            // 
            // labelVersionNumber
            // 
            this.labelVersionNumber.AutoSize = true;
            this.labelVersionNumber.Font = new System.Drawing.Font("Arial", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelVersionNumber.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.labelVersionNumber.Location = new System.Drawing.Point(152, 30);
            this.labelVersionNumber.Name = "labelVersionNumber";
            this.labelVersionNumber.Size = new System.Drawing.Size(78, 25);
            this.labelVersionNumber.TabIndex = 36;
            this.labelVersionNumber.Text = "0.0.0.0";
            // 
            // AboutBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelVersionNumber);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.textBox_ActivatedLibraries);
            this.Controls.Add(this.labelApplicationName);
            this.Controls.Add(this.pictureBox1);
            this.Name = "AboutBox";
            this.Size = new System.Drawing.Size(384, 400);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }


        /// <summary>
        /// One invoker per management service call, each typed by the result that call returns.
        /// </summary>
        private static SynchronizedInvoker<Configuration, ISivisionConnectManagementService> ConfigurationInvoker;
        private static SynchronizedInvoker<ServerConnectionState, ISivisionConnectManagementService> ServerConnectionStateInvoker;
        private static SynchronizedInvoker<About, ISivisionConnectManagementService> AboutInvoker;

        /// <summary>
        /// Each of these only forwards to the matching service method and serves as the method
        /// group the invokers are built from.
        /// </summary>
        private static Configuration GetConfiguration(ISivisionConnectManagementService service) => service.GetConfiguration();
        private static ServerConnectionState GetServerConnectionState(ISivisionConnectManagementService service) => service.GetServerConnectionState();
        private static About GetAbout(ISivisionConnectManagementService service) => service.GetAbout();
    }
}
