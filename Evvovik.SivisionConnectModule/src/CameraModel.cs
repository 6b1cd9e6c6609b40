/*
 * Mutable camera record with an id, a display name and an enabled flag; each setter raises
 * PropertyChanged with the property's name. Identity rests on the id alone: two models with the
 * same id are equal and hash alike, whatever their name or enabled flag.
 */
using System;
using System.ComponentModel;

namespace Evvovik.SivisionConnect
{
    public class CameraModel
    {
        #region Private fields

        private bool _enabled;
        private string _name;
        private Guid _id;

        #endregion Private fields

        #region Public properties

        public Guid Id
        {
            get { return _id; }
            // Raises PropertyChanged even when the new value equals the old one; the same holds
            // for Name and Enabled.
            set
            {
                _id = value;
                OnPropertyChanged("Id");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                OnPropertyChanged("Enabled");
            }
        }

        #endregion Public properties

        #region Constructors

        public CameraModel() {}

        /// <summary>
        /// Assigns the fields directly, so no PropertyChanged is raised during construction.
        /// </summary>
        public CameraModel(Guid id, string name, bool enabled)
        {
            _id = id;
            _name = name;
            _enabled = enabled;
        }

        #endregion Constructors

        #region Overrides

        protected bool Equals(CameraModel other)
        {
            return _id.Equals(other._id);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type match is required, so an instance of a subclass never equals a plain
            // CameraModel with the same id.
            if (obj.GetType() != GetType()) return false;
            return Equals((CameraModel) obj);
        }

        public override int GetHashCode()
        {
            // Id is settable, so changing it on a model already held in a hash-based collection
            // leaves that model filed under its old hash.
            return _id.GetHashCode();
        }

        public static bool operator ==(CameraModel left, CameraModel right)
        {
            // object.Equals handles null on either side and otherwise calls the override, so two
            // nulls compare equal and null never equals an instance.
            return Equals(left, right);
        }

        public static bool operator !=(CameraModel left, CameraModel right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            // Null for a model made with the parameterless constructor until Name is set.
            return _name;
        }
        #endregion Overrides

        #region Event handling

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
