// Stand-in for Unity's UnityEngine.Component and Behaviour (Unity is not on this machine).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized]
        internal GameObject owner;

        public GameObject gameObject => owner;

        public Transform transform => owner?.transform;

        public override string name
        {
            get => owner != null ? owner.name : base.name;
            set { if (owner != null) owner.name = value; else base.name = value; }
        }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => owner.GetComponentsInParent<T>(includeInactive);

        public void SendMessage(string methodName, SendMessageOptions options) => owner.SendMessage(methodName, options);
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        /// <summary>Enabling or disabling a MonoBehaviour on an active GameObject calls OnEnable/OnDisable
        /// (and Awake first, if it has not run); its coroutines go on, as in Unity.</summary>
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                if (this is MonoBehaviour behaviour)
                    GameObjectLifecycle.Sync(behaviour);
                OnEnabledChanged();
            }
        }

        public bool isActiveAndEnabled => isEnabled && owner != null && owner.activeInHierarchy;

        /// <summary>Called when <see cref="enabled"/> changes, after OnEnable/OnDisable.</summary>
        internal virtual void OnEnabledChanged() { }
    }
}
