namespace Evvovik
{
    /// <summary>
    /// Provides a convenient API for the consumption of byte data.
    /// </summary>
    public interface IDataConsumer
    {
        /// <summary>
        /// Handles a block of data.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="DataEventArgs"/> containing the data to handle.</param>
        void HandleData(object sender, DataEventArgs e);

        /// <summary>
        /// Processes a block of data.
        /// </summary>
        /// <param name="data">A block of data.</param>
        /// <remarks>This method may raise the <see cref="IDataProducer.Data"/> event.</remarks>
        void ProcessData(byte[] data);
    }
}
