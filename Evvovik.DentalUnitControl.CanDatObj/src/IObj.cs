/*
 * Shared identity of CAN and data objects: an integer Index and a Name.
 */
namespace Evvovik.DentalUnitControl.CanDatObj
{
    public interface IObj
    {
        int Index { get; }
        string Name { get; }
    }
}
