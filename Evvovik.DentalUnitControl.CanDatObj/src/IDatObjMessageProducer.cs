/*
 * Raises data object message events and exposes the data object model they belong to.
 */
namespace Evvovik.DentalUnitControl.CanDatObj
{
    public interface IDatObjMessageProducer
    {
        #region Public Events

        event DatObjMessageEventHandler DatObjMessage;

        #endregion

        #region Public Properties

        IDatObjModel DatObjModel { get; }

        #endregion
    }
}
