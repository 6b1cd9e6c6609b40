using Evvovik.ComponentModel;
using System.ComponentModel;

namespace Evvovik.Can
{
    /// <remarks>Use when specifying <see cref="ICanMessageProducer.CanMessage"/>.</remarks>
    public class CanMessageEventArgs : ComponentModel.HandledEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the CanMessageEventArgs class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public CanMessageEventArgs()
            : base(false)
        { }

        /// <summary>
        /// Initializes a new instance of the CanMessageEventArgs class.
        /// </summary>
        /// <param name="canMessage">The <see cref="CanMessage"/> object.</param>
        public CanMessageEventArgs(CanMessage canMessage)
            : base(false)
        {
            // No null check here, so a null message is accepted and only fails later in ToString.
            this.CanMessage = canMessage;
        }

        private CanMessage _canMessage;
        /// <summary>
        /// Gets or sets the <see cref="CanMessage"/> object.
        /// </summary>
        public CanMessage CanMessage { get { return _canMessage; }
            // The setter stays public but hidden from IntelliSense, so handlers can still swap the
            // message while normal callers see it as read-only.
            [EditorBrowsable(EditorBrowsableState.Never)]
            set { _canMessage = value; } }

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Throws NullReferenceException when the message is null, for example after the
            // parameterless constructor.
            return this.CanMessage.ToString();
        }
    }
}
