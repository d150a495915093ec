using UnityEngine;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;

/// <summary>
/// Builds a formatter that sends Unity vector and quaternion types through the surrogates below.
/// Types not registered here get the formatter's normal handling.
/// </summary>
public static class BinaryFormatterFactory
{
    public static BinaryFormatter CreateCustomBinaryFormatter()
    {
        BinaryFormatter bf = new BinaryFormatter();

        //Create custom Surrogate selector.
        SurrogateSelector ss = new SurrogateSelector();

        //Surrogates are registered for StreamingContextStates.All, not only StreamingContextStates.File.

        Vector2SerializationSurrogate v2ss = new Vector2SerializationSurrogate();
        // Registering under All makes the surrogate match whatever context state the formatter
        // runs with.
        ss.AddSurrogate(typeof(Vector2), new StreamingContext(StreamingContextStates.All), v2ss);

        Vector2IntSerializationSurrogate v2iss = new Vector2IntSerializationSurrogate();
        ss.AddSurrogate(typeof(Vector2Int), new StreamingContext(StreamingContextStates.All), v2iss);

        Vector3SerializationSurrogate v3ss = new Vector3SerializationSurrogate();
        ss.AddSurrogate(typeof(Vector3), new StreamingContext(StreamingContextStates.All), v3ss);

        Vector3IntSerializationSurrogate v3iss = new Vector3IntSerializationSurrogate();
        ss.AddSurrogate(typeof(Vector3Int), new StreamingContext(StreamingContextStates.All), v3iss);

        QuaternionSerializationSurrogate qss = new QuaternionSerializationSurrogate();
        ss.AddSurrogate(typeof(Quaternion), new StreamingContext(StreamingContextStates.All), qss);

        bf.SurrogateSelector = ss;
        return bf;
    }
}

/// <summary>
/// Stores the four components by name. The keys read back in SetObjectData must stay identical, or
/// saved data stops loading.
/// </summary>
sealed class QuaternionSerializationSurrogate : ISerializationSurrogate
{
    // Method called to serialize a Quaternion object.
    public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
    {

        Quaternion q = (Quaternion)obj;
        info.AddValue("x", q.x);
        info.AddValue("y", q.y);
        info.AddValue("z", q.z);
        info.AddValue("w", q.w);

    }

    // Method called to deserialize a Quaternion object.
    public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
    {

        float x = (float)info.GetValue("x", typeof(float));
        float y = (float)info.GetValue("y", typeof(float));
        float z = (float)info.GetValue("z", typeof(float));
        float w = (float)info.GetValue("w", typeof(float));
        // Quaternion is a value type, so the new value must be returned. The formatter uses the
        // returned object, not the boxed obj passed in.
        obj = new Quaternion(x,y,z,w);
        return obj;
    }
}

/// <summary>
/// Stores the two components by name, as the quaternion surrogate does.
/// </summary>
sealed class Vector2SerializationSurrogate : ISerializationSurrogate
{
    // Method called to serialize a Vector2 object.
    public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
    {

        Vector2 v2 = (Vector2)obj;
        info.AddValue("x", v2.x);
        info.AddValue("y", v2.y);

    }

    // Method called to deserialize a Vector2 object.
    public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
    {

        float x = (float)info.GetValue("x", typeof(float));
        float y = (float)info.GetValue("y", typeof(float));
        obj = new Vector2(x, y);
        return obj;
    }
}

/// <summary>
/// Stores the two int components by name.
/// </summary>
sealed class Vector2IntSerializationSurrogate : ISerializationSurrogate
{
    // Method called to serialize a Vector2Int object.
    public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
    {

        Vector2Int v2i = (Vector2Int)obj;
        info.AddValue("x", v2i.x);
        info.AddValue("y", v2i.y);

    }

    // Method called to deserialize a Vector2Int object.
    public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
    {

        int x = (int)info.GetValue("x", typeof(int));
        int y = (int)info.GetValue("y", typeof(int));
        obj = new Vector2Int(x, y);
        return obj;
    }
}

/// <summary>
/// Stores the three components by name.
/// </summary>
sealed class Vector3SerializationSurrogate : ISerializationSurrogate
{
    // Method called to serialize a Vector3 object.
    public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
    {

        Vector3 v3 = (Vector3)obj;
        info.AddValue("x", v3.x);
        info.AddValue("y", v3.y);
        info.AddValue("z", v3.z);

    }

    // Method called to deserialize a Vector3 object.
    public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
    {

        float x = (float)info.GetValue("x", typeof(float));
        float y = (float)info.GetValue("y", typeof(float));
        float z = (float)info.GetValue("z", typeof(float));
        obj = new Vector3(x, y, z);
        return obj;
    }
}

/// <summary>
/// Stores the three int components by name.
/// </summary>
sealed class Vector3IntSerializationSurrogate : ISerializationSurrogate
{
    // Method called to serialize a Vector3Int object.
    public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
    {

        Vector3Int v3i = (Vector3Int)obj;
        info.AddValue("x", v3i.x);
        info.AddValue("y", v3i.y);
        info.AddValue("z", v3i.z);

    }

    // Method called to deserialize a Vector3Int object.
    public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
    {

        int x = (int)info.GetValue("x", typeof(int));
        int y = (int)info.GetValue("y", typeof(int));
        int z = (int)info.GetValue("z", typeof(int));
        obj = new Vector3Int(x, y, z);
        return obj;
    }
}
