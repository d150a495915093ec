/*
 * Registers an OdinSerializer formatter that stores a Vector3Int as three ints in the order x, y,
 * z. Read must take them in exactly the order Write emits them, or the components swap.
 */
using OdinSerializer;
using UnityEngine;
using static OdinSerializer.Serializer;

[assembly: RegisterFormatter(typeof(Vector3IntFormatter))]

public class Vector3IntFormatter : MinimalBaseFormatter<Vector3Int>
{
    /// <summary>
    /// One int serializer, fetched once, is shared by every read and write.
    /// </summary>
    private static readonly Serializer<int> IntSerializer = Get<int>();
    protected override void Read(ref Vector3Int value, IDataReader reader)
    {
        value.x = IntSerializer.ReadValue(reader);
        value.y = IntSerializer.ReadValue(reader);
        value.z = IntSerializer.ReadValue(reader);
    }

    protected override void Write(ref Vector3Int value, IDataWriter writer)
    {
        IntSerializer.WriteValue(value.x, writer);
        IntSerializer.WriteValue(value.y, writer);
        IntSerializer.WriteValue(value.z, writer);
    }
}
