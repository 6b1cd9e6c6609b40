namespace Evvovik.DentalUnitControl.Authentication {
    using System.ComponentModel;

    /// <summary>
    /// Provides data for events that are associated with a <see cref="ResponseMessage"/>.
    /// </summary>
    public class ResponseEventArgs : HandledEventArgs {
        /// <summary>
        /// Server side: a handler checks the client's response and may set StatusMessage and
        /// Handled to report the result.
        /// </summary>
        private ResponseMessage _responseMessage;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResponseEventArgs"/> class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public ResponseEventArgs() : base(false) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResponseEventArgs"/> class using the given <see cref="ResponseMessage"/>.
        /// </summary>
        /// <param name="responseMessage">The received <see cref="ResponseMessage"/>.</param>
        public ResponseEventArgs(ResponseMessage responseMessage) : this() { this.ResponseMessage = responseMessage; }

        /// <summary>
        /// Gets the received <see cref="ResponseMessage"/>.
        /// </summary>
        public ResponseMessage ResponseMessage {
            get { return this._responseMessage; }
            [EditorBrowsable(EditorBrowsableState.Advanced)]
            set { this._responseMessage = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="Authentication.StatusMessage"/>.
        /// </summary>
        public StatusMessage? StatusMessage { get; set; }
    }
}
