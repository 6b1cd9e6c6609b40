namespace Evvovik.SivisionConnect.Configuration
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Xml.Serialization;
  using System.Runtime.Serialization;

  /// <summary>
  /// Id - Name tuple - Provides all properties needed to uniquely identify an operation with its human readable name
  /// </summary>
  [Serializable]
  [TypeConverter(typeof(IdNameTypeConverter))]
  [DataContract]
  public class IdName : IEquatable<IdName>, INotifyPropertyChanged
  {
    /// <summary>
    /// standard empty structure. (Id = Guid.Empty, Name = "None")
    /// </summary>
    public readonly static IdName Empty = new IdName
    {
      Id = Guid.Empty, Name = "None"
    };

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
    #endregion

    #region public members

    [DefaultValue(typeof(Guid), "00000000-0000-0000-0000-000000000000")]
    [XmlAttribute]
    [NotifyParentProperty(true)]
    public Guid Id
    {
      get
      {
        return this._Id;
      }

      set
      {
        // The hash depends on Id alone. An instance held as a key in a hash set or dictionary must
        // not change its Id.
        if (value != this._Id)
        {
          this._Id = value;
          this.OnPropertyChanged("Id");
        }
      }
    }

    [DefaultValue("None")]
    [XmlAttribute]
    [NotifyParentProperty(true)]
    public string Name
    {
      get
      {
        return this._Name;
      }

      set
      {
        if (value != this._Name)
        {
          this._Name = value;
          this.OnPropertyChanged("Name");
        }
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
    /// Returns true, if the IdName object's Id AND Name match
    /// </summary>
    /// <param name="obj">The object.</param>
    /// <returns>
    /// true if equal
    /// </returns>
    public override bool Equals(object obj)
    {
      if (obj is IdName)
      {
        return this.Equals((IdName)obj);
      }
      else
      {
        // For any other type or null, this falls back to reference equality, which always returns
        // false here.
        return base.Equals(obj);
      }
    }

    /// <summary>
    /// Returns true, if the IdName object's Id AND Name match
    /// </summary>
    /// <param name="other">The other.</param>
    /// <returns>
    /// true if the 2 objects are equal in their Id AND Name value
    /// </returns>
    public bool Equals(IdName other)
    {
      // Equality needs both Id and Name, compared ordinally and case-sensitively. GetHashCode uses
      // Id only. That stays consistent because equal instances always share an Id.
      return other != null && this.Id == other.Id && this.Name == other.Name;
    }

    /// <summary>
    /// Operator == override for IdName equality checks
    /// </summary>
    /// <param name="a">Object A</param>
    /// <param name="b">Object B</param>
    /// <returns>
    /// true if equal
    /// </returns>
    public static bool operator ==(IdName a, IdName b)
    {
      // Two nulls are equal. A null compared with a non-null is not equal. Otherwise Equals
      // decides.
      if (object.ReferenceEquals(a, null) && object.ReferenceEquals(b, null))
      {
        return true;
      }

      if (!object.ReferenceEquals(a, null))
      {
        return a.Equals(b);
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Operator != override for IdName equality checks
    /// </summary>
    /// <param name="a">Object A</param>
    /// <param name="b">Object B</param>
    /// <returns>
    /// true if not equal
    /// </returns>
    public static bool operator !=(IdName a, IdName b)
    {
      return !(a == b);
    }

    /// <summary>
    /// Returns the string representation of this object
    /// </summary>
    /// <returns>The string representation of this object</returns>
    public override string ToString()
    {
      return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0}, {1})", this.Id, this.Name);
    }

    /// <summary>
    /// string to IdName parser
    /// </summary>
    /// <param name="value">value string</param>
    /// <returns>the parsed object</returns>
    public static IdName Parse(string value)
    {
      // A null input gives null. An empty string gives the shared Empty instance itself, not a
      // copy.
      if (value == null)
      {
        return null;
      }

      if (value == string.Empty)
      {
        return Empty;
      }

      // Whitespace-only input trims to "" and has no Guid text, so the call ends in
      // FormatException.
      value = value.Trim();
      if (value.ToUpperInvariant() == "EMPTY")
      {
        return Empty;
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
        value = value + ",";
        i = value.Length - 1;
      }

      try
      {
        string sId = value.Substring(0, i);
        // Example: "(11111111-2222-3333-4444-555555555555, Foo)" gives that Id and Name "Foo".
        // This is the form ToString writes.
        string sName = value.Substring(i + 1, value.Length - i - 1).Trim();
        return new IdName
        {
          Id = new Guid(sId), Name = sName
        };
      }
      catch (Exception e)
      {
        // Any failure, such as unparsable Guid text, is reported as FormatException with the
        // original as inner exception.
        throw new FormatException("Invalid format", e);
      }
    }

    #endregion public members

    #region INotifyPropertyChanged Members

    /// <summary>
    /// Event raised when a property is changed
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises the <see cref="PropertyChanged"/> event
    /// </summary>
    /// <param name="propertyName">property name</param>
    protected virtual void OnPropertyChanged(string propertyName)
    {
      // Copy the delegate first so that a handler removed concurrently cannot cause a null
      // invocation.
      PropertyChangedEventHandler propertyChangedEventHandler = this.PropertyChanged;
      if (propertyChangedEventHandler != null)
      {
        propertyChangedEventHandler(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion INotifyPropertyChanged Members
  }
}
