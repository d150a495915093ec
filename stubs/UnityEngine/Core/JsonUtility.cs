// Stand-in for Unity's UnityEngine.JsonUtility (Unity is not on this machine), written on System.Text.Json.
// It writes and reads the fields that Unity's serializer writes (see SerializationRules), by field name:
// numbers and booleans as JSON numbers and booleans, enums as their integer value, strings (null as ""),
// arrays and List<T> as JSON arrays (null as []), [Serializable] classes and structs as JSON objects (a
// null class as its default instance, at most 10 levels deep, as Unity), a UnityEngine.Object reference
// as {"instanceID":n} (read back as null: objects are not looked up from JSON). A float that is NaN or
// infinite is written as the string "NaN", "Infinity" or "-Infinity" and read back from it.
// FromJson creates the object with its parameterless constructor and sets the fields found in the JSON
// (also under a [FormerlySerializedAs] name); the others keep their initial values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MaxDepth = 10;

        /// <summary>
        /// Unity also has ToJson(obj, prettyPrint) for indented output and FromJsonOverwrite to
        /// fill an existing object; this stub has neither and always writes compact JSON.
        /// </summary>
        public static string ToJson(object obj)
        {
            if (obj == null)
                return "";
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { SkipValidation = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                    WriteObject(writer, obj, 0);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        /// <summary>
        /// This creates any type, a UnityEngine.Object subclass as well, while Unity's FromJson
        /// throws ArgumentException for types derived from UnityEngine.Object such as MonoBehaviour
        /// or ScriptableObject, which only FromJsonOverwrite can fill.
        /// </summary>
        public static object FromJson(string json, Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            if (string.IsNullOrEmpty(json))
                return null;
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                if (document.RootElement.ValueKind != JsonValueKind.Object)
                    throw new ArgumentException("JSON must represent an object type.");
                return ReadObject(document.RootElement, type, 0);
            }
        }

        // ---- writing ----

        static void WriteObject(Utf8JsonWriter writer, object obj, int depth)
        {
            writer.WriteStartObject();
            foreach (FieldInfo field in SerializationRules.SerializedFields(obj.GetType()))
            {
                writer.WritePropertyName(field.Name);
                WriteValue(writer, field.GetValue(obj), field.FieldType, depth);
            }
            writer.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter writer, object value, Type type, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                writer.WriteStartObject();
                writer.WriteNumber("instanceID", value is Object engineObject && engineObject != null ? engineObject.GetInstanceID() : 0);
                writer.WriteEndObject();
                return;
            }
            if (type == typeof(string))
            {
                writer.WriteStringValue((string)value ?? "");
                return;
            }
            if (type.IsEnum)
            {
                writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                return;
            }
            switch (value)
            {
                case bool b:
                    writer.WriteBooleanValue(b);
                    return;
                case float f:
                    if (float.IsFinite(f))
                        writer.WriteNumberValue(f);
                    else
                        writer.WriteStringValue(f.ToString(CultureInfo.InvariantCulture));
                    return;
                case double d:
                    if (double.IsFinite(d))
                        writer.WriteNumberValue(d);
                    else
                        writer.WriteStringValue(d.ToString(CultureInfo.InvariantCulture));
                    return;
                case char c:
                    writer.WriteNumberValue(c);
                    return;
                case ulong ul:
                    writer.WriteNumberValue(ul);
                    return;
            }
            if (type.IsPrimitive)
            {
                writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                return;
            }
            Type elementType = ElementType(type);
            if (elementType != null)
            {
                writer.WriteStartArray();
                if (value != null)
                    foreach (object item in (IEnumerable)value)
                        WriteValue(writer, item, elementType, depth + 1);
                writer.WriteEndArray();
                return;
            }
            if (depth >= MaxDepth)
            {
                writer.WriteStartObject();
                writer.WriteEndObject();
                return;
            }
            if (value == null)
            {
                if (type.IsAbstract || type.IsInterface)
                {
                    writer.WriteNullValue();
                    return;
                }
                value = CreateInstance(type);
            }
            WriteObject(writer, value, depth + 1);
        }

        /// <summary>The element type of an array or List&lt;T&gt;, else null.</summary>
        static Type ElementType(Type type)
        {
            if (type.IsArray)
                return type.GetElementType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return type.GetGenericArguments()[0];
            return null;
        }

        // ---- reading ----

        static object ReadObject(JsonElement element, Type type, int depth)
        {
            object obj = CreateInstance(type);
            foreach (FieldInfo field in SerializationRules.SerializedFields(type))
            {
                if (TryGetProperty(element, field, out JsonElement value))
                    field.SetValue(obj, ReadValue(value, field.FieldType, depth));
            }
            return obj;
        }

        static bool TryGetProperty(JsonElement element, FieldInfo field, out JsonElement value)
        {
            if (element.TryGetProperty(field.Name, out value))
                return true;
            foreach (FormerlySerializedAsAttribute former in field.GetCustomAttributes<FormerlySerializedAsAttribute>(false))
                if (element.TryGetProperty(former.oldName, out value))
                    return true;
            return false;
        }

        static object ReadValue(JsonElement value, Type type, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type))
                return null;
            if (type == typeof(string))
                return value.ValueKind == JsonValueKind.String ? value.GetString() : value.ValueKind == JsonValueKind.Null ? null : value.GetRawText();
            if (type == typeof(bool))
                return value.ValueKind == JsonValueKind.True || (value.ValueKind == JsonValueKind.Number && value.GetDouble() != 0);
            if (type.IsEnum)
                return Enum.ToObject(type, ReadInteger(value));
            if (type == typeof(float))
                return (float)ReadDouble(value);
            if (type == typeof(double))
                return ReadDouble(value);
            if (type == typeof(char))
                return (char)ReadInteger(value);
            if (type == typeof(ulong))
                return value.ValueKind == JsonValueKind.Number && value.TryGetUInt64(out ulong big) ? big : (ulong)ReadInteger(value);
            if (type.IsPrimitive)
                return Convert.ChangeType(ReadInteger(value), type, CultureInfo.InvariantCulture);
            Type elementType = ElementType(type);
            if (elementType != null)
            {
                var items = new List<object>();
                if (value.ValueKind == JsonValueKind.Array)
                    foreach (JsonElement item in value.EnumerateArray())
                        items.Add(ReadValue(item, elementType, depth + 1));
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(elementType, items.Count);
                    for (int i = 0; i < items.Count; i++)
                        array.SetValue(items[i], i);
                    return array;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in items)
                    list.Add(item);
                return list;
            }
            if (value.ValueKind != JsonValueKind.Object || type.IsAbstract || type.IsInterface)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            return ReadObject(value, type, depth + 1);
        }

        static long ReadInteger(JsonElement value)
        {
            if (value.ValueKind == JsonValueKind.Number)
                return value.TryGetInt64(out long whole) ? whole : (long)value.GetDouble();
            if (value.ValueKind == JsonValueKind.True)
                return 1;
            if (value.ValueKind == JsonValueKind.String && long.TryParse(value.GetString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long parsed))
                return parsed;
            return 0;
        }

        static double ReadDouble(JsonElement value)
        {
            if (value.ValueKind == JsonValueKind.Number)
                return value.GetDouble();
            if (value.ValueKind == JsonValueKind.String && double.TryParse(value.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed))
                return parsed;
            return 0;
        }

        static object CreateInstance(Type type)
        {
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return RuntimeHelpers.GetUninitializedObject(type);
        }
    }
}
