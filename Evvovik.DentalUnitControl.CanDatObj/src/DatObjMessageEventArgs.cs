/*
 * Event data that carries a single IDatObjMessage to event handlers.
 */
namespace Evvovik.DentalUnitControl.CanDatObj
{
    public class DatObjMessageEventArgs : ObjMessageEventArgs<IDatObjMessage>
    {
        public DatObjMessageEventArgs(IDatObjMessage message) : base(message) {
        }
    }
}
