/*
 * A message has an optional timestamp, the object it concerns and a free Tag. The generic form
 * narrows Object covariantly to T.
 */
namespace Evvovik.DentalUnitControl.CanDatObj
{
    using System;

    public interface IMessage
    {
        #region Public Properties

        DateTime? Timestamp { get; }

        object Object { get; }

        object Tag { get; }

        #endregion
    }

    public interface IMessage<out T> : IMessage
    {
        #region Public Properties

        new T Object { get; }

        #endregion
    }
}
