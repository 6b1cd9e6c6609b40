namespace Evvovik.Camera.FendeVan.Forms
{
  partial class FirmwareUpdate
  {
    protected virtual bool IsDisposing { get; private set; }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      // The unlocked check is a quick exit; the locked check keeps two concurrent calls from both
      // going past it.
      if (this.IsDisposing)
      { return; }
      lock (this)
      {
        if (this.IsDisposing)
        { return; }
        this.IsDisposing = true;
      }
      try
      {
        // Wakes any worker still waiting for the loader to connect, so it does not wait the full
        // 30 seconds.
        if (null != this.LoaderIsConnectedSignalled)
        { this.LoaderIsConnectedSignalled.Set(); }
        if (null != this.Loader)
        {
          if (Loader.IsWritingImage)
          {
            Loader.CancelWriteImageAsync();
            // Waits at most 100 ms for the cancelled write to report failure, then continues
            // either way.
            this.LoaderStopped.WaitOne(100);
          }
          Loader.Disconnect(); 
          // Gives the device 50 ms after disconnecting before the loader is disposed.
          System.Threading.Thread.Sleep(50);
          Loader.Dispose();
          // Setting Loader to null unhooks the event handlers; the in-progress check in the setter
          // is skipped because IsDisposing is true.
          Loader = null;
        }
        if (this.Image != null)
        { this.Image = null; }
        if (this.Path != null)
        { this.Path = null; }
        if (disposing && (components != null)) 
        { components.Dispose(); }
        base.Dispose(disposing);
      }
      finally { this.IsDisposing = false; }
    }

    #region Component Designer generated code
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.PropertyGrid propertyGrid1;

    private System.Windows.Forms.Button buttonActivateBootloader;
    private System.Windows.Forms.Button buttonCancelUpdate;

    private System.Windows.Forms.TextBox textBox1;
    private System.Windows.Forms.Button buttonSelectFirmwareImage;
    private System.Windows.Forms.ProgressBar progressBar1;
    private System.Windows.Forms.OpenFileDialog openFileDialog1;
    private System.Windows.Forms.Button buttonUpdate;

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      global::System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FirmwareUpdate));
      this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
      this.buttonActivateBootloader = new System.Windows.Forms.Button();
      this.buttonCancelUpdate = new System.Windows.Forms.Button();
      this.textBox1 = new System.Windows.Forms.TextBox();
      this.buttonSelectFirmwareImage = new System.Windows.Forms.Button();
      this.progressBar1 = new System.Windows.Forms.ProgressBar();
      this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
      this.buttonUpdate = new System.Windows.Forms.Button();
      this.label1 = new System.Windows.Forms.Label();
      this.buttonClose = new System.Windows.Forms.Button();
      this.checkBoxConfirmFirmwareImage = new System.Windows.Forms.CheckBox();
      this.SuspendLayout();
            
      resources.ApplyResources(this.propertyGrid1, "propertyGrid1");
      this.propertyGrid1.MaximumSize = new global::System.Drawing.Size(1920, 84);
      this.propertyGrid1.Name = "propertyGrid1";
      this.propertyGrid1.ToolbarVisible = false;
            
      resources.ApplyResources(this.buttonActivateBootloader, "buttonActivateBootloader");
      this.buttonActivateBootloader.Name = "buttonActivateBootloader";
      this.buttonActivateBootloader.UseVisualStyleBackColor = true;
      this.buttonActivateBootloader.EnabledChanged += new System.EventHandler(this.buttonActivateBootloader_EnabledChanged);
      this.buttonActivateBootloader.Click += new System.EventHandler(this.buttonActivateBootloader_Click);
            
      resources.ApplyResources(this.buttonCancelUpdate, "buttonCancelUpdate");
      this.buttonCancelUpdate.Name = "buttonCancelUpdate";
      this.buttonCancelUpdate.UseVisualStyleBackColor = true;
      this.buttonCancelUpdate.Click += new System.EventHandler(this.buttonCancelUpdate_Click);
            
      resources.ApplyResources(this.textBox1, "textBox1");
      this.textBox1.Name = "textBox1";
      this.textBox1.ReadOnly = true;
            
      resources.ApplyResources(this.buttonSelectFirmwareImage, "buttonSelectFirmwareImage");
      this.buttonSelectFirmwareImage.Name = "buttonSelectFirmwareImage";
      this.buttonSelectFirmwareImage.UseVisualStyleBackColor = true;
      this.buttonSelectFirmwareImage.Click += new System.EventHandler(this.buttonSelectFirmwareImage_Click);
            
      resources.ApplyResources(this.progressBar1, "progressBar1");
      this.progressBar1.Name = "progressBar1";
            
      this.openFileDialog1.FileName = "openFileDialog1";
      resources.ApplyResources(this.openFileDialog1, "openFileDialog1");
            
      resources.ApplyResources(this.buttonUpdate, "buttonUpdate");
      this.buttonUpdate.Name = "buttonUpdate";
      this.buttonUpdate.UseVisualStyleBackColor = true;
      this.buttonUpdate.Click += new System.EventHandler(this.buttonUpdate_Click);
            
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
            
      resources.ApplyResources(this.buttonClose, "buttonClose");
      this.buttonClose.Name = "buttonClose";
      this.buttonClose.UseVisualStyleBackColor = true;
      this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            
      resources.ApplyResources(this.checkBoxConfirmFirmwareImage, "checkBoxConfirmFirmwareImage");
      this.checkBoxConfirmFirmwareImage.Name = "checkBoxConfirmFirmwareImage";
      this.checkBoxConfirmFirmwareImage.UseVisualStyleBackColor = true;
      this.checkBoxConfirmFirmwareImage.CheckedChanged += new System.EventHandler(this.checkBoxConfirmFirmwareImage_CheckedChanged);
      // 
      // $this
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.checkBoxConfirmFirmwareImage);
      this.Controls.Add(this.buttonClose);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.buttonUpdate);
      this.Controls.Add(this.propertyGrid1);
      this.Controls.Add(this.buttonActivateBootloader);
      this.Controls.Add(this.textBox1);
      this.Controls.Add(this.buttonSelectFirmwareImage);
      this.Controls.Add(this.progressBar1);
      this.Controls.Add(this.buttonCancelUpdate);
      this.Name = "FirmwareUpdate";
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Button buttonClose;
    private System.Windows.Forms.CheckBox checkBoxConfirmFirmwareImage;
  }
}
