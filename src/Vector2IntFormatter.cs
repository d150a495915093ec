/*
 * Registers an OdinSerializer formatter that stores a Vector2Int as two ints, x then y. Read has
 * to consume them in the same order Write emits them.
 */
using OdinSerializer;
using UnityEngine;
using static OdinSerializer.Serializer;

[assembly: RegisterFormatter(typeof(Vector2IntFormatter))]

public class Vector2IntFormatter : MinimalBaseFormatter<Vector2Int>
{
    /// <summary>
    /// One int serializer, fetched once, is shared by every read and write.
    /// </summary>
    private static readonly Serializer<int> IntSerializer = Get<int>();
    protected override void Read(ref Vector2Int value, IDataReader reader)
    {
        value.x = IntSerializer.ReadValue(reader);
        value.y = IntSerializer.ReadValue(reader);
    }

    protected override void Write(ref Vector2Int value, IDataWriter writer)
    {
        IntSerializer.WriteValue(value.x, writer);
        IntSerializer.WriteValue(value.y, writer);
    }
}
