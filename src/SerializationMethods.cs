/// <summary>
/// Serialization options; Undefined is zero, and LZ4 names the compression format.
/// </summary>
public enum SerializationMethods 
{ 
    Undefined, LZ4
}
