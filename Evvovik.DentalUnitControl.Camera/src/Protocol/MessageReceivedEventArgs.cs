using System;
using System.IO;
using System.Text;

namespace Evvovik.DentalUnitControl.Camera.Protocol
{
    /// <summary>
    /// One received message (the bytes between two frame terminators, see MessageEndpoint).
    /// </summary>
    internal class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(MemoryStream messageStream)
        {
            MessageStream = messageStream;
        }

        public MemoryStream MessageStream { get; private set; }

        /// <summary>
        /// The message as UTF-8 text, for logging.
        /// </summary>
        public String MessageString
        {
            get { return MessageStream == null ? null : Encoding.UTF8.GetString(MessageStream.ToArray()); }
        }
    }
}
