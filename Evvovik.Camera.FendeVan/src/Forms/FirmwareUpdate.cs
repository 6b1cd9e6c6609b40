/*
 * A WinForms user control that lets a user pick a firmware image file, confirm it with a check
 * box, and write it to a device through a FendeVanBootLoader. Setting Path loads an Image into the
 * property grid. Image, the check box, AllowActivateBootLoader and the loader's connection events
 * each recompute the enabled state of the buttons through DetermineUpdate and
 * DetermineCanActivateBootLoader. The update button runs BeginFirmwareUpdate, which either writes
 * at once or raises ActivateBootLoader and waits on a pool thread for the connection signal.
 * Loader handlers re-invoke themselves on the control's thread before touching controls, and
 * switch the controls between busy and idle layouts.
 */
using System.Diagnostics.CodeAnalysis;

namespace Evvovik.Camera.FendeVan.Forms
{
  [System.ComponentModel.DefaultEvent("ActivateBootLoader")]
  [System.ComponentModel.DefaultProperty("Image")]
  public partial class FirmwareUpdate
    : System.Windows.Forms.UserControl
  {
    #region Constructors

    /// <summary>
    /// Initializes a new firmware update control instance
    /// </summary>
    public FirmwareUpdate()
    {
      // InitializeComponent has to run first because every following line reads or writes the
      // designer-created controls.
      InitializeComponent();
      // Forcing the window handle now lets Invoke marshal loader events that arrive before the
      // control is first shown.
      CreateHandle();
      // The progress label, bar, cancel and activate buttons stay hidden at run time until a write
      // starts; in the designer they remain visible for layout.
      label1.Visible = this.DesignMode;
      progressBar1.Visible = this.DesignMode;
      buttonCancelUpdate.Visible = this.DesignMode;
      buttonActivateBootloader.Visible = this.DesignMode;
      // The loader is created only at run time; assigning it through the Loader property
      // subscribes its events and refreshes the buttons.
      if (!DesignMode)
      { Loader = new FendeVanBootLoader(Loader_ConnectionStateChanged); }
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Set by Loader_ConnectionStateChanged and by Dispose, reset and waited on by
    /// BeginFirmwareUpdate; being auto-reset, one Set releases one wait.
    /// </summary>
    private readonly System.Threading.AutoResetEvent LoaderIsConnectedSignalled = new System.Threading.AutoResetEvent(false);

    /// <summary>
    /// Set by the failure handler while disposing, so the 100 ms wait in Dispose after a cancel can
    /// end early.
    /// </summary>
    private System.Threading.AutoResetEvent LoaderStopped = new System.Threading.AutoResetEvent(false);

    /// <summary>
    /// Gets whether the current designer is in design mode or not.
    /// </summary>
    /// <value>Is true if currently in design mode, otherwise false.</value>
    public virtual bool DesignMode
    {
      get
      {
        // base.DesignMode is only true once the control is sited, so the LicenseManager check also
        // covers the designer running the constructor before a site exists.
        return base.DesignMode
          || System.ComponentModel.LicenseManager.UsageMode == System.ComponentModel.LicenseUsageMode.Designtime
          ;
      }
    }

    /// <summary>
    /// Gets or sets the firmware bootloader reference
    /// </summary>
    [System.ComponentModel.DefaultValue(null)]
    [System.ComponentModel.Browsable(false)]
    public FendeVanBootLoader Loader
    {
      get { return _Loader; }
      set
      {
        FendeVanBootLoader loader = _Loader;
        if (value != loader)
        {
          if (null != loader)
          {
            // Swapping out a loader in the middle of a write is refused, except while disposing,
            // which lets Dispose clear the property.
            if (loader.IsWritingImage && !IsDisposing)
            { throw new System.InvalidOperationException(global::Evvovik.Camera.FendeVan.Properties.Resources.WriteOperationAlreadyInProgress); }
            // Detaching from the old loader stops its events from driving this control after
            // replacement.
            loader.WriteImageCompleted -= Loader_WriteImageCompleted;
            loader.WriteImageFailed -= Loader_WriteImageFailed;
            loader.WriteImageProgressChanged -= Loader_WriteImageProgressChanged;
            loader.Connected -= Loader_ConnectionStateChanged;
            loader.Disconnected -= Loader_ConnectionStateChanged;
          }
          _Loader = value;
          if (null != (loader = _Loader))
          {
            loader.WriteImageCompleted += Loader_WriteImageCompleted;
            loader.WriteImageFailed += Loader_WriteImageFailed;
            loader.WriteImageProgressChanged += Loader_WriteImageProgressChanged;
            // Removing the Connected handler before adding it keeps a handler already attached to
            // this loader from being attached a second time.
            loader.Connected -= Loader_ConnectionStateChanged;
            loader.Connected += Loader_ConnectionStateChanged;
            loader.Disconnected += Loader_ConnectionStateChanged;
          }
          
          // The refresh hides the busy-state controls and recomputes both buttons; it is
          // marshalled because the setter may run on a non-UI thread.
          System.Windows.Forms.MethodInvoker updateControls = new System.Windows.Forms.MethodInvoker(() =>
          {
            buttonCancelUpdate.Visible = false;
            label1.Visible = false;
            progressBar1.Visible = false;
            buttonActivateBootloader.Enabled = this.DetermineCanActivateBootLoader();
            buttonUpdate.Enabled = DetermineUpdate(false);
          });
          
          if (this.InvokeRequired)
          { this.Invoke(updateControls); }
          else { updateControls(); }
        }
      }
    }

    private FendeVanBootLoader _Loader;

    #endregion Properties

    private void Loader_WriteImageProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
    {
      // Events that arrive once disposal has begun are dropped rather than touching released
      // controls.
      if (IsDisposing || this.IsDisposed)
      { return; }
      if (this.InvokeRequired)
      {
        this.Invoke(new System.EventHandler<System.ComponentModel.ProgressChangedEventArgs>(Loader_WriteImageProgressChanged)
          , new object[] { sender, e });
        return;
      }
      progressBar1.Value = e.ProgressPercentage;
    }

    private void Loader_WriteImageFailed(object sender, WriteImageFailedEventArgs e)
    {
      // This happens before the disposal check below so the signal is still raised when the
      // handler returns early during Dispose.
      if (IsDisposing)
      { LoaderStopped.Set(); }
      if (IsDisposing || this.IsDisposed)
      { return; }
      if (this.InvokeRequired)
      {
        this.Invoke(
          new System.EventHandler<WriteImageFailedEventArgs>(Loader_WriteImageFailed)
          , new object[] { sender, e });
        return;
      }
      // When the exception's Data carries error code 1008, only an OK box is shown and e.Retry
      // keeps its incoming value; otherwise the user's Retry or Cancel choice is stored in
      // e.Retry.
      if (e.Exception.Data.Contains("RalvefenFirmwareUpdateErrorCode")
        && (1008) == ((int)(e.Exception.Data["RalvefenFirmwareUpdateErrorCode"])))
      {
        System.Windows.Forms.MessageBox.Show(
          System.String.Format(System.Globalization.CultureInfo.CurrentUICulture, global::Evvovik.Camera.FendeVan.Properties.Resources.Forms_WriteImageFailedNoRetry,
            new System.Object[]{e.Exception.Message})
          , global::Evvovik.Camera.FendeVan.Properties.Resources.Error_Title
          , System.Windows.Forms.MessageBoxButtons.OK
          , System.Windows.Forms.MessageBoxIcon.Asterisk);
      }
      else
      {
        e.Retry = (System.Windows.Forms.DialogResult.Retry)
          == System.Windows.Forms.MessageBox.Show(
            System.String.Format(System.Globalization.CultureInfo.CurrentUICulture, global::Evvovik.Camera.FendeVan.Properties.Resources.Forms_WriteImageFailed,
              new System.Object[]{e.Exception.Message})
            , global::Evvovik.Camera.FendeVan.Properties.Resources.Error_Title
            , System.Windows.Forms.MessageBoxButtons.RetryCancel
            , System.Windows.Forms.MessageBoxIcon.Asterisk);
      }
      // The controls follow e.Retry: a retry keeps the busy layout; otherwise, e.g. after Cancel,
      // the progress bar hides, close, select and the check box re-enable, and update re-enables
      // only with an image, confirmation and a connected loader.
      progressBar1.Visible = e.Retry;
      buttonCancelUpdate.Visible = e.Retry;
      buttonUpdate.Enabled = (null != Image)
        && checkBoxConfirmFirmwareImage.Checked
        && null != Loader
        && Loader.IsConnected
        && !e.Retry;
      buttonClose.Enabled = !e.Retry;
      buttonSelectFirmwareImage.Enabled = !e.Retry;
      checkBoxConfirmFirmwareImage.Enabled = !e.Retry;
      label1.Visible = e.Retry;
    }

    #region Events

    /// <summary>
    /// Raised when an upload task has completed
    /// </summary>
    public event System.EventHandler WriteImageCompleted;

    private void Loader_WriteImageCompleted(object sender, System.EventArgs e)
    {
      if (IsDisposing || this.IsDisposed)
      { return; }
      if (this.InvokeRequired)
      {
        this.Invoke(
          new System.EventHandler(Loader_WriteImageCompleted)
          , new object[] { sender, e });
        return;
      }
      // The message box blocks here, so the controls return to the idle layout and subscribers are
      // notified only after the user dismisses it.
      System.Windows.Forms.MessageBox.Show(
        global::Evvovik.Camera.FendeVan.Properties.Resources.Forms_WriteImageCompleted
        , global::Evvovik.Camera.FendeVan.Properties.Resources.Information_Title
        , System.Windows.Forms.MessageBoxButtons.OK
        , System.Windows.Forms.MessageBoxIcon.Asterisk);
      progressBar1.Visible = false;
      buttonCancelUpdate.Visible = false;
      buttonUpdate.Enabled = (null != Image)
        && checkBoxConfirmFirmwareImage.Checked
        && null != Loader
        && Loader.IsConnected
        && !Loader.IsWritingImage;
      buttonClose.Enabled = true;
      buttonSelectFirmwareImage.Enabled = true;
      checkBoxConfirmFirmwareImage.Enabled = true;
      label1.Visible = false;
      // Subscribers are raised on the UI thread, with this control as sender and the loader's
      // event args passed through.
      System.EventHandler h = this.WriteImageCompleted;
      if (null != h)
      { h(this, e); }
    }

    private void Loader_ConnectionStateChanged(object sender, System.EventArgs e)
    {
      // DesignMode is checked too so the designer never recomputes button states.
      if (IsDisposing || this.IsDisposed)
      { return; }
      if (DesignMode) { return; }
      if (this.InvokeRequired)
      {
        this.Invoke(new System.EventHandler(Loader_ConnectionStateChanged)
          , new object[] { sender, e });
        return;
      }
      // This handler serves both Connected and Disconnected, so either event recomputes the
      // buttons and wakes a waiting BeginFirmwareUpdate.
      buttonActivateBootloader.Enabled = DetermineCanActivateBootLoader();
      buttonUpdate.Enabled = DetermineUpdate(false);
      this.LoaderIsConnectedSignalled.Set();
    }

    #endregion Events

    #region Path property

    public string Path
    {
      // The read-only text box is the only storage for the path.
      get { return textBox1.Text; }
      set
      {
        // Assigning the current text again does not reload the image.
        if (value != textBox1.Text)
        {
          System.Windows.Forms.MethodInvoker loadImage = new System.Windows.Forms.MethodInvoker(
          () =>
          {
            // An empty or null path clears the image; otherwise the file is loaded, and a load
            // error is reported and also clears the image, which in turn empties the text box.
            try
            { this.Image = string.IsNullOrEmpty(value) ? null : new Image(value); }
            catch (System.Exception ex)
            {
              System.Windows.Forms.MessageBox.Show(
                ex.Message
                , global::Evvovik.Camera.FendeVan.Properties.Resources.ErrorLoadingFirmwareImage_Title
                , System.Windows.Forms.MessageBoxButtons.OK
                , System.Windows.Forms.MessageBoxIcon.Error);
              this.Image = null;
            }
          });
          
          if (this.InvokeRequired)
          { this.Invoke(loadImage); }
          else { loadImage(); }
        }
      }
    }

    #endregion Path property

    #region Image property

    public Image Image
    {
      // The property grid's selected object is the storage; anything that is not an Image reads as
      // null.
      get { return propertyGrid1.SelectedObject as Image; }
      set
      {
        Image image = this.Image;
        if (value != image)
        {
          image = value;
          System.Windows.Forms.MethodInvoker showImage = new System.Windows.Forms.MethodInvoker(() =>
          {
            FendeVanBootLoader ldr = this.Loader;
            propertyGrid1.SelectedObject = value;
            textBox1.Text = null == image ? "" : image.Path;
            // Each newly chosen image unchecks the confirmation, so the user must confirm it
            // again; unchecking fires CheckedChanged, which recomputes the update button as well.
            checkBoxConfirmFirmwareImage.Enabled = true;
            checkBoxConfirmFirmwareImage.Checked = false;
            buttonUpdate.Enabled = (null != image)
              && checkBoxConfirmFirmwareImage.Checked
              && null != ldr
              && ldr.IsConnected
              && !ldr.IsWritingImage;
            // Listeners are told to re-query activation, because the image is one of its
            // conditions.
            this.OnCanActivateBootLoader(System.EventArgs.Empty);
          });
          
          if (this.InvokeRequired)
          { this.Invoke(showImage); }
          else { showImage(); }
        }
      }
    }

    #endregion Image property

    #region AllowActivateBootLoader property

    [System.ComponentModel.DefaultValue(false)]
    public bool AllowActivateBootLoader
    {
      get
      {
        // The flag is kept in the activate button's Tag; an unset Tag reads as false.
        return null == buttonActivateBootloader.Tag
          ? false
          : (bool)(buttonActivateBootloader.Tag);
      }
      set
      {
        if (value != AllowActivateBootLoader)
        {
          System.Windows.Forms.MethodInvoker updateControls = new System.Windows.Forms.MethodInvoker(() =>
          {
            // The Tag is written before the recompute so DetermineCanActivateBootLoader sees the
            // new flag.
            buttonActivateBootloader.Tag = value;
            buttonActivateBootloader.Enabled = DetermineCanActivateBootLoader();
            buttonUpdate.Enabled = DetermineUpdate(false);
          });
          
          if (this.InvokeRequired)
          { this.Invoke(updateControls); }
          else { updateControls(); }
        }
      }
    }

    #endregion AllowActivateBootLoader property

    #region AllowCancel property

    [System.ComponentModel.DefaultValue(false)]
    public bool AllowCancel
    {
      get { return this._AllowCancel; }
      set
      {
        if (value != _AllowCancel)
        {
          _AllowCancel = value;
          FendeVanBootLoader ldr = this.Loader;
          // The cancel button is enabled only when cancelling is allowed and a write is running.
          buttonCancelUpdate.Enabled = null != ldr
            && ldr.IsWritingImage
            && this.AllowCancel;
          // With cancel allowed the bar leaves room for the cancel button plus a 3 pixel gap: a
          // 400 wide control with a 75 wide button gives a 322 wide bar.
          progressBar1.Width = value
            ? this.Width - buttonCancelUpdate.Width - 3
            : this.Width;
        }
      }
    }
    private bool _AllowCancel;

    #endregion AllowCancel property

    #region Methods

    public bool SelectFirmwareImage(System.Windows.Forms.IWin32Window owner = null, string path = null)
    {
      // A supplied path seeds the dialog in place of the current Path.
      string p = null == path ? this.Path : path;
      string path2 = !string.IsNullOrEmpty(p) ? System.IO.Path.GetDirectoryName(p) : null;
      string fileName = (!string.IsNullOrEmpty(p) ? System.IO.Path.GetFileName(p) : null);
      if (!string.IsNullOrEmpty(path2))
      { openFileDialog1.InitialDirectory = path2; }
      openFileDialog1.FileName = !string.IsNullOrEmpty(fileName) ? fileName : string.Empty;
      // A non-empty path is loaded directly with no dialog; otherwise the dialog is shown, and
      // cancelling it sets Path to null, which clears any loaded image.
      this.Path = !string.IsNullOrEmpty(path)
        ? path
        : (System.Windows.Forms.DialogResult.OK == openFileDialog1.ShowDialog(owner)
          ? openFileDialog1.FileName : null);
      // The result reports whether an image is loaded after the attempt, not whether the dialog
      // returned OK.
      return null != this.Image;
    }

    private void BeginFirmwareUpdate()
    {
      // Nothing happens unless an image is loaded and confirmed, a loader exists and no write is
      // running.
      if (!DetermineUpdate(false)) { return; }
      FendeVanBootLoader ldr = Loader;
      Image image = this.Image;
      try
      {
        if (!ldr.IsConnected)
        {
          // The signal is reset before asking the host to activate the bootloader so that only a
          // connection change after this point counts.
          LoaderIsConnectedSignalled.Reset();
          this.OnActivateBootLoader(System.EventArgs.Empty);
          buttonUpdate.Enabled = false;

          System.Threading.ThreadPool.QueueUserWorkItem(
            delegate
            {
              // Waits up to 30 seconds on a pool thread so the UI stays responsive; on timeout the
              // user is told no bootloader device connected, provided the control is still live,
              // visible and ready.
              if (!LoaderIsConnectedSignalled.WaitOne(System.TimeSpan.FromSeconds(30)))
              {
                if (!this.IsDisposed && !IsDisposing && this.Visible && DetermineUpdate(false))
                {
                  System.Windows.Forms.MessageBox.Show(
                    global::Evvovik.Camera.FendeVan.Properties.Resources.BootLoaderDeviceNotConnected
                    , global::Evvovik.Camera.FendeVan.Properties.Resources.Error_Title
                    , System.Windows.Forms.MessageBoxButtons.OK
                    , System.Windows.Forms.MessageBoxIcon.Error);
                }
              }
              else
              {
                // Loader is read again after the wait because the property may have been replaced
                // while waiting.
                FendeVanBootLoader connectedLoader = this.Loader;
                if (!this.IsDisposed && !IsDisposing && this.Visible && DetermineUpdate(false))
                {
                  System.Windows.Forms.MethodInvoker startWrite = new System.Windows.Forms.MethodInvoker(() =>
                  {
                    try
                    {
                      // The write is started before the busy layout is applied, so if it throws,
                      // the controls stay idle and the catch re-enables the update button.
                      connectedLoader.WriteImageAsync(image, null);
                      progressBar1.Value = 0;
                      buttonUpdate.Enabled = false;
                      progressBar1.Visible = true;
                      buttonCancelUpdate.Enabled = this.AllowCancel;
                      buttonCancelUpdate.Visible = true;
                      buttonClose.Enabled = false;
                      buttonSelectFirmwareImage.Enabled = false;
                      checkBoxConfirmFirmwareImage.Enabled = false;
                      label1.Visible = true;
                    }
                    catch (System.Exception ex)
                    {
                      buttonUpdate.Enabled = DetermineUpdate(false);
                      System.Windows.Forms.MessageBox.Show(
                        ex.Message
                        , global::Evvovik.Camera.FendeVan.Properties.Resources.ErrorInitiatingFirmwareUpdate_Title
                        , System.Windows.Forms.MessageBoxButtons.OK
                        , System.Windows.Forms.MessageBoxIcon.Error);
                    }
                  });
                  // Invoke moves the write start and control changes onto the UI thread from the
                  // pool thread.
                  this.Invoke(startWrite);
                }
              }
            }
            , null);
        }
        else
        {
          // Already connected: the write starts at once on the calling UI thread, with the same
          // busy layout as the deferred path.
          ldr.WriteImageAsync(image, null);
          progressBar1.Value = 0;
          buttonUpdate.Enabled = false;
          progressBar1.Visible = true;
          buttonCancelUpdate.Enabled = this.AllowCancel;
          buttonCancelUpdate.Visible = true;
          buttonClose.Enabled = false;
          buttonSelectFirmwareImage.Enabled = false;
          checkBoxConfirmFirmwareImage.Enabled = false;
          label1.Visible = true;
        }
      }
      catch (System.Exception ex)
      {
        buttonUpdate.Enabled = DetermineUpdate(false);
        System.Windows.Forms.MessageBox.Show(
          ex.Message
          , global::Evvovik.Camera.FendeVan.Properties.Resources.ErrorInitiatingFirmwareUpdate_Title
          , System.Windows.Forms.MessageBoxButtons.OK
          , System.Windows.Forms.MessageBoxIcon.Error);
      }
    }

    #endregion Methods

    #region CanActivateBootLoader event

    private bool DetermineCanActivateBootLoader()
    {
      // Activation needs a loaded, confirmed image, a loader that is absent or neither connected
      // nor writing, and AllowActivateBootLoader; with a connected loader it yields false whatever
      // the flag says.
      return (null != this.Image) &&  checkBoxConfirmFirmwareImage.Checked
        && (null == this.Loader
          || (!this.Loader.IsConnected && !this.Loader.IsWritingImage))
        ? this.AllowActivateBootLoader
        : false;
    }

    public event System.EventHandler CanActivateBootLoader;

    protected virtual void OnCanActivateBootLoader(System.EventArgs e)
    {
      System.EventHandler h = this.CanActivateBootLoader;
      if (null != h) { h(this, e); }
    }

    #endregion CanActivateBootLoader event

    #region ActivateBootLoader event

    public event System.EventHandler ActivateBootLoader;

    private bool DetermineUpdate(bool requireLoaderIsConnected = false)
    {
      // Needs an image, a loader and the confirmation, plus a connection when
      // requireLoaderIsConnected is true, and then no write running; every call here passes false,
      // so a disconnected loader still qualifies.
      return
        (null != Image)
        && null != Loader
        && checkBoxConfirmFirmwareImage.Checked
        && (!requireLoaderIsConnected || Loader.IsConnected)
            ? !Loader.IsWritingImage
            : false;
    }

    protected internal virtual void OnActivateBootLoader(System.EventArgs e)
    {
      System.EventHandler h = this.ActivateBootLoader;
      if (null != h) { h(this, e); }
    }

    #endregion ActivateBootLoader event

    private void buttonSelectFirmwareImage_Click(object sender, System.EventArgs e)
    {
      this.SelectFirmwareImage();
    }

    private void buttonUpdate_Click(object sender, System.EventArgs e)
    { this.BeginFirmwareUpdate(); }

    private void buttonActivateBootloader_Click(object sender, System.EventArgs e)
    { this.OnActivateBootLoader(e); }

    private void buttonCancelUpdate_Click(object sender, System.EventArgs e)
    {
      FendeVanBootLoader ldr = Loader;
      // Cancelling is only requested while a write is running; results arrive through the loader's
      // failure or completion events.
      if (null != ldr && ldr.IsWritingImage)
      { ldr.CancelWriteImageAsync(); }
    }

    private void buttonActivateBootloader_EnabledChanged(object sender, System.EventArgs e)
    { this.OnCanActivateBootLoader(System.EventArgs.Empty); }

    private void buttonClose_Click(object sender, System.EventArgs e)
    {
      // Closes the hosting form if there is one; hosted in some other container, the click does
      // nothing.
      System.Windows.Forms.Form form = this.ParentForm;
      if (null != form)
      { form.Close(); }
    }

    private void checkBoxConfirmFirmwareImage_CheckedChanged(object sender, System.EventArgs e)
    {
      // Only checking raises CanActivateBootLoader; the update button is recomputed on either
      // change.
      if (this.checkBoxConfirmFirmwareImage.Checked)
      { this.OnCanActivateBootLoader(System.EventArgs.Empty); }
      this.buttonUpdate.Enabled = this.DetermineUpdate(false);
    }

    /// <summary>
    /// Gets the control that is initially selected when the user control is shown.
    /// </summary>
    /// <returns>The <see cref="T:System.Windows.Forms.Button"/> on the form that is used as the primary control on the form. 
    /// Returns null if there is no primary control on the form.</returns>
    public System.Windows.Forms.Button AcceptButton
    { get { return this.buttonUpdate; } }

    /// <summary>
    /// Gets the button that closes the hosting form.
    /// </summary>
    public System.Windows.Forms.Button CancelButton
    { get { return this.buttonClose; } }
  }
}
