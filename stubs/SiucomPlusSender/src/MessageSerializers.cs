// Part of the stand-in for the dental unit's remote-control program: writes a message as 012's
// Evvovik.Pipes.MessageSerializers reads it.
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Evvovik.Pipes;

namespace Evvovik.SiucomPlusSender
{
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

        /// <summary>
        /// A data message carrying the value, typed as the value's runtime type.
        /// </summary>
        public static byte[] SerializeMessage(object value)
        {
            return SerializeObject(new Message(MessageID.DataMessage, value.GetType(), SerializeObject(value)));
        }
    }
}
