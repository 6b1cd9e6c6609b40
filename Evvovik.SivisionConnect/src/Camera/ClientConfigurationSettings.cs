namespace Evvovik.SivisionConnect.Camera
{
  using System;
  using System.ComponentModel;
  using System.Runtime.Serialization;
  using System.Xml.Serialization;

  /// <summary>
  /// Represents a set of client side configuration settings for the  <see cref="ClientOperationStates"/>.
  /// </summary>
  [Serializable]
  [DataContract(Namespace = "http://sivisionconnect.example/camera")]
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class ClientConfigurationSettings : IExtensibleDataObject, INotifyPropertyChanged, ICloneable
  {
    /// <summary>
    /// Default configuration settings
    /// <para>
    /// ActivateOnPickup = true, DeactivateOnPutDown = true
    /// </para>
    /// </summary>
    public static readonly ClientConfigurationSettings Default = new ClientConfigurationSettings();

    /// <summary>
    /// Indicates if the client is should behave similar to a QuickShot device
    /// </summary>
    [DataMember(Name = "IsQuickshotClient")]
    private bool _IsQuickshotClient;

    /// <summary>
    /// <para>
    /// True if the unit with this <see cref="Pen"/> should be activated on pickup (when used in dual camera applications)
    /// </para>
    /// Default value is true.
    /// </summary>
    [DataMember(Name = "ActivateOnPickup")]
    private bool _ActivateOnPickup = true;

    /// <summary>
    /// <para>
    /// True if the unit with this <see cref="Pen"/> should be deactivated on put down 
    /// (when used in dual camera applications and live preview is active), false if the preview 
    /// should be frozen on put down.
    /// </para>
    /// Default value is true.
    /// </summary>
    [DataMember(Name = "DeactivateOnPutDown")]
    private bool _DeactivateOnPutDown = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="ClientConfigurationSettings"/> class.
    /// </summary>
    public ClientConfigurationSettings()
    {
      // set default field values
      this.IsQuickshotClient = false;
      // These calls go through the setters, but the field initializers already hold the same
      // values, so no PropertyChanged is raised. No handler could be attached yet in any case.
      this.ActivateOnPickup = true;
      this.DeactivateOnPutDown = true;
    }

    /// <summary>
    /// Gets or sets a value indicating whether active quickshot mode is enabled.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if is quickshot client; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(false)]
    [XmlAttribute]
    public bool IsQuickshotClient
    {
      get
      {
        return this._IsQuickshotClient;
      }

      set
      {
        // PropertyChanged is raised only on a real change. Assigning the current value raises
        // nothing.
        if (value != this._IsQuickshotClient)
        {
          this._IsQuickshotClient = value;
          this.OnPropertyChanged("IsQuickshotClient");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the unit should be activated by this pen on pickup.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if the unit should be activated on pickup; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(true)]
    [XmlAttribute]
    public bool ActivateOnPickup
    {
      get
      {
        return this._ActivateOnPickup;
      }

      // XmlSerializer leaves this attribute out when it equals its DefaultValue of true, and the
      // constructor sets true again on read. Keep DefaultValue, the field initializer and the
      // constructor in step. Data contract deserialization runs neither, so a message without this
      // member reads as false.
      set
      {
        if (value != this._ActivateOnPickup)
        {
          this._ActivateOnPickup = value;
          this.OnPropertyChanged("ActivateOnPickup");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the unit should be deactivted by this pen on put down
    /// </summary>
    /// <value>
    /// 	<c>true</c> if the unit should be deactivated on put down; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(true)]
    [XmlAttribute]
    public bool DeactivateOnPutDown
    {
      get
      {
        return this._DeactivateOnPutDown;
      }

      set
      {
        if (value != this._DeactivateOnPutDown)
        {
          this._DeactivateOnPutDown = value;
          this.OnPropertyChanged("DeactivateOnPutDown");
        }
      }
    }

    /// <summary>
    /// Returns the string representation of this object
    /// </summary>
    /// <returns>The string representation of this object</returns>
    public override string ToString()
    {
      // Example: "IsQuickShotClient=False, ActivateOnPickup=True, DeactivateOnPutDown=True" for a
      // new instance.
      return string.Format(
        System.Globalization.CultureInfo.CurrentCulture,
        "IsQuickShotClient={0}, ActivateOnPickup={1}, DeactivateOnPutDown={2}",
        this.IsQuickshotClient,
        this.ActivateOnPickup,
        this.DeactivateOnPutDown);
    }

    #region IExtensibleDataObject

    /// <summary>
    /// Structure that enables a type to round-trip data that was serialized 
    /// by a later version of the type, preserving the unknown data even 
    /// though the type cannot interpret it directly.
    /// In this usage the extension data is never used.
    /// </summary>
    [Browsable(false)]
    public ExtensionDataObject ExtensionData { get; set; }
    #endregion IExtensibleDataObject

    #region INotifyPropertyChanged Members

    /// <summary>
    /// Generated Event raised when a property is changed
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises the <see cref="PropertyChanged"/> event
    /// </summary>
    /// <param name="propertyName">property name</param>
    protected virtual void OnPropertyChanged(string propertyName)
    {
      // Copy the delegate first so that a handler removed on another thread between the check and
      // the call cannot leave a null invocation.
      PropertyChangedEventHandler propertyChangedEventHandler = this.PropertyChanged;
      if (propertyChangedEventHandler != null)
      {
        propertyChangedEventHandler(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion INotifyPropertyChanged Members

    /// <summary>
    /// Creates a copy of this instance
    /// </summary>
    /// <returns>A copy of this instance</returns>
    public object Clone()
    {
      // Copies only the three settings. ExtensionData and PropertyChanged subscribers are not
      // carried over. The shared Default instance has public setters, so take a clone before
      // changing values based on it.
      return new ClientConfigurationSettings
      {
        IsQuickshotClient = this.IsQuickshotClient,
        ActivateOnPickup = this.ActivateOnPickup,
        DeactivateOnPutDown = this.DeactivateOnPutDown,
      };
    }
  }
}
