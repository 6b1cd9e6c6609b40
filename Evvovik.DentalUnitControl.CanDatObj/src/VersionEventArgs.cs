/*
 * Serializable event data pairing a Version with an optional UnitType, as NotifyVersionDatObjModel
 * raises when its major-minor value changes. Concatenation in ToString prints a null part as
 * empty, so version 1.2 with no unit type gives "Version: 1.2, Unit Type: ".
 */
using System;
using System.ComponentModel;

namespace Evvovik.DentalUnitControl.CanDatObj
{
    using Version = System.Version;
    [Serializable]
    public class VersionEventArgs : EventArgs
    {
        private Version _Version;
        private UnitType? _UnitType;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public VersionEventArgs()
        {
        }

        public VersionEventArgs(Version version, UnitType? unitType)
        {
            Version = version;
            UnitType = unitType;
        }

        public Version Version {
            get { return _Version; }
            [EditorBrowsable(EditorBrowsableState.Never)]
            set { _Version = value; }
        }

        public UnitType? UnitType {
            get { return _UnitType; }
            [EditorBrowsable(EditorBrowsableState.Never)]
            set {
                _UnitType = value;
            }
        }

        public override string ToString() {
            return "Version: "+Version+", Unit Type: " + UnitType;
        }
    }
}
