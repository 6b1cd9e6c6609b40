/*
 * Carries the usage flag for IFendenexSignalsUsage.UsageChanged; only the constructor sets InUse.
 */
namespace Evvovik.Camera.OpenInterface.Control
{
    public class UsageChangedEventArgs : System.EventArgs
    {
        public bool InUse { get; private set; }

        public UsageChangedEventArgs(bool inUse)
        {
            InUse = inUse;
        }
    }
}
