using System;

namespace Evvovik.Pipes
{
    public enum MessageID
    {
        /// <summary>
        /// The payload is an object in binary serialization.
        /// </summary>
        DataMessage
    }

    /// <summary>
    /// One message on a pipe: its kind, the type of its payload and the serialized payload.
    /// </summary>
    [Serializable]
    public class Message
    {
        public Message(MessageID messageId, Type messageType, byte[] payload)
        {
            MessageId = messageId;
            MessageType = messageType;
            Payload = payload;
        }

        public MessageID MessageId { get; private set; }

        public Type MessageType { get; private set; }

        public byte[] Payload { get; private set; }
    }

    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(byte[] message)
        {
            Message = message;
        }

        /// <summary>
        /// The message as received; MessageSerializers.DeserializeMessage reads it.
        /// </summary>
        public byte[] Message { get; private set; }
    }
}
