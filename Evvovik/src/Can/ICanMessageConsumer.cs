namespace Evvovik.Can
{
    /// <summary>
    /// Provides a convenient API for the consumption of <see cref="CanMessage"/>s.
    /// </summary>
    public interface ICanMessageConsumer
    {
        /// <summary>
        /// Handles a <see cref="CanMessage"/>.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="CanMessageEventArgs"/> containing the data to handle.</param>
        /// <remarks>This method may raise the <see cref="ICanMessageProducer.CanMessage"/> event.</remarks>
        void HandleCanMessage(object sender, CanMessageEventArgs e);

        /// <summary>
        /// Processes a <see cref="CanMessage"/> and possibly raises the <see cref="ICanMessageProducer.CanMessage"/> event.
        /// </summary>
        /// <param name="canMessage">The <see cref="CanMessage"/> object to process.</param>
        /// <remarks>This method may raise the <see cref="ICanMessageProducer.CanMessage"/> event.</remarks>
        void ProcessCanMessage(CanMessage canMessage);
    }
}
