// Stand-in for OdinSerializer's Serializer and Serializer<T> (the OdinSerializer package is not on
// this machine): Get<T>() hands out the serializer that a formatter uses to read and write one
// member of type T with the data reader/writer it was given.
namespace OdinSerializer
{
    public abstract class Serializer
    {
        public static Serializer<T> Get<T>()
        {
            return Serializer<T>.Instance;
        }
    }

    public sealed class Serializer<T> : Serializer
    {
        internal static readonly Serializer<T> Instance = new Serializer<T>();

        private Serializer()
        {
        }

        public T ReadValue(IDataReader reader)
        {
            return reader.ReadValue<T>();
        }

        public void WriteValue(T value, IDataWriter writer)
        {
            writer.WriteValue(value);
        }
    }
}
