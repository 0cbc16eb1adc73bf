/*
 * Turns a byte array back into an object with BinaryFormatter, reading from a memory stream that
 * is disposed afterwards.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Zero.Plugins.Utils
{
    public static class SerializerUtils
    {
        public static object BinaryDeserialize(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream(data))
            {
                return new BinaryFormatter().Deserialize(ms);
            }
        }
    }
}
