namespace Evvovik.DentalUnitControl.Authentication {
    using System.ComponentModel;

    /// <summary>
    /// Provides data for events that are associated with an <see cref="AuthenticateMessage"/>.
    /// </summary>
    public class AuthenticateEventArgs : HandledEventArgs {
        /// <summary>
        /// Event args for the server side: a handler reads the incoming message and may set
        /// ChallengeMessage and Handled to supply the reply.
        /// </summary>
        private AuthenticateMessage _authenticateMessage;

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticateEventArgs"/> class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public AuthenticateEventArgs() : base(false) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticateEventArgs"/> class using the given <see cref="AuthenticateMessage"/>.
        /// </summary>
        /// <param name="authenticateMessage">The received <see cref="AuthenticateMessage"/>.</param>
        public AuthenticateEventArgs(AuthenticateMessage authenticateMessage) : this() { this.AuthenticateMessage = authenticateMessage; }

        /// <summary>
        /// Gets the received <see cref="AuthenticateMessage"/>.
        /// </summary>
        public AuthenticateMessage AuthenticateMessage {
            get { return this._authenticateMessage; }
            [EditorBrowsable(EditorBrowsableState.Advanced)]
            set { this._authenticateMessage = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="Authentication.ChallengeMessage"/>.
        /// </summary>
        public ChallengeMessage? ChallengeMessage { get; set; }
    }
}
