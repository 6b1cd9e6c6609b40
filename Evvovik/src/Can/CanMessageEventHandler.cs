namespace Evvovik.Can
{
    /// <summary>
    /// Represents the method that will handle an <see cref="ICanMessageProducer.CanMessage"/> event of an <see cref="ICanMessageProducer"/> instance.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="CanMessageEventArgs"/> that contains the event data.</param>
    public delegate void CanMessageEventHandler(object sender, CanMessageEventArgs e);
}
