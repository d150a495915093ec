// Part of the stand-in for OdinSerializer (the OdinSerializer package is not on this machine): how
// BinaryDataWriter and BinaryDataReader treat each type, worked out once per type by reflection.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace OdinSerializer
{
    internal enum TypeKind
    {
        Primitive,
        String,
        Enum,
        Formatter,
        Array,
        Dictionary,
        Collection,
        Fields,
        WrittenAsNull,
    }

    internal sealed class SerializedField
    {
        public string Name;
        public FieldInfo Field;
    }

    internal sealed class TypeModel
    {
        private static readonly ConcurrentDictionary<Type, TypeModel> models = new ConcurrentDictionary<Type, TypeModel>();

        public Type Type;
        public TypeKind Kind;
        public IFormatter Formatter;
        /// <summary>Element type of an array or collection; key type of a dictionary.</summary>
        public Type ItemType;
        /// <summary>An array of bool, char or numbers, written as one block of bytes (little-endian).</summary>
        public bool IsPrimitiveArray;
        /// <summary>Value type of a dictionary.</summary>
        public Type ValueType;
        /// <summary>ICollection&lt;T&gt;.Add of a collection that is no IList.</summary>
        public MethodInfo AddMethod;
        public List<SerializedField> Fields;
        /// <summary>Field names as written, plus the names of [FormerlySerializedAs] attributes.</summary>
        public Dictionary<string, FieldInfo> FieldsByName;
        private bool hasParameterlessConstructor;

        private static int formatterVersion = -1;

        public static TypeModel Get(Type type)
        {
            int version = FormatterLocator.Version;
            if (version != formatterVersion)
            {
                models.Clear();
                formatterVersion = version;
            }
            return models.GetOrAdd(type, Create);
        }

        /// <summary>
        /// A new instance to read a value into. A class with a parameterless constructor gets it run
        /// (so fields missing from older data keep their initial values); any other class is made
        /// without a constructor call.
        /// </summary>
        public object CreateInstance()
        {
            if (Type.IsValueType || hasParameterlessConstructor)
            {
                return Activator.CreateInstance(Type, true);
            }
            return RuntimeHelpers.GetUninitializedObject(Type);
        }

        private static TypeModel Create(Type type)
        {
            TypeModel model = new TypeModel { Type = type };
            model.hasParameterlessConstructor = !type.IsValueType && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
            if (IsWrittenAsNull(type))
            {
                model.Kind = TypeKind.WrittenAsNull;
            }
            else if (type.IsPrimitive || type == typeof(decimal))
            {
                model.Kind = TypeKind.Primitive;
            }
            else if (type == typeof(string))
            {
                model.Kind = TypeKind.String;
            }
            else if (type.IsEnum)
            {
                model.Kind = TypeKind.Enum;
                model.ItemType = Enum.GetUnderlyingType(type);
            }
            else if ((model.Formatter = FormatterLocator.Get(type)) != null)
            {
                model.Kind = TypeKind.Formatter;
            }
            else if (type.IsArray)
            {
                model.Kind = TypeKind.Array;
                model.ItemType = type.GetElementType();
                model.IsPrimitiveArray = model.ItemType.IsPrimitive && model.ItemType != typeof(IntPtr) && model.ItemType != typeof(UIntPtr);
            }
            else if (typeof(IDictionary).IsAssignableFrom(type) && model.hasParameterlessConstructor && FindGenericInterface(type, typeof(IDictionary<,>)) is Type dictionary)
            {
                model.Kind = TypeKind.Dictionary;
                model.ItemType = dictionary.GetGenericArguments()[0];
                model.ValueType = dictionary.GetGenericArguments()[1];
            }
            else if (FindGenericInterface(type, typeof(ICollection<>)) is Type collection && model.hasParameterlessConstructor)
            {
                model.Kind = TypeKind.Collection;
                model.ItemType = collection.GetGenericArguments()[0];
                if (!typeof(IList).IsAssignableFrom(type))
                {
                    model.AddMethod = collection.GetMethod("Add");
                }
            }
            else
            {
                model.Kind = TypeKind.Fields;
                FindFields(model);
            }
            return model;
        }

        /// <summary>
        /// Scene objects, assets and delegates are not part of save data: a save holds ids or names for
        /// them, so a reference to one is written as null.
        /// </summary>
        private static bool IsWrittenAsNull(Type type)
        {
            return typeof(UnityEngine.Object).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type) || type.IsPointer || type == typeof(IntPtr) || type == typeof(UIntPtr);
        }

        private static Type FindGenericInterface(Type type, Type definition)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == definition)
            {
                return type;
            }
            return type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == definition);
        }

        /// <summary>
        /// The fields written for a class or struct, base class first, as Unity and Odin pick them:
        /// public fields and [SerializeField] fields that are neither static, readonly, const nor
        /// [NonSerialized]. Properties and pointer fields are not written. Types of .NET itself that
        /// get here (Tuple, KeyValuePair, ValueTuple, DateTime...) have every instance field written.
        /// </summary>
        private static void FindFields(TypeModel model)
        {
            List<Type> chain = new List<Type>();
            for (Type t = model.Type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            model.Fields = new List<SerializedField>();
            model.FieldsByName = new Dictionary<string, FieldInfo>();
            foreach (Type t in chain)
            {
                bool allFields = t.Assembly == typeof(object).Assembly;
                IEnumerable<FieldInfo> fields = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).OrderBy(f => f.MetadataToken);
                foreach (FieldInfo field in fields)
                {
                    if (field.FieldType.IsPointer || !allFields && (field.IsNotSerialized || !(field.IsPublic && !field.IsInitOnly || HasAttribute(field, "UnityEngine.SerializeField") || HasAttribute(field, "UnityEngine.SerializeFieldAttribute"))))
                    {
                        continue;
                    }
                    string name = field.Name;
                    if (model.FieldsByName.ContainsKey(name))
                    {
                        name = t.Name + "." + name;
                    }
                    model.Fields.Add(new SerializedField { Name = name, Field = field });
                    model.FieldsByName[name] = field;
                }
            }
            foreach (SerializedField serialized in model.Fields)
            {
                foreach (CustomAttributeData attribute in serialized.Field.CustomAttributes)
                {
                    if (attribute.AttributeType.FullName == "UnityEngine.Serialization.FormerlySerializedAsAttribute" && attribute.ConstructorArguments.Count > 0 && attribute.ConstructorArguments[0].Value is string oldName)
                    {
                        model.FieldsByName.TryAdd(oldName, serialized.Field);
                    }
                }
            }
        }

        private static bool HasAttribute(FieldInfo field, string fullName)
        {
            foreach (CustomAttributeData attribute in field.CustomAttributes)
            {
                if (attribute.AttributeType.FullName == fullName)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
