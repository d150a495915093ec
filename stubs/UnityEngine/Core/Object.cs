// Stand-in for Unity's UnityEngine.Object (Unity is the host of src/ and is not on this machine).
// A destroyed object compares equal to null, as in Unity.
// Destroy: called during a frame of the frame loop (PlayerLoopDriver.RunFrame), the object goes at the
// end of the frame's current phase (after the Updates, after the coroutines, ...), so it still compares
// unequal to null until then, as in Unity; called outside the frame loop (program start, tests) it goes
// at once.
// Instantiate copies as Unity's serializer does (see ObjectCloner) and then runs Awake/OnEnable on the
// clone if it is active in the hierarchy.
using System;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int lastInstanceID;
        [NonSerialized]
        readonly int instanceID = Interlocked.Increment(ref lastInstanceID);
        [NonSerialized]
        string objectName = "";

        /// <summary>True once Destroy has taken effect.</summary>
        [NonSerialized]
        internal bool isDestroyed;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        public int GetInstanceID() => instanceID;

        public override string ToString() => $"{name} ({GetType().FullName})";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);

        public override int GetHashCode() => instanceID;

        internal static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.isDestroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aliveA = IsAlive(a), aliveB = IsAlive(b);
            if (!aliveA || !aliveB)
                return aliveA == aliveB;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => IsAlive(o);

        // ---- Instantiate ----

        public static T Instantiate<T>(T original) where T : Object
            => (T)ObjectCloner.Instantiate(original, null, false, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
            => (T)ObjectCloner.Instantiate(original, parent, false, null);

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
            => (T)ObjectCloner.Instantiate(original, parent, instantiateInWorldSpace, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)ObjectCloner.Instantiate(original, null, true, (position, rotation));

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)ObjectCloner.Instantiate(original, parent, true, (position, rotation));

        // ---- Destroy ----

        public static void Destroy(Object obj) => GameObjectLifecycle.Destroy(obj);

        /// <summary>Keeps a root GameObject (or the GameObject of a component) through scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target is Component component ? component.gameObject : target as GameObject;
            if (!IsAlive(gameObject))
                return;
            if (gameObject.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects: " + gameObject.name);
                return;
            }
            gameObject.keptOnLoad = true;
        }

        // ---- Find ----

        /// <summary>The first component of type T on a GameObject that is active in the hierarchy, or null.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject gameObject in GameObjectLifecycle.AllGameObjects())
            {
                if (!gameObject.activeInHierarchy)
                    continue;
                foreach (Component component in gameObject.components)
                    if (component is T found && IsAlive(component))
                        return found;
            }
            return null;
        }
    }
}
