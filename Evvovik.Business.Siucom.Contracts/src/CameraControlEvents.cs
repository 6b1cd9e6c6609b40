/*
 * Declares an empty sealed class with only a public parameterless constructor.
 */
namespace Evvovik.Business.Siucom.Contracts
{
    public sealed class CameraControlEvents
    {
        public CameraControlEvents()
        {
        }
    }

}
