/*
 * A data object that exposes a Range<T> of bounds over a comparable value type.
 */
namespace Evvovik.DentalUnitControl.CanDatObj
{
    using System;

    public interface IRangeDatObj<T> : IDatObj where T : struct, IComparable<T>
    {
        #region Public Properties

        Range<T> Range { get; }

        #endregion
    }
}
