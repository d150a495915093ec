// Part of the stand-in for OdinSerializer (the OdinSerializer package is not on this machine): the
// writer that SerializationUtility.SerializeValue uses, and IDataWriter, the writer a formatter is
// handed.
//
// The binary form (this stand-in's own, not Odin's):
// - A value whose declared type is a struct is written inline: primitives and enums as their
//   little-endian bytes, a struct with a registered formatter through that formatter, any other
//   struct as its fields. A Nullable<T> is a bool (has value) followed by the T.
// - A value whose declared type is a class or interface is a tag: Null; Reference (a 7-bit
//   encoded id of an object written before, so shared references and cycles come back as one
//   object); or Object: the object's own type (so a subclass or an ISerializableItem implementation
//   comes back as itself) followed by its contents. Each Object tag takes the next id.
// - Contents: a string as length-prefixed UTF-8; an array as its lengths then its items (an array
//   of bool, char or numbers as one block of its bytes); a dictionary as its count then key/value
//   pairs; a list, set or other ICollection<T> as its count then its items; any other object as
//   its field count then, per field, the field's name and value.
// - Types and field names are written out once and later by index.
// - UnityEngine.Object references and delegates are written as Null (see TypeModel).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace OdinSerializer
{
    public interface IDataWriter
    {
        /// <summary>Writes one value of declared type T.</summary>
        void WriteValue<T>(T value);
    }

    internal enum ReferenceTag : byte
    {
        Null = 0,
        Reference = 1,
        Object = 2,
    }

    internal enum TypeTag : byte
    {
        Named = 0,
        Array = 1,
        Generic = 2,
    }

    internal sealed class BinaryDataWriter : IDataWriter
    {
        private readonly BinaryWriter output;
        private readonly Dictionary<object, int> references = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);
        private readonly Dictionary<Type, int> types = new Dictionary<Type, int>();
        private readonly Dictionary<string, int> names = new Dictionary<string, int>();

        public BinaryDataWriter(Stream stream)
        {
            output = new BinaryWriter(stream, Encoding.UTF8, true);
        }

        public void WriteValue<T>(T value)
        {
            Write(typeof(T), value);
        }

        public void Flush()
        {
            output.Flush();
        }

        private void Write(Type declaredType, object value)
        {
            if (declaredType.IsValueType)
            {
                Type underlying = Nullable.GetUnderlyingType(declaredType);
                if (underlying != null)
                {
                    output.Write(value != null);
                    if (value != null)
                    {
                        WriteContents(TypeModel.Get(underlying), value);
                    }
                    return;
                }
                WriteContents(TypeModel.Get(declaredType), value);
                return;
            }
            if (value == null)
            {
                output.Write((byte)ReferenceTag.Null);
                return;
            }
            TypeModel model = TypeModel.Get(value.GetType());
            if (model.Kind == TypeKind.WrittenAsNull)
            {
                output.Write((byte)ReferenceTag.Null);
                return;
            }
            if (references.TryGetValue(value, out int id))
            {
                output.Write((byte)ReferenceTag.Reference);
                output.Write7BitEncodedInt(id);
                return;
            }
            references.Add(value, references.Count);
            output.Write((byte)ReferenceTag.Object);
            WriteType(model.Type);
            WriteContents(model, value);
        }

        private void WriteContents(TypeModel model, object value)
        {
            switch (model.Kind)
            {
                case TypeKind.Primitive:
                    WritePrimitive(value);
                    break;
                case TypeKind.String:
                    output.Write((string)value);
                    break;
                case TypeKind.Enum:
                    WritePrimitive(Convert.ChangeType(value, model.ItemType));
                    break;
                case TypeKind.Formatter:
                    model.Formatter.Serialize(value, this);
                    break;
                case TypeKind.Array:
                    Array array = (Array)value;
                    for (int dimension = 0; dimension < array.Rank; dimension++)
                    {
                        output.Write7BitEncodedInt(array.GetLength(dimension));
                    }
                    if (model.IsPrimitiveArray)
                    {
                        // The game's map layers are int, float and bool arrays of many thousand
                        // entries: they are written as their bytes in one block.
                        byte[] block = new byte[Buffer.ByteLength(array)];
                        Buffer.BlockCopy(array, 0, block, 0, block.Length);
                        output.Write(block);
                        break;
                    }
                    foreach (object item in array)
                    {
                        Write(model.ItemType, item);
                    }
                    break;
                case TypeKind.Dictionary:
                    IDictionary dictionary = (IDictionary)value;
                    output.Write7BitEncodedInt(dictionary.Count);
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        Write(model.ItemType, entry.Key);
                        Write(model.ValueType, entry.Value);
                    }
                    break;
                case TypeKind.Collection:
                    List<object> items = new List<object>();
                    foreach (object item in (IEnumerable)value)
                    {
                        items.Add(item);
                    }
                    output.Write7BitEncodedInt(items.Count);
                    foreach (object item in items)
                    {
                        Write(model.ItemType, item);
                    }
                    break;
                case TypeKind.Fields:
                    output.Write7BitEncodedInt(model.Fields.Count);
                    foreach (SerializedField field in model.Fields)
                    {
                        WriteName(field.Name);
                        Write(field.Field.FieldType, field.Field.GetValue(value));
                    }
                    break;
                case TypeKind.WrittenAsNull:
                    // A struct of this kind (IntPtr) has no contents worth keeping.
                    break;
            }
        }

        private void WritePrimitive(object value)
        {
            switch (value)
            {
                case bool v: output.Write(v); break;
                case byte v: output.Write(v); break;
                case sbyte v: output.Write(v); break;
                case char v: output.Write((ushort)v); break;
                case short v: output.Write(v); break;
                case ushort v: output.Write(v); break;
                case int v: output.Write(v); break;
                case uint v: output.Write(v); break;
                case long v: output.Write(v); break;
                case ulong v: output.Write(v); break;
                case float v: output.Write(v); break;
                case double v: output.Write(v); break;
                case decimal v: output.Write(v); break;
                default: throw new NotSupportedException("OdinSerializer stand-in cannot write " + value.GetType());
            }
        }

        private void WriteType(Type type)
        {
            if (types.TryGetValue(type, out int index))
            {
                output.Write7BitEncodedInt(index + 1);
                return;
            }
            output.Write7BitEncodedInt(0);
            if (type.IsArray)
            {
                output.Write((byte)TypeTag.Array);
                // 0 for a one-dimensional zero-based array (T[]), else the rank (T[,] is 2).
                output.Write7BitEncodedInt(type.IsSZArray ? 0 : type.GetArrayRank());
                WriteType(type.GetElementType());
            }
            else if (type.IsConstructedGenericType)
            {
                output.Write((byte)TypeTag.Generic);
                WriteType(type.GetGenericTypeDefinition());
                Type[] arguments = type.GetGenericArguments();
                output.Write7BitEncodedInt(arguments.Length);
                foreach (Type argument in arguments)
                {
                    WriteType(argument);
                }
            }
            else
            {
                output.Write((byte)TypeTag.Named);
                output.Write(type.FullName + ", " + type.Assembly.GetName().Name);
            }
            types.Add(type, types.Count);
        }

        private void WriteName(string name)
        {
            if (names.TryGetValue(name, out int index))
            {
                output.Write7BitEncodedInt(index + 1);
                return;
            }
            output.Write7BitEncodedInt(0);
            output.Write(name);
            names.Add(name, names.Count);
        }
    }
}
