/*
 * Carries the new state raised by IFendenexControlDevice.ConnectionStateChanged; only the
 * constructor sets Connected.
 */
namespace Evvovik.Camera.OpenInterface.Control
{
    public class ConnectionStateChangedEventArgs : System.EventArgs
    {
        public bool Connected { get; private set; }

        public ConnectionStateChangedEventArgs(bool connected)
        {
            Connected = connected;
        }
    }
}
