namespace Evvovik
{
    /// <summary>
    /// Represents the method that will handle an <see cref="IDataProducer.Data"/> event of an <see cref="IDataProducer"/> instance.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="DataEventArgs"/> that contains the event data.</param>
    public delegate void DataEventHandler(object sender, DataEventArgs e);
}
