namespace Evvovik.SivisionConnect.Camera
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Runtime.Serialization;
  using Evvovik.SivisionConnect.Configuration;

  /// <summary>
  /// Provides all properties needed to uniquely identify an operation with its human readable name
  /// </summary>
  [Serializable]
  [DataContract(Namespace = "http://sivisionconnect.example/camera")]
  [TypeConverter(typeof(DeviceKeyTypeConverter))]
  public struct DeviceKey : IEquatable<DeviceKey>, IExtensibleDataObject
  {
    #region private fields

    /// <summary>
    /// the Id field
    /// </summary>
    [DataMember(Name = "Id")]
    private Guid _Id;

    /// <summary>
    /// the Name field
    /// </summary>
    [DataMember(Name = "Name")]
    private string _Name;

    /// <summary>
    /// field for the <see cref="ExtensionData"/> property.
    /// </summary>
    private ExtensionDataObject _ExtensionData;
    #endregion

    #region Constructors
    #region Public constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceKey"/> class.
    /// </summary>
    /// <param name="id">device id</param>
    /// <param name="name">Human readbale device name</param>
    public DeviceKey(Guid id, string name)
    {
      // A name is required only here. default(DeviceKey) skips this constructor and has Guid.Empty
      // with a null Name.
      if (name == null)
      {
        throw new ArgumentNullException("name");
      }

      if (name == string.Empty)
      {
        throw new ArgumentException("name");
      }

      this._Id = id;
      this._Name = name;

      // used for extensibility
      this._ExtensionData = null;
    }
    #endregion

    #endregion


    #region Predefined Instances
    /// <summary>
    /// Gets the predefined instance for the FendeNex digital
    /// </summary>
    public static readonly DeviceKey FendeNexDigital = new DeviceKey(new Guid("45BBA9A2-07ED-45ea-B4D7-D3F4602B6F8A"), "FendeNex digital");

    /// <summary>
    /// Gets the predefined instance for the FendeNex F
    /// </summary>
    public static readonly DeviceKey FendeNexF = new DeviceKey(new Guid("E2AEEB66-3AD1-454A-8CF9-F4C8C76C4B0D"), "FendeNex F");

    /// <summary>
    /// Gets the predefined instance for FendeNex AF
    /// </summary>
    public static readonly DeviceKey FendeVan = new DeviceKey(new Guid("DF405ADC-ABAD-4864-BB56-A231CA35BF10"), "FendeNex AF");

    /// <summary>
    /// Gets the predefined instance for FendeNex AF+
    /// </summary>
    public static readonly DeviceKey FendeVanplus = new DeviceKey(new Guid("B31D5A95-303F-4B27-9DF5-1BF1164AC787"), "FendeNex AF+");

    /// <summary>
    /// Gets the predefined instance for SimuCam
    /// </summary>
    public static readonly DeviceKey SimuCam = new DeviceKey(new Guid("E3E96D5F-BD61-4636-9940-77AA5E7C58CD"), "SDK SimuCam");

    /// <summary>
    /// standard empty structure. (Id = Guid.Empty, Name = "None")
    /// </summary>
    public static readonly DeviceKey Empty = new DeviceKey(Guid.Empty, "None");
    #endregion
    #region public members

    /// <summary>
    /// gets the Id
    /// </summary>
    public Guid Id
    {
      get
      {
        return this._Id;
      }
    }

    /// <summary>
    /// gets the Name
    /// </summary>
    public string Name
    {
      get
      {
        return this._Name;
      }

      // Only code in this assembly can rename a key. Equality and hash use Id alone, so renaming
      // never changes identity.
      internal set
      {
        this._Name = value;
      }
    }

    /// <summary>
    /// Returns the hash code for this instance.
    /// </summary>
    /// <returns>
    /// A 32-bit signed integer that is the hash code for this instance.
    /// </returns>
    public override int GetHashCode()
    {
      // use the hash code of the id
      return this.Id.GetHashCode();
    }

    /// <summary>
    /// Returns true, if the object is a DeviceKey with the same Id
    /// </summary>
    /// <param name="obj">The object.</param>
    /// <returns>
    /// true if equal
    /// </returns>
    public override bool Equals(object obj)
    {
      // Null or a boxed value of another type is never equal.
      if (!(obj is DeviceKey))
      {
        return false;
      }

      return this.Equals((DeviceKey)obj);
    }

    /// <summary>
    /// Returns true, if the DeviceKey objects' Ids match
    /// </summary>
    /// <param name="other">The other.</param>
    /// <returns>
    /// true if the 2 objects are equal in their Id value
    /// </returns>
    public bool Equals(DeviceKey other)
    {
      // Only Id is compared. Keys with the same Id and different names are equal, and
      // default(DeviceKey) equals Empty.
      return this.Id.Equals(other.Id);
    }

    /// <summary>
    /// Returns the string representation of this object
    /// </summary>
    /// <returns>The string representation of this object</returns>
    public override string ToString()
    {
      // Example: "(45bba9a2-07ed-45ea-b4d7-d3f4602b6f8a, FendeNex digital)". Parse reads this form
      // back.
      return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0}, {1})", this.Id, this.Name);
    }

    /// <summary>
    /// string to DeviceKey parser
    /// </summary>
    /// <param name="value">value string</param>
    /// <returns>the parsed object</returns>
    public static DeviceKey Parse(string value)
    {
      // Null or "" gives Empty, named "None". Whitespace-only text is not caught here; it trims to
      // "" and ends in FormatException below.
      if (string.IsNullOrEmpty(value))
      {
        return DeviceKey.Empty;
      }

      value = value.Trim();
      if (value.ToUpperInvariant() == "EMPTY")
      {
        // "EMPTY" in any case gives default(DeviceKey), not Empty. Its Id is Guid.Empty, so it
        // compares equal to Empty, but its Name is null and it prints with an empty name.
        return default(DeviceKey);
      }

      if (value.StartsWith("("))
      {
        value = value.Remove(0, 1);
      }

      if (value.EndsWith(")"))
      {
        value = value.Remove(value.Length - 1, 1);
      }

      int i = value.IndexOf(',');
      if (i < 0)
      {
        i = value.Length - 1;
      }

      try
      {
        string sId = value.Substring(0, i);
        string sName = value.Substring(i + 1, value.Length - i - 1).Trim();
        // An empty name after the comma, as in "(guid, )", makes the constructor throw
        // ArgumentException. It surfaces as FormatException.
        return new DeviceKey(new Guid(sId), sName);
      }
      catch (Exception e)
      {
        // Bad Guid text and constructor rejections are reported alike, with the original as inner
        // exception.
        throw new FormatException("Invalid format", e);
      }
    }

    /// <summary>
    /// Operator == override for DeviceKey equality checks
    /// </summary>
    /// <param name="a">Object A</param>
    /// <param name="b">Object B</param>
    /// <returns>
    /// true if equal
    /// </returns>
    public static bool operator ==(DeviceKey a, DeviceKey b)
    {
      return a.Equals(b);
    }

    /// <summary>
    /// Operator != override for DeviceKey equality checks
    /// </summary>
    /// <param name="a">Object A</param>
    /// <param name="b">Object B</param>
    /// <returns>
    /// true if not equal
    /// </returns>
    public static bool operator !=(DeviceKey a, DeviceKey b)
    {
      return !(a == b);
    }
    #endregion public members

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
        this._ExtensionData = value;
      }
    }
    #endregion
  }
}
