// Stand-in for Unity's UnityEngine.Events (Unity is not on this machine): UnityAction delegates and
// UnityEvent with 0 to 4 arguments. Listeners added with AddListener are called in the order they were
// added; Invoke calls those present when it starts, so a listener may add or remove listeners safely.
// As in Unity, Invoke passes over a listener whose target is a destroyed UnityEngine.Object.
// The classes are not sealed and are [Serializable], since src derives its own events from them.
// Listeners added at run time are not serialized (Object.Instantiate gives a clone fresh, empty events).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    /// <summary>Holds the listeners of a UnityEvent.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized]
        Delegate[] listeners = Array.Empty<Delegate>();

        protected void AddDelegate(Delegate listener)
        {
            if (listener == null)
                return;
            Delegate[] current = Listeners;
            var grown = new Delegate[current.Length + 1];
            current.CopyTo(grown, 0);
            grown[current.Length] = listener;
            listeners = grown;
        }

        protected void RemoveDelegate(Delegate listener)
        {
            if (listener == null)
                return;
            var kept = new List<Delegate>(Listeners.Length);
            foreach (Delegate d in Listeners)
                if (!d.Equals(listener))
                    kept.Add(d);
            listeners = kept.ToArray();
        }

        /// <summary>The listeners as they are now; Invoke walks this array, which later changes replace.</summary>
        protected Delegate[] Listeners => listeners ?? (listeners = Array.Empty<Delegate>());

        public void RemoveAllListeners() => listeners = Array.Empty<Delegate>();

        /// <summary>False for a listener whose target is a destroyed UnityEngine.Object, as Unity skips it.</summary>
        protected static bool AllowInvoke(Delegate listener) => !(listener.Target is Object target) || target != null;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);

        public void RemoveListener(UnityAction call) => RemoveDelegate(call);

        public void Invoke()
        {
            foreach (Delegate listener in Listeners)
                if (AllowInvoke(listener))
                    ((UnityAction)listener)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);

        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate listener in Listeners)
                if (AllowInvoke(listener))
                    ((UnityAction<T0>)listener)(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddDelegate(call);

        public void RemoveListener(UnityAction<T0, T1> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate listener in Listeners)
                if (AllowInvoke(listener))
                    ((UnityAction<T0, T1>)listener)(arg0, arg1);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddDelegate(call);

        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (Delegate listener in Listeners)
                if (AllowInvoke(listener))
                    ((UnityAction<T0, T1, T2>)listener)(arg0, arg1, arg2);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => AddDelegate(call);

        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (Delegate listener in Listeners)
                if (AllowInvoke(listener))
                    ((UnityAction<T0, T1, T2, T3>)listener)(arg0, arg1, arg2, arg3);
        }
    }
}
