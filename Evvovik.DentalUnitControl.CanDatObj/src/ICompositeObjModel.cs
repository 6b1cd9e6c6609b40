/*
 * A composite model combines a CAN object model with a data object model. It both consumes and
 * produces CAN messages, CAN object messages and data object messages, and it reports readiness
 * and property changes. Suspend and Resume each take a set of CAN objects. Resume also takes a
 * publish flag that defaults to true, plus a cancellation token. Reset and a cancellable
 * Initialize complete its control methods.
 */
namespace Evvovik.DentalUnitControl.CanDatObj
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading;

    using Evvovik.Can;

    public interface ICompositeObjModel
        : ICanObjMessageConsumer, ICanObjMessageProducer, IDatObjMessageProducer, IIsReady, INotifyPropertyChanged, ICanMessageConsumer, ICanMessageProducer
    {
        #region Public Properties

        ICanObjModel CanObjModel { get; }

        IDatObjModel DatObjModel { get; }

        #endregion

        #region Public Methods and Operators
		void Suspend(IEnumerable<ICanObj> objects);

        void Resume(IEnumerable<ICanObj> objects, bool publish = true, CancellationToken ct = new CancellationToken());

        void Reset();


        void Initialize(CancellationToken ct = new CancellationToken());

        #endregion
    }
}
