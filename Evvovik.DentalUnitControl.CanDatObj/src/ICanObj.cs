/*
 * A CAN object with an identifier, a direction, a byte length and its data objects.
 */
namespace Evvovik.DentalUnitControl.CanDatObj
{
    public interface ICanObj : IObj
    {
		int Id { get; }
		CanDirection Direction { get; }
		byte Length { get; }
        IDatObj[] Objects { get; }
    }
}
