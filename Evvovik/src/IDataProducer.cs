namespace Evvovik
{
    /// <summary>
    /// Provides an API to forward data which is received by an <see cref="IDataConsumer"/>.
    /// </summary>
    public interface IDataProducer
    {
        /// <summary>
        /// Occurs when data was received.
        /// </summary>
        event DataEventHandler Data;
    }
}
