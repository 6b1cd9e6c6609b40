/*
 * Declares one member, ActivateBootLoader, which returns a bool result.
 */
namespace Evvovik.Camera.OpenInterface.Control
{
    public interface IFendenexFirmwareUpdate
    {
        bool ActivateBootLoader();
    }
}
