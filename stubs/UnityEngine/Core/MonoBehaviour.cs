// Stand-in for Unity's UnityEngine.MonoBehaviour and ScriptableObject (Unity is not on this machine).
// StartCoroutine runs the routine at once up to its first yield, then PlayerLoopDriver resumes it each
// frame (see Coroutine). As in Unity, the coroutines of a MonoBehaviour stop when it is destroyed or its
// GameObject leaves the active hierarchy, and go on when only the MonoBehaviour is disabled.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        /// <summary>Awake has been called.</summary>
        [NonSerialized]
        internal bool awoken;

        /// <summary>OnEnable has been called and OnDisable not yet.</summary>
        [NonSerialized]
        internal bool enableCalled;

        /// <summary>Start has been called.</summary>
        [NonSerialized]
        internal bool started;

        [NonSerialized]
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>Starts a coroutine owned by this behaviour; on an inactive GameObject it logs an error and
        /// returns null, as Unity does.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
                throw new ArgumentNullException(nameof(routine));
            if (!IsAlive(this) || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            coroutines.Add(coroutine);
            Coroutine.Started(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this)
                routine.Stop();
        }

        internal void StopCoroutinesOnDeactivation()
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
                coroutine.Stop();
            coroutines.Clear();
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>A new instance whose serialized fields are filled as Unity's serializer fills them.</summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializationRules.InitializeNullFields(instance);
            return instance;
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }
}
