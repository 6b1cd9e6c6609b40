/*
 * Typed view of a data object message. It hides the untyped Object, Value and RawValue with
 * covariant typed versions.
 */
namespace Evvovik.DentalUnitControl.CanDatObj
{
    using System;

    public interface IDatObjMessage<out TObject, out TValue, out TRawValue> : IDatObjMessage
        where TObject : IDatObj
    {
        #region Public Properties

        new TObject Object { get; }

        new TValue Value { get; }
        new TRawValue RawValue { get; }

        #endregion
    }
}
