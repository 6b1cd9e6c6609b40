using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Evvovik.Pipes
{
    /// <summary>
    /// Turns messages and their payloads into bytes for a pipe and back (binary serialization).
    /// </summary>
    public static class MessageSerializers
    {
        public static byte[] SerializeObject(object value)
        {
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, value);
                return stream.ToArray();
            }
        }

        public static object DeserializeObject(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }

        /// <summary>
        /// A data message carrying the value, typed as the value's runtime type.
        /// </summary>
        public static byte[] SerializeMessage(object value)
        {
            return SerializeObject(new Message(MessageID.DataMessage, value.GetType(), SerializeObject(value)));
        }

        public static Message DeserializeMessage(byte[] data)
        {
            return (Message)DeserializeObject(data);
        }
    }
}
