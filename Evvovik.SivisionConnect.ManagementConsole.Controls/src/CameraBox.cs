/*
 * Lists the server's camera devices with their state and runs the firmware update dialog for the
 * selected one. BoxRefresh receives RefreshData(true) and the handlers for device-information and
 * configuration changes, and each of those handlers reloads. The radio buttons call
 * RefreshData(false), which only filters the cached snapshot again. Each reload compares the new
 * device list with CachedDeviceInformation to find cameras that have just begun to need an update,
 * then replaces the cache. Selecting a camera fills the detail fields and decides whether the
 * update button is enabled. While the dialog is open, the FirmwareUpdateForm property lets the
 * selection handler and the boot loader request reach it.
 */
namespace Evvovik.SivisionConnect.ManagementConsole.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Forms;
    using Evvovik.Camera.FendeVan.Forms;
    using Evvovik.DentalUnitControl.Camera;
    using Diagnostics;
    using System.ComponentModel;
    using Evvovik.SivisionConnect.Camera;
    using Evvovik.SivisionConnect.Client;
    using Evvovik.SivisionConnect.Client.Management;
    using Evvovik.SivisionConnect.Management;

    public partial class CameraBox : UserControl
    {
        /// <summary>
        /// Typed as object; RefreshData casts it with as, so any other type leaves the client null.
        /// </summary>
        private object _Management;
        private readonly BoxRefresh Refresher;
        private IContainer components;
        private Label label3;
        private TextBox textBox_FavoriteCameraApplication;
        private Label label4;
        private PropertyGrid propertyGrid1;
        private ListBox listBox_MountQueue;
        private Label label1;
        private CheckBox checkBox_IsConnected;
        private Label label2;
        private CheckBox checkBox_IsPickedUp;
        private CheckBox checkBox_IsActivated;
        private ListBox listBoxCameras;
        private RadioButton radioButtonShowConnectedOnly;
        private RadioButton radioButtonShowAll;
        private Button buttonUpdateFirmware;
        private CheckBox checkBox_IsPutDownInMagneticHolder;
        private Label label5;
        private CheckBox checkBox_ConfiguredInMagneticHolder;

        public CameraBox()
        {
            // The refresher always calls the reload form, so server events re-read the devices,
            // while the radio buttons only filter again.
            Refresher = new BoxRefresh(this, () => RefreshData(true),
                callback => { callback.DeviceInformationChanged += DeviceInformationChanged; callback.ConfigurationChanged += ConfigurationChanged; },
                callback => { callback.DeviceInformationChanged -= DeviceInformationChanged; callback.ConfigurationChanged -= ConfigurationChanged; });
            InitializeComponent();
            // Any items present after InitializeComponent are removed at run time only.
            if (!(DesignMode || (LicenseManager.UsageMode == LicenseUsageMode.Designtime)))
            {
                listBoxCameras.Items.Clear();
            }
        }

        /// <summary>
        /// Off by default, which keeps the firmware update button disabled.
        /// </summary>
        [DefaultValue(false)]
        public bool UserIsAdmin { get; set; }
        public object Management
        {
            get
            {
                return _Management;
            }
            // Assigned before the refresher gets it, so a refresh started by that call reads the
            // new value.
            set { Refresher.Management(_Management = value); }
        }

        /// <summary>
        /// Null until the first reload. Each reload replaces it as a whole rather than merging, and
        /// the list is always filled from it.
        /// </summary>
        private IDictionary<DeviceKey, DeviceInformation> CachedDeviceInformation { get; set; }

        /// <summary>
        /// Yields connected devices that require a firmware update now but did not in the previous
        /// snapshot, so a device is reported once per change. If it was false before and is now
        /// true and connected, it is yielded. If it was already true, or the device is
        /// disconnected, it is not. Null currents yield nothing and null items are skipped.
        /// Evaluation waits until the result is enumerated.
        /// </summary>
        internal static IEnumerable<DeviceInformation> GetCamerasToUpdate(IDictionary<DeviceKey, DeviceInformation> previouss, IEnumerable<DeviceInformation> currents)
        {
            DeviceInformation cached;
            bool newFile;
            bool oldFile;

            if (currents != null)
            {
                foreach (var item in currents)
                {
                    if (item != null)
                    {
                        // A device missing from the previous snapshot, or a null snapshot, counts
                        // as not having required an update.
                        cached = ((previouss != null) && previouss.ContainsKey(item.DeviceKey)) ? previouss[item.DeviceKey] : null;

                        // Missing attributes count as no update required, on either side.
                        newFile = (item.Attributes != null) ? item.Attributes.FirmwareUpdateRequired : false;
                        // Example: a device needs an update while disconnected, so it is not
                        // yielded, but the cache now stores true. After it reconnects, oldFile is
                        // true, so it is not reported on that reconnect either.
                        oldFile = ((cached != null) && (cached.Attributes != null)) ? cached.Attributes.FirmwareUpdateRequired : false;

                        if (
                            newFile
                            && (oldFile == false)
                            && item.IsConnected)
                        {
                            yield return item;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// With reload the devices are read from the server again, else only the filter of the
        /// radio buttons is applied again. The selected camera stays selected while it is listed.
        /// A camera that newly needs a firmware update is offered to an administrator. Callbacks
        /// come on WCF threads, so the work moves to the UI thread first.
        /// </summary>
        private void RefreshData(bool reload)
        {
            // The reload flag is passed along, so the deferred run does the same kind of refresh.
            if (BoxRefresh.Deferred(this, new Action<bool>(RefreshData), reload))
            {
                return;
            }

            var camerasToUpdate = new List<DeviceInformation>();
            if (reload)
            {
                var client = Management as SivisionConnectManagementClient;
                // A null result becomes empty. The cache then becomes an empty dictionary, and on
                // the next reload every flagged device counts as new.
                var devices = client.Synchronized(SynchronizedInvoker ?? (SynchronizedInvoker = DeviceInformationInvoker), true) ?? new DeviceInformation[0];
                // AddRange enumerates the lazy iterator here, before the cache is overwritten on
                // the next line. A later enumeration would compare the new snapshot with itself
                // and find nothing.
                camerasToUpdate.AddRange(GetCamerasToUpdate(CachedDeviceInformation, devices));
                // Null items are dropped because the key getter reads DeviceKey. ToDictionary
                // throws if two devices share a DeviceKey, and then the old cache stays in place.
                CachedDeviceInformation = devices.Where(item => item != null).ToDictionary(KeyGetter ?? (KeyGetter = GetDeviceKey));
            }

            // Read before Clear, which drops the selection.
            var selected = listBoxCameras.SelectedItem as DeviceInformation;
            listBoxCameras.BeginUpdate();
            listBoxCameras.Items.Clear();
            foreach (var item in (CachedDeviceInformation ?? new Dictionary<DeviceKey, DeviceInformation>()).Values)
            {
                // With "show all" checked every cached device is listed; otherwise only connected
                // ones.
                if (item.IsConnected || radioButtonShowAll.Checked)
                {
                    listBoxCameras.Items.Add(item);
                }
            }
            listBoxCameras.EndUpdate();
            // Matched by DeviceKey because a reload brings new objects. If the camera is no longer
            // listed, for example it disconnected under the connected-only filter, the selection
            // becomes null.
            listBoxCameras.SelectedItem = (selected != null) ? listBoxCameras.Items.OfType<DeviceInformation>().FirstOrDefault(item => item.DeviceKey.Equals(selected.DeviceKey)) : null;
            // Called directly so the detail fields follow the new objects even when setting
            // SelectedItem raises no change event.
            listBoxCameras_SelectedIndexChanged(this, EventArgs.Empty);

            // Only the first flagged camera is offered. The others are already cached as requiring
            // an update, so later reloads do not offer them again.
            var cameraToUpdate = camerasToUpdate.FirstOrDefault();
            // The && chain shows the question only when the user is an administrator, no dialog is
            // open and the camera passes the current filter. The product name fills the resource
            // text's placeholder.
            if (UserIsAdmin && (cameraToUpdate != null) && (FirmwareUpdateForm == null) && listBoxCameras.Items.Contains(cameraToUpdate)
                && (MessageBox.Show(this, string.Format(CultureInfo.CurrentUICulture, Properties.Resources.CameraFirmwareUpdateRequired, "SIVISION connect"),
                        Properties.Resources.AreYouSure_Title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes))
            {
                // The click handler reads SelectedItem, so the camera is selected first; this also
                // refreshes the detail fields.
                listBoxCameras.SelectedItem = cameraToUpdate;
                buttonUpdateFirmware_Click(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The firmware update dialog asks to put the selected camera into its boot loader; the
        /// server does it. Errors go to a message box.
        /// </summary>
        private void FirmwareUpdateForm_ActivateBootLoader(object sender, EventArgs e)
        {
            // Reads the selection at the moment of the request, which refreshes may have changed
            // since the dialog opened.
            var item = this.listBoxCameras.SelectedItem as DeviceInformation;
            var client = Management as SivisionConnectManagementClient;
            try
            {
                if ((item == null) || (client == null) || (client.Service == null))
                {
                    // Thrown only so that the catch below shows this text in the error box.
                    throw new InvalidOperationException("No camera selected or no connection to the management service");
                }
                // The server receives only the device's Id.
                client.Synchronized(service => service.ActivateBootLoader(item.DeviceKey.Id));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.Error_Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void DeviceInformationChanged(object sender, DeviceInformationChangedEventArgs e)
        {
            RefreshData(true);
        }

        private void ConfigurationChanged(object sender, ConfigurationChangedEventArgs e)
        {
            RefreshData(true);
        }

        /// <summary>
        /// With no selection every field resets. Check boxes clear, three-state boxes go
        /// indeterminate, the queue empties and the application reads "None".
        /// </summary>
        private void listBoxCameras_SelectedIndexChanged(object sender, EventArgs e)
        {
            var item = this.listBoxCameras.SelectedItem as DeviceInformation;
            var preferredClientKey = (item != null) ? item.PreferredClientKey : null;

            this.checkBox_IsConnected.Checked = item != null ? item.IsConnected : false;
            // A null OperationState shows unchecked, not indeterminate, unlike the two holder
            // boxes.
            this.checkBox_IsPickedUp.Checked = (item != null) && (item.OperationState != null) ? item.OperationState.Value.IsPickedUp : false;
            this.checkBox_IsActivated.Checked = (item != null) && (item.OperationState != null) ? item.OperationState.Value.IsActivated : false;
            // A camera in use is not resting in the holder, hence the inversion. An unknown state
            // shows as indeterminate.
            this.checkBox_IsPutDownInMagneticHolder.CheckState = (item != null) && item.InUse.HasValue ? (item.InUse.Value ? CheckState.Unchecked : CheckState.Checked) : CheckState.Indeterminate;
            // Mapped directly, without the inversion used for the box above.
            this.checkBox_ConfiguredInMagneticHolder.CheckState = (item != null) && item.ConfiguredInActiveDeviceHolder.HasValue ? (item.ConfiguredInActiveDeviceHolder.Value ? CheckState.Checked : CheckState.Unchecked) : CheckState.Indeterminate;
            this.listBox_MountQueue.Items.Clear();
            if ((item != null) && (item.MountQueue != null))
            {
                this.listBox_MountQueue.Items.AddRange(item.MountQueue);
            }
            // With no selection or no preferred client the text reads "None".
            this.textBox_FavoriteCameraApplication.Text = (preferredClientKey != null) ? preferredClientKey.ToString() : "None";
            this.propertyGrid1.SelectedObject = (item != null) ? item.Attributes : null;

            // Used only for the button colour below, not for enabling it.
            var firmwareUpdateRequired = (item != null) && (item.Attributes != null) && item.Attributes.FirmwareUpdateRequired;

            // Enabled only for administrators and the three listed camera kinds. FirmwareVersion
            // must parse as a Version: "0.97.5" compares below 0.98 and disables the button, while
            // "0.98.0" or "1.0" pass. Without attributes the version check is skipped.
            this.buttonUpdateFirmware.Enabled =
                UserIsAdmin
                && (item != null)
                &&
                (
                     (item.DeviceKey.Id == DeviceKey.FendeVanplus.Id)
                     || (item.DeviceKey.Id == DeviceKey.FendeVan.Id)
                     || (item.DeviceKey.Id == DeviceKey.FendeNexF.Id)
                )
                && ((item.Attributes != null) ? (Version.Parse(item.Attributes.FirmwareVersion) >= new Version(0, 98)) : true);
            // The red text flags a pending update even while the button is disabled.
            this.buttonUpdateFirmware.ForeColor = firmwareUpdateRequired ? System.Drawing.Color.Red : System.Drawing.SystemColors.ControlText;

            var form = this.FirmwareUpdateForm;

            // The form is set only while the update dialog is open. Its boot loader permission
            // follows the selected camera's connection.
            if ((this.buttonUpdateFirmware.Enabled) && (form != null))
            {
                // When the button is disabled, for example with no selection, this is skipped and
                // the form keeps its previous permission.
                form.AllowActivateBootLoader = (item != null) && item.IsConnected;
            }
        }

        private void timerInconsistentPickupStatus_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Checking either radio button unchecks this one, so this single handler covers both.
        /// </summary>
        private void radioButtonShowConnectedOnly_CheckedChanged(object sender, EventArgs e)
        {
            // Filters the cached snapshot only; no service call is made.
            RefreshData(false);
        }

        /// <summary>
        /// Non-null only inside buttonUpdateFirmware_Click; RefreshData uses it to avoid offering a
        /// second dialog.
        /// </summary>
        protected internal FirmwareUpdateForm FirmwareUpdateForm { get; set; }

        /// <summary>
        /// Static, so one invoker serves all CameraBox instances. It is created on the first
        /// reload.
        /// </summary>
        private static SynchronizedInvoker<DeviceInformation[], ISivisionConnectManagementService> SynchronizedInvoker;

        /// <summary>
        /// Cached key selector for ToDictionary, created once and shared like the invoker.
        /// </summary>
        private static Func<DeviceInformation, DeviceKey> KeyGetter;

        private static DeviceInformation[] DeviceInformationInvoker(ISivisionConnectManagementService service)
        {
            return service.GetDeviceInformation(null);
        }

        private static DeviceKey GetDeviceKey(DeviceInformation item)
        {
            return item.DeviceKey;
        }

        /// <summary>
        /// Does nothing without a selection. FirmwareUpdateForm is set for the dialog's lifetime so
        /// selection refreshes can reach it, and it is cleared in finally even if showing fails.
        /// Errors go to a message box instead of propagating.
        /// </summary>
        private void buttonUpdateFirmware_Click(object sender, EventArgs e)
        {
            var item = this.listBoxCameras.SelectedItem as DeviceInformation;

            if (item == null)
            {
                return;
            }

            // Held in a local so that the handler added is the one removed.
            EventHandler activateBootLoader = new EventHandler(FirmwareUpdateForm_ActivateBootLoader);

            try
            {
                // using disposes the form after the dialog closes, including when ShowDialog
                // throws.
                using (var form = new FirmwareUpdateForm())
                {
                    this.FirmwareUpdateForm = form;
                    // Taken from the connection state when the dialog opens, then updated by the
                    // selection handler.
                    form.AllowActivateBootLoader = item.IsConnected;
                    form.ActivateBootLoader += activateBootLoader;
                    // Blocks until the dialog closes. During that time, refreshes run and reach
                    // the form through the property.
                    form.ShowDialog(this);
                    form.ActivateBootLoader -= activateBootLoader;
                    this.FirmwareUpdateForm = null;
                }
            }
            catch (Exception ex)
            {
                // Shows the full exception text, unlike the boot loader path, which shows only the
                // message.
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                // Clears the property also when an exception skipped the reset inside the using
                // block.
                this.FirmwareUpdateForm = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout comes from resources. The connected-only radio button starts checked, so the
        /// first fill lists only connected cameras, and the two holder boxes start three-state and
        /// indeterminate. Only the connected-only button has a CheckedChanged handler.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CameraBox));
            this.label3 = new System.Windows.Forms.Label();
            this.textBox_FavoriteCameraApplication = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            this.listBox_MountQueue = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.checkBox_IsConnected = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.checkBox_IsPickedUp = new System.Windows.Forms.CheckBox();
            this.checkBox_IsActivated = new System.Windows.Forms.CheckBox();
            this.listBoxCameras = new System.Windows.Forms.ListBox();
            this.radioButtonShowConnectedOnly = new System.Windows.Forms.RadioButton();
            this.radioButtonShowAll = new System.Windows.Forms.RadioButton();
            this.buttonUpdateFirmware = new System.Windows.Forms.Button();
            this.checkBox_IsPutDownInMagneticHolder = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.checkBox_ConfiguredInMagneticHolder = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // textBox_FavoriteCameraApplication
            // 
            resources.ApplyResources(this.textBox_FavoriteCameraApplication, "textBox_FavoriteCameraApplication");
            this.textBox_FavoriteCameraApplication.Name = "textBox_FavoriteCameraApplication";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // propertyGrid1
            // 
            resources.ApplyResources(this.propertyGrid1, "propertyGrid1");
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
            this.propertyGrid1.ToolbarVisible = false;
            // 
            // listBox_MountQueue
            // 
            resources.ApplyResources(this.listBox_MountQueue, "listBox_MountQueue");
            this.listBox_MountQueue.FormattingEnabled = true;
            this.listBox_MountQueue.Name = "listBox_MountQueue";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // checkBox_IsConnected
            // 
            resources.ApplyResources(this.checkBox_IsConnected, "checkBox_IsConnected");
            this.checkBox_IsConnected.Name = "checkBox_IsConnected";
            this.checkBox_IsConnected.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // checkBox_IsPickedUp
            // 
            resources.ApplyResources(this.checkBox_IsPickedUp, "checkBox_IsPickedUp");
            this.checkBox_IsPickedUp.Name = "checkBox_IsPickedUp";
            this.checkBox_IsPickedUp.UseVisualStyleBackColor = true;
            // 
            // checkBox_IsActivated
            // 
            resources.ApplyResources(this.checkBox_IsActivated, "checkBox_IsActivated");
            this.checkBox_IsActivated.Name = "checkBox_IsActivated";
            this.checkBox_IsActivated.UseVisualStyleBackColor = true;
            // 
            // listBoxCameras
            // 
            resources.ApplyResources(this.listBoxCameras, "listBoxCameras");
            this.listBoxCameras.FormattingEnabled = true;
            this.listBoxCameras.Name = "listBoxCameras";
            this.listBoxCameras.SelectedIndexChanged += new System.EventHandler(this.listBoxCameras_SelectedIndexChanged);
            // 
            // radioButtonShowConnectedOnly
            // 
            resources.ApplyResources(this.radioButtonShowConnectedOnly, "radioButtonShowConnectedOnly");
            this.radioButtonShowConnectedOnly.Checked = true;
            this.radioButtonShowConnectedOnly.Name = "radioButtonShowConnectedOnly";
            this.radioButtonShowConnectedOnly.TabStop = true;
            this.radioButtonShowConnectedOnly.UseVisualStyleBackColor = true;
            this.radioButtonShowConnectedOnly.CheckedChanged += new System.EventHandler(this.radioButtonShowConnectedOnly_CheckedChanged);
            // 
            // radioButtonShowAll
            // 
            resources.ApplyResources(this.radioButtonShowAll, "radioButtonShowAll");
            this.radioButtonShowAll.Name = "radioButtonShowAll";
            this.radioButtonShowAll.UseVisualStyleBackColor = true;
            // 
            // buttonUpdateFirmware
            // 
            resources.ApplyResources(this.buttonUpdateFirmware, "buttonUpdateFirmware");
            this.buttonUpdateFirmware.Name = "buttonUpdateFirmware";
            this.buttonUpdateFirmware.UseVisualStyleBackColor = true;
            this.buttonUpdateFirmware.Click += new System.EventHandler(this.buttonUpdateFirmware_Click);
            // 
            // checkBox_IsPutDownInMagneticHolder
            // 
            resources.ApplyResources(this.checkBox_IsPutDownInMagneticHolder, "checkBox_IsPutDownInMagneticHolder");
            this.checkBox_IsPutDownInMagneticHolder.Checked = true;
            this.checkBox_IsPutDownInMagneticHolder.CheckState = System.Windows.Forms.CheckState.Indeterminate;
            this.checkBox_IsPutDownInMagneticHolder.Name = "checkBox_IsPutDownInMagneticHolder";
            this.checkBox_IsPutDownInMagneticHolder.ThreeState = true;
            this.checkBox_IsPutDownInMagneticHolder.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // checkBox_ConfiguredInMagneticHolder
            // 
            resources.ApplyResources(this.checkBox_ConfiguredInMagneticHolder, "checkBox_ConfiguredInMagneticHolder");
            this.checkBox_ConfiguredInMagneticHolder.Checked = true;
            this.checkBox_ConfiguredInMagneticHolder.CheckState = System.Windows.Forms.CheckState.Indeterminate;
            this.checkBox_ConfiguredInMagneticHolder.Name = "checkBox_ConfiguredInMagneticHolder";
            this.checkBox_ConfiguredInMagneticHolder.ThreeState = true;
            this.checkBox_ConfiguredInMagneticHolder.UseVisualStyleBackColor = true;
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkBox_ConfiguredInMagneticHolder);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.checkBox_IsPutDownInMagneticHolder);
            this.Controls.Add(this.buttonUpdateFirmware);
            this.Controls.Add(this.radioButtonShowAll);
            this.Controls.Add(this.radioButtonShowConnectedOnly);
            this.Controls.Add(this.listBoxCameras);
            this.Controls.Add(this.checkBox_IsActivated);
            this.Controls.Add(this.checkBox_IsPickedUp);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.checkBox_IsConnected);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listBox_MountQueue);
            this.Controls.Add(this.propertyGrid1);
            this.Controls.Add(this.textBox_FavoriteCameraApplication);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Name = "CameraBox";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
