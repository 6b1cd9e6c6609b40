/*
 * Contract for a handler that must be set up by calling Initialize.
 */
namespace Evvovik.Business.Siucom
{
    public interface ISiucomMessagehandler
    {
        void Initialize();
    }
}
