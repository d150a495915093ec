// Part of the Unity stand-in (Unity is not on this machine): Object.Instantiate.
// A GameObject is cloned with its children and components. The field values are copied the way Unity's
// serializer copies a prefab:
// - the fields that Unity's serializer writes (see SerializationRules); other fields keep what the
//   constructor gave them;
// - .NET values (DateTime, tuples, ...) are copied as they are, Dictionary and HashSet (which the engine's
//   own classes here hold) item by item, other .NET objects are shared;
// - a UnityEngine.Object reference to an object inside the cloned hierarchy points to its clone, any
//   other reference stays as it is; other class values are copied deeply (up to 10 levels, as Unity),
//   a value reached twice is copied once.
// Instantiating a component clones its GameObject and returns the matching component of the clone;
// instantiating any other Object (a ScriptableObject) copies its fields the same way.
// The clone is named "<name>(Clone)"; once it is built and placed, Awake/OnEnable run on it if it is
// active in the hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        const int MaxDepth = 10;
        static readonly Assembly engineAssembly = typeof(Object).Assembly;
        static readonly Assembly coreLibrary = typeof(object).Assembly;

        sealed class Context
        {
            /// <summary>Original engine objects of the cloned hierarchy and their clones.</summary>
            public readonly Dictionary<Object, Object> clones = new Dictionary<Object, Object>();

            /// <summary>Other reference values already copied in this Instantiate.</summary>
            public readonly Dictionary<object, object> copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, (Vector3 position, Quaternion rotation)? placement)
        {
            if (!Object.IsAlive(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceRoot == null)
                return CloneAsset(original);

            var context = new Context();
            GameObject cloneRoot;
            GameObjectLifecycle.suspended++;
            try
            {
                cloneRoot = CreateHierarchy(sourceRoot, context);
                foreach (KeyValuePair<Object, Object> pair in context.clones)
                    if (!(pair.Key is GameObject))
                        CopyFields(pair.Key, pair.Value, context, 0);
                cloneRoot.name = sourceRoot.name + "(Clone)";

                Transform source = sourceRoot.transform, clone = cloneRoot.transform;
                if (placement.HasValue)
                {
                    clone.SetParent(parent, false);
                    clone.position = placement.Value.position;
                    clone.rotation = placement.Value.rotation;
                }
                else if (worldSpace && parent != null)
                {
                    clone.SetParent(parent, false);
                    clone.position = source.position;
                    clone.rotation = source.rotation;
                }
                else
                    clone.SetParent(parent, false);
            }
            finally
            {
                GameObjectLifecycle.suspended--;
            }
            GameObjectLifecycle.Sync(cloneRoot);
            return original is Component ? context.clones[original] : cloneRoot;
        }

        /// <summary>Builds the GameObjects and components of the clone, without field values yet.</summary>
        static GameObject CreateHierarchy(GameObject source, Context context)
        {
            var clone = new GameObject(source.name);
            context.clones[source] = clone;
            clone.tag = source.tag;
            clone.layer = source.layer;
            clone.SetActiveFlag(source.activeSelf);
            foreach (Component component in source.components)
            {
                if (!Object.IsAlive(component))
                    continue;
                Component copy;
                if (component is Transform)
                {
                    if (component.GetType() != typeof(Transform))
                        clone.AttachComponent((Component)CreateInstance(component.GetType()));
                    copy = clone.transform;
                }
                else
                {
                    copy = (Component)CreateInstance(component.GetType());
                    clone.AttachComponent(copy);
                    GameObjectLifecycle.ComponentCreated(copy);
                }
                context.clones[component] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childClone = CreateHierarchy(child.gameObject, context);
                childClone.transform.AttachTo(clone.transform);
            }
            return clone;
        }

        static Object CloneAsset(Object original)
        {
            var context = new Context();
            var clone = (Object)CreateInstance(original.GetType());
            context.clones[original] = clone;
            CopyFields(original, clone, context, 0);
            clone.name = original.name + "(Clone)";
            return clone;
        }

        static object CreateInstance(Type type)
        {
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        // ---- copying ----

        static void CopyFields(object source, object target, Context context, int depth)
        {
            foreach (FieldInfo field in SerializationRules.SerializedFields(source.GetType()))
                field.SetValue(target, CloneValue(field.GetValue(source), context, depth));
            if (target is MonoBehaviour || target is ScriptableObject)
                SerializationRules.InitializeNullFields(target);
        }

        static object CloneValue(object value, Context context, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object engineObject:
                    return context.clones.TryGetValue(engineObject, out Object clone) ? clone : engineObject;
                case string _:
                    return value;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || typeof(Delegate).IsAssignableFrom(type))
                return value;
            if (type.IsValueType && (type.Assembly == coreLibrary || (type.Assembly == engineAssembly && !HasReferenceFields(type))))
                return value;
            if (depth >= MaxDepth)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (!type.IsValueType && context.copies.TryGetValue(value, out object copied))
                return copied;

            if (value is Array array)
            {
                Array arrayCopy = Array.CreateInstance(type.GetElementType(), array.Length);
                context.copies[value] = arrayCopy;
                for (int i = 0; i < array.Length; i++)
                    arrayCopy.SetValue(CloneValue(array.GetValue(i), context, depth + 1), i);
                return arrayCopy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)value;
                var listCopy = (IList)Activator.CreateInstance(type, list.Count);
                context.copies[value] = listCopy;
                foreach (object item in list)
                    listCopy.Add(CloneValue(item, context, depth + 1));
                return listCopy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var dictionaryCopy = (IDictionary)Activator.CreateInstance(type, type.GetProperty("Comparer").GetValue(value));
                context.copies[value] = dictionaryCopy;
                foreach (DictionaryEntry entry in (IDictionary)value)
                    dictionaryCopy[CloneValue(entry.Key, context, depth + 1)] = CloneValue(entry.Value, context, depth + 1);
                return dictionaryCopy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(HashSet<>))
            {
                object setCopy = Activator.CreateInstance(type, type.GetProperty("Comparer").GetValue(value));
                context.copies[value] = setCopy;
                MethodInfo add = type.GetMethod("Add");
                foreach (object item in (IEnumerable)value)
                    add.Invoke(setCopy, new[] { CloneValue(item, context, depth + 1) });
                return setCopy;
            }
            // Other .NET objects are kept as they are.
            if (type.Assembly == coreLibrary && !type.IsValueType)
                return value;

            object copy = CreateInstance(type);
            if (!type.IsValueType)
                context.copies[value] = copy;
            CopyFields(value, copy, context, depth + 1);
            return copy;
        }

        static readonly Dictionary<Type, bool> referenceFieldCache = new Dictionary<Type, bool>();

        static bool HasReferenceFields(Type type)
        {
            if (referenceFieldCache.TryGetValue(type, out bool has))
                return has;
            has = false;
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                Type fieldType = field.FieldType;
                if (!fieldType.IsValueType || (!fieldType.IsPrimitive && !fieldType.IsEnum && HasReferenceFields(fieldType)))
                {
                    has = true;
                    break;
                }
            }
            referenceFieldCache[type] = has;
            return has;
        }
    }
}
