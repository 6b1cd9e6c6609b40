/*
 * Carries the activation state raised by IFendenexControlDevice.OperationStateChanged; only the
 * constructor sets Activated.
 */
namespace Evvovik.Camera.OpenInterface.Control
{
    public class OperationStateChangedEventArgs : System.EventArgs
    {
        public bool Activated { get; private set; }

        public OperationStateChangedEventArgs(bool activated)
        {
            Activated = activated;
        }
    }
}
