/*
 * A range holds optional lower and upper bounds over a comparable value type. AssertInRange checks
 * a nullable value and throws by default.
 */
namespace Evvovik.DentalUnitControl.CanDatObj
{
    using System;

    public interface IRange<T> where T : struct, IComparable<T>
    {
        #region Public Properties

        Nullable<T> From { get; }

        Nullable<T> To { get; }

        #endregion

        #region Public Methods and Operators

        bool AssertInRange(Nullable<T> value, bool throwExceptions = true);

        #endregion
    }
}
