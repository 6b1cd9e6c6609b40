namespace Evvovik.Camera.FendeVan.Forms {
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    /// -----------------------------------------------------------------------------
    /// Project    : FendeVan
    /// Class      : Evvovik.Camera.FendeVan.Forms.FirmwareUpdateForm
    ///
    /// -----------------------------------------------------------------------------
    /// <summary>
    /// This form allows to start the firmware update. 
    /// </summary>
    public class FirmwareUpdateForm : Form {
        #region Constructors

        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Constructor
        /// </summary>
        public FirmwareUpdateForm() {
            InitializeComponent();
            // Bootloader Cancel Button 
            CancelButton=(IButtonControl) firmwareUpdate1.CancelButton;
            // Bootloader OK button 
            AcceptButton=(IButtonControl) firmwareUpdate1.AcceptButton;
        }

        #endregion

        #region Event management 

        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Raised when this Window is closing.
        /// </summary>
        /// <param name="e"> A System.Windows.Forms.FormClosingEventArgs that contains the
        /// event data.</param>
        protected override void OnFormClosing(FormClosingEventArgs e) {
            var loader=firmwareUpdate1.Loader;
            if ((e.CloseReason==CloseReason.UserClosing)
                && (loader!=null)
                && (loader.IsWritingImage)) {
                MessageBox.Show(Properties.Resources.WriteOperationAlreadyInProgress, Properties.Resources.Information_Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
                e.Cancel=true;
            }
            DialogResult=(DialogResult==DialogResult.None) ? DialogResult.Cancel : DialogResult;
            base.OnFormClosing(e);
        }

        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Defines what to do when the WriteImageCompleted event is raised.
        /// </summary>
        /// <param name="sender"> The object that sends the event. In this case, the
        /// underlying FirmwareUpdate object. </param>
        /// <param name="e"> The argument of this event. </param>
        /// 
        void firmwareUpdate1_WriteImageCompleted(object sender, EventArgs e) {
            DialogResult=DialogResult.OK;
            Close();
        }

        #endregion

        /// <summary>
        /// Shows the form and the underlying BootLoader if any.
        /// </summary>
        /// <param name="owner">
        /// An IWin32Window that represents the owner window of this form.
        /// </param>
        /// <remarks>
        /// The <see cref="FirmwareUpdate.SelectFirmwareImage"/> method is called in the hope that the
        /// selection also allows to fill the connections field. If the selection process
        /// has been cancelled by the user, The underlying BootLoader is not displayed
        /// (no call to <see cref="ShowDialog()"/> is made).
        /// </remarks>
        /// 
        public new DialogResult ShowDialog(IWin32Window owner=null) {
            // Always display proposition to choose the file to upload 
            return firmwareUpdate1.SelectFirmwareImage(owner, null) ? base.ShowDialog(owner) : DialogResult.Cancel;
        }

        public new void Show(IWin32Window owner) {
            ShowDialog(owner);
        }

        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Asks the underlying firmware to start the bootloader.
        /// </summary>
        /// <remarks>
        /// See the <see cref="FirmwareUpdate.ActivateBootLoader"/> for more information.
        /// </remarks>
        public event EventHandler ActivateBootLoader;

        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Tells if the this form may allow to start the bootloader.
        /// </summary>
        /// <value>
        /// <c>true</c> if I may show button that allow to start the
        /// bootloader; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// See the <see cref="FirmwareUpdate.AllowActivateBootLoader"/> for more information.
        /// </remarks>
        /// 
        public bool AllowActivateBootLoader {
            get { return firmwareUpdate1.AllowActivateBootLoader; }
            set { firmwareUpdate1.AllowActivateBootLoader=value; }
        }

        void firmwareUpdate1_ActivateBootLoader(object sender, EventArgs e) {
            var handler=ActivateBootLoader;
            if (handler!=null)
                handler(this, e);
        }

        #region Properties

        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Tells if the underlying firmware is connected or not.
        /// </summary>
        /// <value>
        /// <c>true</c> if the firmware is connected; otherwise, <c>false</c>.
        /// </value>
        /// 
        public bool IsConnected {
            get { return (firmwareUpdate1 !=null) && (firmwareUpdate1.Loader!=null) && firmwareUpdate1.Loader.IsConnected; }
        }

        public FirmwareUpdate FirmwareUpdate {
            get { return firmwareUpdate1; }
        }

        #endregion

        #region Windows form designer

        private IContainer components;

        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"> <c>true</c> to release both managed and unmanaged
        /// resources; <c>false</c> to release only unmanaged resources.</param>
        /// 
        protected override void Dispose(bool disposing) {
            if (disposing && (components!=null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        /// 
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FirmwareUpdateForm));
            this.firmwareUpdate1 = new FirmwareUpdate();
            this.SuspendLayout();
            // 
            // firmwareUpdate1
            // 
            this.firmwareUpdate1.Image = null;
            resources.ApplyResources(this.firmwareUpdate1, "firmwareUpdate1");
            this.firmwareUpdate1.Name = "firmwareUpdate1";
            this.firmwareUpdate1.Path = "";
            this.firmwareUpdate1.WriteImageCompleted += new System.EventHandler(this.firmwareUpdate1_WriteImageCompleted);
            this.firmwareUpdate1.ActivateBootLoader += new System.EventHandler(this.firmwareUpdate1_ActivateBootLoader);
            // 
            // FirmwareUpdateForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.firmwareUpdate1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FirmwareUpdateForm";
            this.ResumeLayout(false);
        }

        private FirmwareUpdate firmwareUpdate1;

        #endregion
    }
}
