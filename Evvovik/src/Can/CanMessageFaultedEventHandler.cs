namespace Evvovik.Can
{
    /// <summary>
    /// Represents the method that will handle an <see cref="ICanMessageProducer.CanMessageFaulted"/> event of an <see cref="ICanMessageProducer"/> instance.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="CanMessageFaultedEventArgs"/> that contains the event data.</param>
    public delegate void CanMessageFaultedEventHandler(object sender, CanMessageFaultedEventArgs e);
}
