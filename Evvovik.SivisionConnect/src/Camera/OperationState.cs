namespace Evvovik.SivisionConnect.Camera
{
  using System;
  using System.ComponentModel;
  using System.Runtime.Serialization;

  using System.Xml.Serialization;

  /// <summary>
  /// Represents a operation state for an individual client.
  /// </summary>
  [Serializable]
  [DataContract(Namespace = "http://sivisionconnect.example/camera")]
  public struct OperationState : IExtensibleDataObject
  {
    #region Private Fields

    /// <summary>
    /// the field for the <see cref="IsPickedUp"/> property.
    /// </summary>
    [DataMember(Name = "IsPickedUp")]
    private bool _IsPickedUp;

    /// <summary>
    /// the field for the <see cref="IsActivated"/> property.
    /// </summary>
    [DataMember(Name = "IsActivated")]
    private bool _IsActivated;

    /// <summary>
    /// field for the <see cref="ExtensionData"/> property.
    /// </summary>
    private ExtensionDataObject _ExtensionData;

    #endregion
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="OperationState"/> class.
    /// </summary>
    /// <param name="isPickedUp">if set to <c>true</c>, the client is picked up.</param>
    /// <param name="isActivated">if set to <c>true</c>, the client has control of the operation.</param>
    public OperationState(bool isPickedUp, bool isActivated)
    {
      // Both flags are fixed here. The properties have no setters, so a changed state means a new
      // value.
      this._IsPickedUp = isPickedUp;
      this._IsActivated = isActivated;

      // used for extensibility
      this._ExtensionData = null;
    }
    #endregion

    #region Public Members
    /// <summary>
    /// Gets a value indicating whether the client is picked up.
    /// </summary>
    public bool IsPickedUp
    {
      get
      {
        return this._IsPickedUp;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this client is activated and has control of the camera operation
    /// </summary>
    public bool IsActivated
    {
      get
      {
        return this._IsActivated;
      }
    }

    /// <summary>
    /// Returns the string representation of this object
    /// </summary>
    /// <returns>The string representation of this object</returns>
    public override string ToString()
    {
      // Example: "IsPickedUp=True, IsActivated=False".
      return "IsPickedUp=" + this.IsPickedUp + ", IsActivated=" + this.IsActivated;
    }

    /// <summary>
    /// == operator
    /// </summary>
    /// <param name="a">object a</param>
    /// <param name="b">object b</param>
    /// <returns>true if the instance are equal</returns>
    public static bool operator ==(OperationState a, OperationState b)
    {
      // Compares only the two flags. Two states are equal when both flags match, whatever their
      // ExtensionData.
      return a._IsPickedUp == b._IsPickedUp && a._IsActivated == b._IsActivated;
    }

    /// <summary>
    /// != operator
    /// </summary>
    /// <param name="a">object a</param>
    /// <param name="b">object b</param>
    /// <returns>false if the instance are equal</returns>
    public static bool operator !=(OperationState a, OperationState b)
    {
      return !(a == b);
    }
    #endregion Public Members

    #region IExtensibleDataObject

    /// <summary>
    /// Structure that enables a type to round-trip data that was serialized 
    /// by a later version of the type, preserving the unknown data even 
    /// though the type cannot interpret it directly.
    /// In this usage the extension data is never used.
    /// </summary>
    [Browsable(false)]
    public ExtensionDataObject ExtensionData
    {
      get
      {
        return this._ExtensionData;
      }

      set
      {
        // Set by data contract deserialization to keep unknown members for round-tripping. This is
        // the only member that can change after construction.
        this._ExtensionData = value;
      }
    }
    #endregion
  }
}
