namespace Evvovik.DentalUnitControl.CanDatObj
{
    /// <summary>
    /// Message for Dat Obj or Can Obj whose object type is not known to the reader; gives the
    /// timestamp and tag of IMessage.
    /// </summary>
    public interface IObjMessage : IMessage
    {
    }
}
