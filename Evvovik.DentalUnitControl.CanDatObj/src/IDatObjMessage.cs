/*
 * A message about one data object, carrying its raw value, its mapped value and a nullable
 * ResetStatusPreview.
 */
namespace Evvovik.DentalUnitControl.CanDatObj
{
    using System;

    public interface IDatObjMessage : IObjMessage<IDatObj>
    {
        #region Public Properties

        object RawValue { get; }

        Nullable<bool> ResetStatusPreview { get; }

        object Value { get; }

        #endregion
    }
}
