// Stand-in for OdinSerializer's SerializationUtility and DataFormat (the OdinSerializer package is not
// on this machine). The game saves and loads its save data, building templates and offline
// achievements with it. The binary form is this stand-in's own (see BinaryDataWriter); it does not
// read files written by the real OdinSerializer.
using System.IO;

namespace OdinSerializer
{
    public enum DataFormat
    {
        Binary = 0,
    }

    public static class SerializationUtility
    {
        /// <summary>Writes the object graph under value to bytes.</summary>
        public static byte[] SerializeValue<T>(T value, DataFormat format)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryDataWriter writer = new BinaryDataWriter(stream);
                writer.WriteValue(value);
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>Reads back an object graph written by SerializeValue.</summary>
        public static T DeserializeValue<T>(byte[] bytes, DataFormat format)
        {
            using (MemoryStream stream = new MemoryStream(bytes, false))
            {
                return DeserializeValue<T>(stream, format);
            }
        }

        /// <summary>Reads one value from the stream's current position; the stream is left open.</summary>
        public static T DeserializeValue<T>(Stream stream, DataFormat format)
        {
            return new BinaryDataReader(stream).ReadValue<T>();
        }
    }
}
