/*
 * Two entry points for data object messages: an event-handler signature and a direct call that
 * takes the message.
 */
namespace Evvovik.DentalUnitControl.CanDatObj
{
    /// <summary>
	/// IDatObjMessageConsumer
    /// </summary>
    public interface IDatObjMessageConsumer
    {
        #region Public Methods and Operators
        
        void HandleDatObjMessage(object sender, DatObjMessageEventArgs e);

		void ProcessDatObjMessage(IDatObjMessage message);

        #endregion
    }
}
