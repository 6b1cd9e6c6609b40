namespace Evvovik.DentalUnitControl.CanDatObj
{
    /// <summary>
    /// A data object: a named value inside the payload of a CAN object (see DatObj for its bit
    /// position, length and value type).
    /// </summary>
    public interface IDatObj : IObj
    {
    }
}
