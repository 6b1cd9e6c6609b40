/*
 * Declares a UDP endpoint that produces and consumes data, exposing its Uri.
 */
using System;
using System.Net.Sockets;

namespace Evvovik.Net.Udp
{
    public interface IUdpClient : IDataProducer, IDataConsumer
    {
        Uri Uri { get; }
        Boolean Enabled { get; set; }
        void Send(Byte[] data);
    }
}
