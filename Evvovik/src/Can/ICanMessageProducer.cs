namespace Evvovik.Can
{
    /// <summary>
    /// Provides an API to forward <see cref="CanMessage"/> objects received by an <see cref="ICanMessageConsumer"/> instance.
    /// </summary>
    public interface ICanMessageProducer
    {
        /// <summary>
        /// Occurs when a <see cref="CanMessage"/> was received.
        /// </summary>
        event CanMessageEventHandler CanMessage;

        /// <summary>
        /// Occurs when a serious issue occurred while processing a <see cref="CanMessage"/>.
        /// </summary>
        event CanMessageFaultedEventHandler CanMessageFaulted;
    }
}
