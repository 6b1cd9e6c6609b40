/*
 * Lists the states an authentication client can be in, plus the handler type for state-change
 * events.
 */
namespace Evvovik.DentalUnitControl.Authentication
{
    public enum AuthClientState
    {
        Indeterminate,
        Authenticating,
        Authenticated,
        AuthenticationFailed
    }

    public delegate void AuthClientStateChangedEventHandler(object sender, AuthClientStateChangedEventArgs e);
}
