/*
 * Tracks the version DAT objects of a unit: a uint major-minor value exposed as Version and a byte
 * unit type exposed as UnitType. ProcessDatObjMessage routes each incoming message by object
 * identity to the matching raw property, whose setter raises OnDatObjPropertyChanged only when the
 * value actually changes. The private method marked DatObjPropertyChanged then turns a major-minor
 * change into a PropertyChanged for Version and a VersionChanged event. While a message is applied
 * it sits on the Tags stack, so change events created meanwhile carry it as their tag.
 */
using System;
using System.Diagnostics.Contracts;
using System.Threading;

namespace Evvovik.DentalUnitControl.CanDatObj
{
    using Version = System.Version;
    public class NotifyVersionDatObjModel : DatObjModelBase  
    {
        #region Backing fields for properties

        private uint? _AK_VERSION_DATOBJ__MAJOR_MINOR;
        private byte? _AK_VERSION_DATOBJ__UNIT_TYPE;

        #endregion Backing fields for properties

        #region Methods

        /// <summary>
        /// Clears unit type before major-minor, so when the version handler fires for the cleared
        /// major-minor, UnitType in its VersionEventArgs is already null.
        /// </summary>
        public override void Initialize(CancellationToken ct = default(CancellationToken)) {
            AK_VERSION_DATOBJ__UNIT_TYPE = null;
            AK_VERSION_DATOBJ__MAJOR_MINOR = null;
        }

        public override void ProcessDatObjMessage(IDatObjMessage datObjMessage) {
            if (ReferenceEquals(datObjMessage, null)) {
                return;
            }
            // Push and pop are paired in try/finally so a failing cast or handler never leaves
            // this message on the stack for later events.
            var tags = Tags;
            try {
                if (tags != null) {
                    tags.Push(datObjMessage);
                }
                var datObj = datObjMessage.Object as DatObj;
                if (ReferenceEquals(datObj, DatObjDefinition.AK_VERSION_DATOBJ__MAJOR_MINOR)) {
                    // Unboxing needs Value to be a boxed uint here and a boxed byte below; any
                    // other type throws InvalidCastException.
                    AK_VERSION_DATOBJ__MAJOR_MINOR = (uint)datObjMessage.Value;
                } else if (ReferenceEquals(datObj, DatObjDefinition.AK_VERSION_DATOBJ__UNIT_TYPE)) {
                    AK_VERSION_DATOBJ__UNIT_TYPE = (byte)datObjMessage.Value;
                }
            } finally {
                if (tags != null) {
                    tags.Pop();
                }
            }
        }

        [DatObjPropertyChanged]
        private void NotifyVersion_DatObjPropertyChanged(object sender, DatObjPropertyChangedEventArgs e) {
            var datObj = e.Object;
            // Only major-minor changes trigger notification; a unit-type change on its own raises
            // no VersionChanged.
            if (ReferenceEquals(datObj, DatObjDefinition.AK_VERSION_DATOBJ__MAJOR_MINOR)) {
                OnPropertyChanged("Version");
                OnVersionChanged(new VersionEventArgs(Version,UnitType));
            }
        }
            
        protected override IDatObj GetDatObjByPropertyName(string propertyName) {   
            if (!string.IsNullOrWhiteSpace(propertyName)) {
                // Only the major-minor name is mapped here; every other name, and a blank one, is
                // resolved by the base class.
                if (propertyName.Equals(DatObjDefinition.AK_VERSION_DATOBJ__MAJOR_MINOR.Name)) {
                    return DatObjDefinition.AK_VERSION_DATOBJ__MAJOR_MINOR;
                }
                return base.GetDatObjByPropertyName(propertyName);	
            } else {
                return base.GetDatObjByPropertyName(propertyName);
            }
        }
        #endregion

        #region Properties
        #region Properties from DAT objects
        public uint? AK_VERSION_DATOBJ__MAJOR_MINOR {
            get {
                return _AK_VERSION_DATOBJ__MAJOR_MINOR;
            }
            protected internal set {
                if (value != _AK_VERSION_DATOBJ__MAJOR_MINOR) {
                    _AK_VERSION_DATOBJ__MAJOR_MINOR = value;
                    OnDatObjPropertyChanged(new DatObjPropertyChangedEventArgs<uint?>(DatObjDefinition.AK_VERSION_DATOBJ__MAJOR_MINOR, value));
                }
            }
        }
        public byte? AK_VERSION_DATOBJ__UNIT_TYPE {
            get {
                return _AK_VERSION_DATOBJ__UNIT_TYPE;
            }
            protected internal set {
                if (value != _AK_VERSION_DATOBJ__UNIT_TYPE) {
                    _AK_VERSION_DATOBJ__UNIT_TYPE = value;
                    OnDatObjPropertyChanged(new DatObjPropertyChangedEventArgs<byte?>(DatObjDefinition.AK_VERSION_DATOBJ__UNIT_TYPE, value));
                }
            }
        }
        #endregion

        #region Properties by semantic meaning

        public override Version Version {
            get {
                var majorMinor = AK_VERSION_DATOBJ__MAJOR_MINOR;
                return majorMinor == null ? null : AK_VERSION_DATOBJ__MAJOR_MINOR.Value.Decode<Version>();
            }

            set {
                // System.Version compares by value here, so assigning an equal version writes
                // nothing and raises no event; null clears the raw value.
                if (value != Version) {
                    AK_VERSION_DATOBJ__MAJOR_MINOR = ReferenceEquals(value, null) ? (uint?) null : value.Encode<uint>();
                }
            }
        }

        public override UnitType? UnitType {
            get {
                var rawUnitType = AK_VERSION_DATOBJ__UNIT_TYPE;
                // The byte is cast straight to the enum with no check that it names a defined
                // member.
                return rawUnitType == null ? (UnitType?) null : (UnitType)rawUnitType;
            }

            set {
                AK_VERSION_DATOBJ__UNIT_TYPE = value == null ? (byte?) null : (byte) value.Value;
            }
        }

        #endregion Properties by semantic meaning

        #endregion Properties

        #region Static property for DatObj definitions

        public static class DatObjDefinition
        {
            /// <summary>
            /// Messages and the change handler compare against these instances by reference, and
            /// the name string is what GetDatObjByPropertyName matches.
            /// </summary>
            public static readonly DatObj AK_VERSION_DATOBJ__MAJOR_MINOR = new DatObj(0, "AK_VERSION_DATOBJ__MAJOR_MINOR", 1, 32, typeof(uint));
            public static readonly DatObj AK_VERSION_DATOBJ__UNIT_TYPE = new DatObj(1, "AK_VERSION_DATOBJ__UNIT_TYPE", 33, 6, typeof(byte));
        }

        #endregion
    }
}
