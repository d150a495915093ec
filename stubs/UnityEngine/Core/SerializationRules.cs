// Part of the Unity stand-in (Unity is not on this machine): which fields Unity's serializer writes, for
// Object.Instantiate and JsonUtility.
// - fields of the game's classes: public or [SerializeField]/[SerializeReference] instance fields that are
//   not readonly, const nor [NonSerialized], whose type Unity can serialize: primitives, enums, strings,
//   UnityEngine.Object references, the engine's value types and classes, [Serializable] classes and
//   structs of the game, one-dimensional arrays and List<T> of these (not nested); not delegates,
//   interfaces, abstract classes (except under [SerializeReference]) nor .NET collections such as Dictionary;
// - fields of the engine's own classes (this stand-in): every instance field not marked [NonSerialized]
//   and not a delegate.
// InitializeNullFields gives a new MonoBehaviour or ScriptableObject what Unity's serializer gives it on
// creation: the game's serialized fields never hold null, except UnityEngine.Object references (a null
// string becomes "", an array an empty array, a List or a [Serializable] class a new instance), in the
// [Serializable] members that it holds and in the items of its lists and arrays too, down to Unity's
// depth limit of 10.
#pragma warning disable SYSLIB0050 // Unity's serializer follows [Serializable] and [NonSerialized], as .NET Framework's did.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class SerializationRules
    {
        internal static readonly Assembly engineAssembly = typeof(Object).Assembly;
        internal static readonly Assembly coreLibrary = typeof(object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> serializableCache = new Dictionary<Type, bool>();

        /// <summary>The fields of a type that Unity's serializer would write, base classes included.</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] cached))
                return cached;
            var fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(field))
                        fields.Add(field);
            }
            cached = fields.ToArray();
            fieldCache[type] = cached;
            return cached;
        }

        static bool IsSerialized(FieldInfo field)
        {
            if (field.IsLiteral || (field.Attributes & FieldAttributes.NotSerialized) != 0 || typeof(Delegate).IsAssignableFrom(field.FieldType))
                return false;
            if (field.DeclaringType.Assembly == engineAssembly)
                return true;
            if (field.IsInitOnly)
                return false;
            if (field.IsDefined(typeof(SerializeReference), false))
                return true;
            if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false))
                return false;
            return IsSerializableType(field.FieldType, true);
        }

        internal static bool IsSerializableType(Type type, bool allowCollection)
        {
            if (serializableCache.TryGetValue(type, out bool known) && allowCollection)
                return known;
            bool result;
            if (type.IsPrimitive || type.IsEnum || type == typeof(string))
                result = true;
            else if (typeof(Object).IsAssignableFrom(type))
                result = true;
            else if (typeof(Delegate).IsAssignableFrom(type) || type.IsPointer || type.IsInterface || type.IsAbstract)
                result = false;
            else if (type.IsArray)
                result = allowCollection && type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType(), false);
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                result = allowCollection && IsSerializableType(type.GetGenericArguments()[0], false);
            else if (type.Assembly == engineAssembly)
                result = true;
            else if (type.Assembly == coreLibrary || (type.Namespace != null && type.Namespace.StartsWith("System")))
                result = false;
            else
                result = (type.Attributes & TypeAttributes.Serializable) != 0;
            if (allowCollection)
                serializableCache[type] = result;
            return result;
        }

        internal static void InitializeNullFields(object target) => InitializeNullFields(target, 0);

        static void InitializeNullFields(object target, int depth)
        {
            foreach (FieldInfo field in SerializedFields(target.GetType()))
            {
                if (field.DeclaringType.Assembly == engineAssembly || field.IsDefined(typeof(SerializeReference), false))
                    continue;
                Type type = field.FieldType;
                if (type.IsValueType || typeof(Object).IsAssignableFrom(type))
                    continue;
                object value = field.GetValue(target);
                if (value != null)
                {
                    if (depth < 10 && type != typeof(string))
                        InitializeMembers(value, depth + 1);
                    continue;
                }
                if (type == typeof(string))
                    value = "";
                else if (type.IsArray)
                    value = Array.CreateInstance(type.GetElementType(), 0);
                else if (depth >= 10)
                    continue;
                else
                {
                    value = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                        ? Activator.CreateInstance(type, true)
                        : RuntimeHelpers.GetUninitializedObject(type);
                    InitializeNullFields(value, depth + 1);
                }
                field.SetValue(target, value);
            }
        }

        /// <summary>Fills the null fields of a [Serializable] member, or of each item of a list or array of them.</summary>
        static void InitializeMembers(object value, int depth)
        {
            if (!(value is System.Collections.IList items))
                InitializeNullFields(value, depth);
            else if (value.GetType().IsArray ? IsClassItem(value.GetType().GetElementType()) : IsClassItem(value.GetType().GetGenericArguments()[0]))
                foreach (object item in items)
                    if (item != null)
                        InitializeNullFields(item, depth);
        }

        static bool IsClassItem(Type type) => !type.IsValueType && type != typeof(string) && !typeof(Object).IsAssignableFrom(type);
    }
}
