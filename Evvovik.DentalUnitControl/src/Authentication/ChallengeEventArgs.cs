namespace Evvovik.DentalUnitControl.Authentication {
    using System.ComponentModel;

    /// <summary>
    /// Provides data for events that are associated with a <see cref="ChallengeMessage"/>.
    /// </summary>
    public class ChallengeEventArgs : HandledEventArgs {
        /// <summary>
        /// Client side: a handler inspects the server's challenge and may set ResponseMessage and
        /// Handled to answer it.
        /// </summary>
        private ChallengeMessage _challengeMessage;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChallengeEventArgs"/> class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public ChallengeEventArgs() : base(false) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChallengeEventArgs"/> class using the given <see cref="ChallengeMessage"/>.
        /// </summary>
        /// <param name="challengeMessage">The received <see cref="ChallengeMessage"/>.</param>
        public ChallengeEventArgs(ChallengeMessage challengeMessage) : this() { this.ChallengeMessage = challengeMessage; }

        /// <summary>
        /// Gets the received <see cref="ChallengeMessage"/>.
        /// </summary>
        public ChallengeMessage ChallengeMessage {
            get { return this._challengeMessage; }
            [EditorBrowsable(EditorBrowsableState.Advanced)]
            set { this._challengeMessage = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="Authentication.ResponseMessage"/>.
        /// </summary>
        public ResponseMessage? ResponseMessage { get; set; }
    }
}
