using System.Runtime.CompilerServices;

namespace Evvovik
{
    /// <summary>
    /// Provides an implementation of <see cref="IDataConsumer"/>.
    /// </summary>
    public class NotifyDataConsumer : IDataConsumer, IDataProducer
    {
        /// <summary>
        /// Occurs when data was received.
        /// </summary>
        public event DataEventHandler Data;

        /// <summary>
        /// Raises the <see cref="Data"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="DataEventArgs"/> containing the data to handle.</param>
        public void HandleData(object sender, DataEventArgs e)
        {
            // The delegate is copied to a local so that a handler unsubscribing on another thread
            // between the null check and the call does no harm.
            DataEventHandler dataHandler = this.Data;
            if (dataHandler != null)
            {
                // Sender precedence: the explicit argument first, then the configured Sender
                // property, then this instance.
                dataHandler(sender ?? this.Sender ?? this, e);
            }
        }

        /// <summary>
        /// Processes a block of data and raises the <see cref="Data"/> event.
        /// </summary>
        /// <param name="data">A block of data.</param>
        public void ProcessData(byte[] data)
        {
            // Passing null as sender lets the Sender property or this instance become the event
            // source.
            this.HandleData(null, new DataEventArgs(data));
        }

        /// <summary>
        /// Gets or sets the sender of the <see cref="Data"/> event.
        /// </summary>
        public object Sender { get; set; }
    }
}
