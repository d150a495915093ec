// Stand-in for Unity's UnityEngine.GameObject (Unity is not on this machine): a named holder of
// components with a Transform, an active flag and a tag. AddComponent, SetActive and the like call the
// Awake/OnEnable/OnDisable messages through GameObjectLifecycle. AddComponent fills the new component's
// null serialized fields as Unity's serializer does (SerializationRules.InitializeNullFields).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool activeSelfFlag = true;

        /// <summary>Set by Object.DontDestroyOnLoad: the object survives scene loads.</summary>
        internal bool keptOnLoad;

        public GameObject(string name)
        {
            this.name = name;
            AttachComponent(new Transform());
            GameObjectLifecycle.Created(this);
        }

        public Transform transform { get; internal set; }

        public GameObject gameObject => this;

        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public bool activeSelf => activeSelfFlag;

        public bool activeInHierarchy => activeSelfFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value)
                return;
            activeSelfFlag = value;
            GameObjectLifecycle.Sync(this);
        }

        /// <summary>Sets the active flag without calling any message (used while cloning).</summary>
        internal void SetActiveFlag(bool value) => activeSelfFlag = value;

        internal void AttachComponent(Component component)
        {
            component.owner = this;
            if (component is Transform t)
            {
                if (transform != null)
                {
                    t.CopyHierarchyFrom(transform);
                    components.Remove(transform);
                    transform.isDestroyed = true;
                }
                transform = t;
                components.Insert(0, t);
                return;
            }
            components.Add(component);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds a component of the type, first adding the components that its [RequireComponent]
        /// attributes name and that are missing; Awake and OnEnable run at once if the GameObject is active.</summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type requiredType in new[] { required.m_Type0, required.m_Type1, required.m_Type2 })
                    if (requiredType != null && GetComponent(requiredType) == null)
                        AddComponent(requiredType);
            }
            var component = (Component)Activator.CreateInstance(type, true);
            SerializationRules.InitializeNullFields(component);
            AttachComponent(component);
            GameObjectLifecycle.ComponentCreated(component);
            if (component is MonoBehaviour behaviour)
                GameObjectLifecycle.Sync(behaviour);
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && IsAlive(c));

        public T[] GetComponents<T>() => components.Where(c => c is T && IsAlive(c)).Cast<T>().ToArray();

        IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                yield break;
            yield return this;
            foreach (Transform child in transform.children.ToArray())
                foreach (GameObject go in child.gameObject.SelfAndDescendants(includeInactive))
                    yield return go;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
            => SelfAndDescendants(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    found.AddRange(t.gameObject.GetComponents<T>());
            return found.ToArray();
        }

        /// <summary>Calls the named method, with no argument, on every MonoBehaviour of this GameObject.</summary>
        public void SendMessage(string methodName, SendMessageOptions options)
        {
            bool received = false;
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                if (GameObjectLifecycle.HasMessage(behaviour, methodName))
                {
                    received = true;
                    GameObjectLifecycle.Send(behaviour, methodName);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
        }

        public static GameObject Find(string name)
            => GameObjectLifecycle.AllGameObjects().FirstOrDefault(go => go.activeInHierarchy && go.name == name);

        public static GameObject[] FindGameObjectsWithTag(string tag)
            => GameObjectLifecycle.AllGameObjects().Where(go => go.activeInHierarchy && go.tag == tag).ToArray();
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }
}
