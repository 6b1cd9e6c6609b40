namespace Evvovik.DentalUnitControl.Authentication {
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Provides data for events that are associated with a change of the <see cref="AuthClient"/> authentication state.
    /// </summary>
    public class AuthClientStateChangedEventArgs : EventArgs {
        /// <summary>
        /// Only the exception constructor sets this field, so IsError is true only for args built
        /// from an exception or later given one through the setter.
        /// </summary>
        private Exception _exception;
        private AuthClientState _authenticationState;

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthClientStateChangedEventArgs"/> class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public AuthClientStateChangedEventArgs() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthClientStateChangedEventArgs"/> class using the given <see cref="Exception"/>.
        /// </summary>
        /// <param name="exception">The <see cref="Exception"/> associated with an authentication failure.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public AuthClientStateChangedEventArgs(Exception exception) {
            this.Exception = exception;
            // An exception always means failure; this pairing is the only way the shown code
            // produces the AuthenticationFailed state.
            this.AuthenticationState = AuthClientState.AuthenticationFailed;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthClientStateChangedEventArgs"/> class using the given <see cref="AuthClientState"/>.
        /// </summary>
        /// <param name="authenticationState">The new authentication state.</param>
        public AuthClientStateChangedEventArgs(AuthClientState authenticationState) {
            // Failed is reserved for the exception constructor so that a failed state normally
            // carries its cause; passing it here throws.
            if (authenticationState == AuthClientState.AuthenticationFailed) {
                throw new ArgumentException("authenticationState");
            }
            this.AuthenticationState = authenticationState;
        }

        /// <summary>
        /// Gets a value indicating whether a <see cref="Exception"/> is active.
        /// </summary>
        public bool IsError { get { return !object.ReferenceEquals(this.Exception, null); } }

        /// <summary>
        /// Gets the <see cref="Exception"/> for the authentication.
        /// </summary>
        public Exception Exception {
            get { return this._exception; }
            [EditorBrowsable(EditorBrowsableState.Advanced)]
            set { this._exception = value; }
        }

        /// <summary>
        /// Gets the <see cref="AuthClientState"/> for the authentication.
        /// </summary>
        public AuthClientState AuthenticationState {
            // Defaults to the enum's zero value when the parameterless constructor is used and
            // nothing is set.
            get { return this._authenticationState; }
            [EditorBrowsable(EditorBrowsableState.Advanced)]
            set { this._authenticationState = value; }
        }
    }
}
