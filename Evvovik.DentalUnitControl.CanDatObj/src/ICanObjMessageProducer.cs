/*
 * Producer of CAN object message events. It exposes an ICanObjModel and has an Initialize method
 * whose cancellation token defaults to none.
 */
namespace Evvovik.DentalUnitControl.CanDatObj
{
    using System;
    using System.Threading;

    public interface ICanObjMessageProducer
    {
        #region Public Events

        event EventHandler<CanObjMessageEventArgs> CanObjMessage;

        #endregion

        #region Public Properties

        ICanObjModel CanObjModel { get; }

        #endregion

        #region Public Methods and Operators

        void Initialize(CancellationToken ct = new CancellationToken());

        #endregion
    }
}
