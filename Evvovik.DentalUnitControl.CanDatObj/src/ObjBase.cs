/*
 * Abstract base for objects identified by an integer index and a name, whose equality and hash
 * code depend only on Index. Setters raise PropertyChanged only when the value really changes. The
 * expression overload hands off to the overridable string overload.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Evvovik.DentalUnitControl.CanDatObj
{
  public abstract class ObjBase : IObj, IEquatable<IObj>, INotifyPropertyChanged
  {
    #region Properties & Attributes

    private Int32 _Index;
    public Int32 Index
    {
      get { return this._Index; }
      set
      { 
        // Equal values return early, so listeners hear nothing when nothing changed.
        if (value != this._Index)
        {
          this._Index = value;
          this.OnPropertyChanged(() => this.Index);
        }
      }
    }

    private String _Name;
    public String Name
    {
      get { return this._Name; }
      set
      {
        // String != compares by value, so assigning an equal string raises no event.
        if (value != this._Name)
        {
          this._Name = value;
          this.OnPropertyChanged(() => this.Name);
        }
      }
    }

    #endregion Properties & Attributes

    #region Constructors

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    protected ObjBase()
    {
    }

    protected ObjBase(Int32 index, String name)
    {
      // Setting through the properties fires PropertyChanged, but no handler can be subscribed
      // while the base constructor runs.
      this.Index = index;
      this.Name = name;
    }

    #endregion Constructors

    #region Methods

    #region IEquatable

    public override Int32 GetHashCode()
    {
      // Matches Equals, since objects with equal Index give equal hashes.
      return this.Index.GetHashCode();
    }

    public override Boolean Equals(Object obj)
    {
      // Anything that is not an IObj becomes null through the as-cast and compares unequal.
      return this.Equals(obj as IObj);
    }

    public Boolean Equals(IObj other)
    {
      if (!Object.ReferenceEquals(other, null))
      {
        // Name is ignored, so index 3 named "A" equals index 3 named "B".
        return this.Index.Equals(other.Index);
      }
      return false;
    }

    public static Boolean operator ==(ObjBase a, ObjBase b)
    {
      // The reference check makes null == null true; a null left operand with a non-null right
      // yields false without calling Equals.
      return Object.ReferenceEquals(a, b) || !Object.ReferenceEquals(a, null) && a.Equals(b);
    }

    public static Boolean operator !=(ObjBase a, ObjBase b)
    {
      return !(a == b);
    }

    #endregion IEquatable

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(String propertyName)
    {
      // The local copy keeps the null check and the call on the same delegate if a handler
      // unsubscribes in between.
      var propertyChanged = this.PropertyChanged;
      if (propertyChanged != null)
      {
        propertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    protected void OnPropertyChanged(Expression<Func<Object>> expression)
    {
      var name = PropertyName.For(expression);
      this.OnPropertyChanged(name);
    }

    #endregion INotifyPropertyChanged

    #endregion Methods
  }
}
