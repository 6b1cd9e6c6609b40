/*
 * Two entry points for CAN object messages: an event-handler signature and a direct call that
 * takes the message.
 */
namespace Evvovik.DentalUnitControl.CanDatObj
{
    /// <summary>
	/// ICanObjMessageConsumer
    /// </summary>
    public interface ICanObjMessageConsumer
    {
        #region Public Methods and Operators
        
        void HandleCanObjMessage(object sender, CanObjMessageEventArgs e);

		void ProcessCanObjMessage(ICanObjMessage message);

        #endregion
    }
}
