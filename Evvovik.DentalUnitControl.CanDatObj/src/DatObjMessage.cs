/*
 * Holds one DAT object reading: the typed object it belongs to, the converted value, the raw value
 * it came from, an optional timestamp and an optional reset-status-preview flag. The explicit
 * interface members let code that only knows IDatObjMessage or IObjMessage<IDatObj> read the
 * object as IDatObj and the two values boxed as object. Typed code uses the generic properties
 * instead.
 */
using System;
using System.ComponentModel;

namespace Evvovik.DentalUnitControl.CanDatObj
{
    public class DatObjMessage<TObject, TValue, TRawValue> : 
        ObjMessageBase<TObject>, 
        IDatObjMessage<TObject, TValue, TRawValue>
        where TObject : IDatObj
    {
        #region Fields

        private TValue _Value;
        private TRawValue _RawValue;
        /// <summary>
        /// Null means the sender gave no reset-status-preview choice; the constructor stores null
        /// when that argument is left out.
        /// </summary>
        private bool? _ResetStatusPreview;

        #endregion

        #region Constructors

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public DatObjMessage()
        {
        }

        public DatObjMessage(TObject @object, TValue value, TRawValue rawValue, DateTime? timestamp, bool? resetStatusPreview = null)
            : base(@object, timestamp) {
            Value = value;
            RawValue = rawValue;
            ResetStatusPreview = resetStatusPreview;
        }

        #endregion Constructors

        #region Properties

        TObject IDatObjMessage<TObject, TValue, TRawValue>.Object {
            get { return Object; }
        }

        IDatObj IObjMessage<IDatObj>.Object {
            get { return Object; }
        }

        /// <summary>
        /// A value-type TValue is boxed here, so a reader's unboxing cast such as (uint)Value must
        /// name exactly TValue or it throws.
        /// </summary>
        object IDatObjMessage.Value {
            get { return Value; }
        }

        public TValue Value {
            get { return _Value; }
            [EditorBrowsable(EditorBrowsableState.Advanced)]
            set {
                _Value = value;
            }
        }

        object IDatObjMessage.RawValue {
            get { return RawValue; }
        }

        public TRawValue RawValue {
            get { return _RawValue; }
            [EditorBrowsable(EditorBrowsableState.Advanced)]
            set {
                _RawValue = value;
            }
        }

        public bool? ResetStatusPreview {
            get { return _ResetStatusPreview; }
            [EditorBrowsable(EditorBrowsableState.Advanced)]
            set {
                _ResetStatusPreview = value;
            }
        }

        #endregion Properties

        /// <summary>
        /// Format is "dd.MM.yyyy HH:mm:ss.fff value@object"; HH is the 24-hour clock, as in
        /// ObjMessageBase, and a missing timestamp prints "? ".
        /// </summary>
        public override string ToString()
        {
            // Value and Object go through string concatenation, so a null in either prints as an
            // empty string.
            return
                (Timestamp.HasValue ? Timestamp.Value.ToString("dd.MM.yyyy HH:mm:ss.fff ") : "? ") +
                Value + "@" + Object;
        }
    }
}
