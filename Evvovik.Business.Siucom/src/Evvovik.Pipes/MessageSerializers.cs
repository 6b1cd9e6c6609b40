using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Evvovik.Pipes
{
    /// <summary>
    /// Reads a message and its payload from the bytes received on a pipe (binary serialization).
    /// </summary>
    public static class MessageSerializers
    {
        public static object DeserializeObject(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }

        public static Message DeserializeMessage(byte[] data)
        {
            return (Message)DeserializeObject(data);
        }
    }
}
