using System;
using Evvovik.Diagnostics;

namespace Evvovik.Can
{
    /// <remarks>Use when specifying <see cref="ICanMessageProducer.CanMessageFaulted"/>.</remarks>
    [Serializable]
    public class CanMessageFaultedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the CanMessageFaultedEventArgs class.
        /// </summary>
        /// <param name="canMessage">The <see cref="CanMessage"/> object.</param>
        /// <param name="exception">The <see cref="Exception"/> object.</param>
        public CanMessageFaultedEventArgs(CanMessage canMessage, Exception exception)
        {
            // Both arguments are required so that ToString can always use Exception.Message and
            // the message without null checks.
            if (object.ReferenceEquals(canMessage, null))
                throw new ArgumentNullException("canMessage");
            if (object.ReferenceEquals(exception, null))
                throw new ArgumentNullException("exception");
            this.CanMessage = canMessage;
            this.Exception = exception;
        }

        /// <summary>
        /// Gets the <see cref="CanMessage"/> object.
        /// </summary>
        public CanMessage CanMessage
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the <see cref="Exception"/> object.
        /// </summary>
        public Exception Exception
        {
            get;
            private set;
        }

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Produces the exception message, then ": ", then the message's own string form.
            return this.Exception.Message + ": " + this.CanMessage;
        }
    }
}
