namespace Evvovik.SivisionConnect
{
  using System;
  using System.ComponentModel;
  using System.Runtime.Serialization;
  using Evvovik.SivisionConnect.Configuration;

  /// <summary>
  /// Id - Name pair that identifies a client of the SivisionConnect services, with its human readable name
  /// </summary>
  [Serializable]
  [TypeConverter(typeof(ClientKeyTypeConverter))]
  [DataContract(Namespace = "http://sivisionconnect.example")]
  public class ClientKey : IEquatable<ClientKey>
  {
    /// <summary>
    /// standard empty key. (Id = Guid.Empty, Name = "None")
    /// </summary>
    public static readonly ClientKey Empty = new ClientKey(Guid.Empty, "None");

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
    /// Initializes a new instance of the <see cref="ClientKey"/> class.
    /// </summary>
    /// <param name="id">client id</param>
    /// <param name="name">Human readable client name</param>
    public ClientKey(Guid id, string name)
    {
      this._Id = id;
      this._Name = name;
    }

    /// <summary>
    /// gets the Id
    /// </summary>
    public Guid Id
    {
      get { return this._Id; }
    }

    /// <summary>
    /// gets the Name
    /// </summary>
    public string Name
    {
      get { return this._Name; }
    }

    /// <summary>
    /// Returns the hash code of the id.
    /// </summary>
    public override int GetHashCode()
    {
      return this.Id.GetHashCode();
    }

    /// <summary>
    /// Returns true, if the object is a ClientKey with the same Id
    /// </summary>
    public override bool Equals(object obj)
    {
      return this.Equals(obj as ClientKey);
    }

    /// <summary>
    /// Returns true, if the ClientKey objects' Ids match; the Name is for humans (GetHashCode and DeviceKey go by Id too)
    /// </summary>
    public bool Equals(ClientKey other)
    {
      return !object.ReferenceEquals(other, null) && this.Id == other.Id;
    }

    /// <summary>
    /// Operator == override for ClientKey equality checks; two nulls are equal
    /// </summary>
    public static bool operator ==(ClientKey a, ClientKey b)
    {
      return object.ReferenceEquals(a, null) ? object.ReferenceEquals(b, null) : a.Equals(b);
    }

    /// <summary>
    /// Operator != override for ClientKey equality checks
    /// </summary>
    public static bool operator !=(ClientKey a, ClientKey b)
    {
      return !(a == b);
    }

    /// <summary>
    /// Returns the string representation "(id, name)", which <see cref="Parse"/> reads back
    /// </summary>
    public override string ToString()
    {
      return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0}, {1})", this.Id, this.Name);
    }

    /// <summary>
    /// string to ClientKey parser, as <see cref="IdName.Parse"/> reads it: "(id, name)", "id, name", "" or "Empty"; null gives null
    /// </summary>
    /// <param name="value">value string</param>
    /// <returns>the parsed object</returns>
    public static ClientKey Parse(string value)
    {
      IdName idName = IdName.Parse(value);
      return idName == null ? null : new ClientKey(idName.Id, idName.Name);
    }
  }
}
