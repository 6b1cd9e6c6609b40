namespace Evvovik.Net.TcpIp
{
    /// <summary>
    /// The bytes of one receive on a TcpIpClient; the same instance is raised through
    /// DataReceived and IDataProducer.Data.
    /// </summary>
    public class DataReceivedEventArgs : DataEventArgs
    {
        public DataReceivedEventArgs(byte[] data)
            : base(data)
        { }
    }
}
