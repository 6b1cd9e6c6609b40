using System;
using System.Collections.Generic;
using System.IO;
using Evvovik.Net.TcpIp;

namespace Evvovik.DentalUnitControl.Camera.Protocol
{
    /// <summary>
    /// Frames messages on the TCP stream of one ITcpIpClient. The framing, used by both ends: each
    /// message is its XML document (UTF-8) followed by one NUL byte (0x00), which XML text never
    /// contains. Received bytes are collected until a terminator; empty frames are skipped.
    /// </summary>
    internal class MessageEndpoint
    {
        public const Byte MessageTerminator = 0x00;

        private readonly ITcpIpClient m_TcpIpClient;
        private readonly MemoryStream m_ReceiveBuffer = new MemoryStream();

        public MessageEndpoint(ITcpIpClient tcpIpClient)
        {
            if (tcpIpClient == null)
                throw new ArgumentNullException("tcpIpClient");

            m_TcpIpClient = tcpIpClient;
            m_TcpIpClient.Data += HandleData;
            // a message cut off by a lost connection is dropped when the next connection starts...
            m_TcpIpClient.ConnectionStateChanged += delegate(object sender, ConnectionStateChangedEventArgs e)
            {
                if (e.ConnectionState == EndpointConnectionState.Connected)
                    lock (m_ReceiveBuffer) m_ReceiveBuffer.SetLength(0);
            };
        }

        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <summary>
        /// Sends the whole stream content as one message.
        /// </summary>
        public void SendMessage(MemoryStream messageStream)
        {
            Byte[] message = messageStream.ToArray();
            Byte[] frame = new Byte[message.Length + 1];
            Array.Copy(message, frame, message.Length);
            frame[message.Length] = MessageTerminator;

            m_TcpIpClient.SendData(frame);
        }

        private void HandleData(Object sender, DataEventArgs e)
        {
            var messages = new List<MemoryStream>();
            lock (m_ReceiveBuffer)
            {
                foreach (Byte b in e.Data)
                {
                    if (b != MessageTerminator)
                    {
                        m_ReceiveBuffer.WriteByte(b);
                        continue;
                    }
                    if (m_ReceiveBuffer.Length > 0)
                        messages.Add(new MemoryStream(m_ReceiveBuffer.ToArray()));
                    m_ReceiveBuffer.SetLength(0);
                }
            }

            foreach (var message in messages)
            {
                var handler = MessageReceived;
                if (handler != null)
                    handler(this, new MessageReceivedEventArgs(message));
            }
        }
    }
}
