/*
 * A data object model finds data objects by property-name string. It raises DatObjPropertyChanged,
 * DatObjEvent and PropertyChanged, consumes data object messages and offers a cancellable
 * Initialize.
 */
namespace Evvovik.DentalUnitControl.CanDatObj
{
    using System.ComponentModel;
    using System.Threading;

    public interface IDatObjModel : INotifyPropertyChanged, IDatObjMessageConsumer
    {
        #region Public Events

        event DatObjPropertyChangedEventHandler DatObjPropertyChanged;
        event DatObjEventHandler DatObjEvent;

        #endregion

        #region Public Properties
        
        IDatObj this[string propertyName] { get; }

        #endregion

        #region Public Methods and Operators
        
        void Initialize(CancellationToken ct = new CancellationToken());

        #endregion
    }
}
