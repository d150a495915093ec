// Part of the stand-in for OdinSerializer (the OdinSerializer package is not on this machine): the
// reader that SerializationUtility.DeserializeValue uses, and IDataReader, the reader a formatter is
// handed. It reads the form described in BinaryDataWriter.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace OdinSerializer
{
    /// <summary>
    /// OdinSerializer's IDataReader reads entry by entry, with members such as EnterNode, PeekEntry
    /// and ReadInt32; this stub declares only ReadValue&lt;T&gt;, which reads a whole value at
    /// once.
    /// </summary>
    public interface IDataReader
    {
        /// <summary>Reads one value of declared type T.</summary>
        T ReadValue<T>();
    }

    /// <summary>
    /// Unlike OdinSerializer's public BinaryDataReader, which derives from BaseDataReader and also
    /// takes a DeserializationContext, this class is internal and takes only a stream.
    /// </summary>
    internal sealed class BinaryDataReader : IDataReader
    {
        private readonly BinaryReader input;
        private readonly List<object> references = new List<object>();
        private readonly List<Type> types = new List<Type>();
        private readonly List<string> names = new List<string>();

        public BinaryDataReader(Stream stream)
        {
            input = new BinaryReader(stream, Encoding.UTF8, true);
        }

        public T ReadValue<T>()
        {
            return (T)Read(typeof(T));
        }

        private object Read(Type declaredType)
        {
            if (declaredType.IsValueType)
            {
                Type underlying = Nullable.GetUnderlyingType(declaredType);
                if (underlying != null)
                {
                    return input.ReadBoolean() ? ReadContents(TypeModel.Get(underlying), -1) : null;
                }
                return ReadContents(TypeModel.Get(declaredType), -1);
            }
            // The tag bytes, 7-bit counts and type and name tables read here make up this stub's
            // own layout, not OdinSerializer's binary format, so bytes written by the real library
            // do not read back through this class.
            ReferenceTag tag = (ReferenceTag)input.ReadByte();
            switch (tag)
            {
                case ReferenceTag.Null:
                    return null;
                case ReferenceTag.Reference:
                    return references[input.Read7BitEncodedInt()];
                case ReferenceTag.Object:
                    // The id is taken before the contents are read, in the order the writer took it.
                    int id = references.Count;
                    references.Add(null);
                    Type type = ReadType();
                    if (!declaredType.IsAssignableFrom(type))
                    {
                        throw new SerializationException("Saved " + type + " does not fit " + declaredType);
                    }
                    return ReadContents(TypeModel.Get(type), id);
                default:
                    throw new SerializationException("Bad reference tag " + (byte)tag);
            }
        }

        /// <summary>Sets the object of the given id as soon as it exists, so that references to it from inside its own contents resolve.</summary>
        private object Register(int id, object value)
        {
            if (id >= 0)
            {
                references[id] = value;
            }
            return value;
        }

        private object ReadContents(TypeModel model, int id)
        {
            switch (model.Kind)
            {
                case TypeKind.Primitive:
                    return Register(id, ReadPrimitive(model.Type));
                case TypeKind.String:
                    return Register(id, input.ReadString());
                case TypeKind.Enum:
                    return Register(id, Enum.ToObject(model.Type, ReadPrimitive(model.ItemType)));
                case TypeKind.Formatter:
                    return Register(id, model.Formatter.Deserialize(this));
                case TypeKind.Array:
                    return ReadArray(model, id);
                case TypeKind.Dictionary:
                    IDictionary dictionary = (IDictionary)Register(id, model.CreateInstance());
                    int entries = input.Read7BitEncodedInt();
                    for (int i = 0; i < entries; i++)
                    {
                        object key = Read(model.ItemType);
                        dictionary.Add(key, Read(model.ValueType));
                    }
                    return dictionary;
                case TypeKind.Collection:
                    object collection = Register(id, model.CreateInstance());
                    IList list = collection as IList;
                    object[] argument = new object[1];
                    int count = input.Read7BitEncodedInt();
                    for (int i = 0; i < count; i++)
                    {
                        object item = Read(model.ItemType);
                        if (list != null)
                        {
                            list.Add(item);
                        }
                        else
                        {
                            argument[0] = item;
                            model.AddMethod.Invoke(collection, argument);
                        }
                    }
                    return collection;
                case TypeKind.Fields:
                    object instance = Register(id, model.CreateInstance());
                    int fields = input.Read7BitEncodedInt();
                    for (int i = 0; i < fields; i++)
                    {
                        string name = ReadName();
                        if (!model.FieldsByName.TryGetValue(name, out FieldInfo field))
                        {
                            throw new SerializationException(model.Type + " has no field " + name + " to read into");
                        }
                        field.SetValue(instance, Read(field.FieldType));
                    }
                    return instance;
                case TypeKind.WrittenAsNull:
                    return Register(id, model.Type.IsValueType ? Activator.CreateInstance(model.Type) : null);
                default:
                    throw new SerializationException("Cannot read " + model.Type);
            }
        }

        private Array ReadArray(TypeModel model, int id)
        {
            int rank = model.Type.GetArrayRank();
            int[] lengths = new int[rank];
            for (int dimension = 0; dimension < rank; dimension++)
            {
                lengths[dimension] = input.Read7BitEncodedInt();
            }
            Array array = (Array)Register(id, Array.CreateInstance(model.ItemType, lengths));
            if (array.Length == 0)
            {
                return array;
            }
            if (model.IsPrimitiveArray)
            {
                int byteLength = Buffer.ByteLength(array);
                byte[] block = input.ReadBytes(byteLength);
                if (block.Length != byteLength)
                {
                    throw new EndOfStreamException();
                }
                Buffer.BlockCopy(block, 0, array, 0, byteLength);
                return array;
            }
            // Items come in the order foreach walks an array: the last index changes fastest.
            int[] index = new int[rank];
            for (int n = 0; n < array.Length; n++)
            {
                array.SetValue(Read(model.ItemType), index);
                for (int dimension = rank - 1; dimension >= 0; dimension--)
                {
                    if (++index[dimension] < lengths[dimension])
                    {
                        break;
                    }
                    index[dimension] = 0;
                }
            }
            return array;
        }

        private object ReadPrimitive(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return input.ReadBoolean();
                case TypeCode.Byte: return input.ReadByte();
                case TypeCode.SByte: return input.ReadSByte();
                case TypeCode.Char: return (char)input.ReadUInt16();
                case TypeCode.Int16: return input.ReadInt16();
                case TypeCode.UInt16: return input.ReadUInt16();
                case TypeCode.Int32: return input.ReadInt32();
                case TypeCode.UInt32: return input.ReadUInt32();
                case TypeCode.Int64: return input.ReadInt64();
                case TypeCode.UInt64: return input.ReadUInt64();
                case TypeCode.Single: return input.ReadSingle();
                case TypeCode.Double: return input.ReadDouble();
                case TypeCode.Decimal: return input.ReadDecimal();
                default: throw new SerializationException("OdinSerializer stand-in cannot read " + type);
            }
        }

        private Type ReadType()
        {
            int index = input.Read7BitEncodedInt();
            if (index > 0)
            {
                return types[index - 1];
            }
            Type type;
            TypeTag tag = (TypeTag)input.ReadByte();
            switch (tag)
            {
                case TypeTag.Array:
                    int rank = input.Read7BitEncodedInt();
                    Type element = ReadType();
                    type = rank == 0 ? element.MakeArrayType() : element.MakeArrayType(rank);
                    break;
                case TypeTag.Generic:
                    Type definition = ReadType();
                    Type[] arguments = new Type[input.Read7BitEncodedInt()];
                    for (int i = 0; i < arguments.Length; i++)
                    {
                        arguments[i] = ReadType();
                    }
                    type = definition.MakeGenericType(arguments);
                    break;
                case TypeTag.Named:
                    type = FindType(input.ReadString());
                    break;
                default:
                    throw new SerializationException("Bad type tag " + (byte)tag);
            }
            types.Add(type);
            return type;
        }

        private static Type FindType(string name)
        {
            Type type = Type.GetType(name, false);
            if (type != null)
            {
                return type;
            }
            string fullName = name.Substring(0, name.LastIndexOf(", ", StringComparison.Ordinal));
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(fullName, false);
                if (type != null)
                {
                    return type;
                }
            }
            throw new SerializationException("Saved type " + name + " is not known");
        }

        private string ReadName()
        {
            int index = input.Read7BitEncodedInt();
            if (index > 0)
            {
                return names[index - 1];
            }
            string name = input.ReadString();
            names.Add(name);
            return name;
        }
    }
}
