namespace Evvovik.DentalUnitControl.Authentication {
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Provides data for events that are associated with an attempt to authenticate.
    /// </summary>
    public class AuthMessageEventArgs : EventArgs {
        /// <summary>
        /// Typed as object because it may hold any of the four handshake message types.
        /// </summary>
        private object _message;

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthMessageEventArgs"/> class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public AuthMessageEventArgs() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthMessageEventArgs"/> class using the given message <see cref="object"/>.
        /// </summary>
        /// <param name="message">A reference to the received message.</param>
        public AuthMessageEventArgs(object message) {
            // Null is rejected with no parameter name, and the type check below restricts the
            // value to the four handshake message types.
            if (object.ReferenceEquals(message, null)) { throw new ArgumentNullException(); }
            if (!(message is AuthenticateMessage) &&
                !(message is ChallengeMessage) &&
                !(message is ResponseMessage) &&
                !(message is StatusMessage)) { throw new ArgumentException(); }
            // The setter bypasses both checks, so a value set after construction may be null or of
            // another type.
            this.Message = message;
        }

        /// <summary>
        /// Gets a reference to the received message.
        /// </summary>
        public object Message {
            get { return this._message; }
            [EditorBrowsable(EditorBrowsableState.Advanced)]
            set { this._message = value; }
        }
    }
}
