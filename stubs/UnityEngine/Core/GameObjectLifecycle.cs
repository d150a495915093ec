// Part of the Unity stand-in (Unity is not on this machine): keeps every live GameObject and calls
// the message methods (Awake, OnEnable, OnDisable, ...) of their MonoBehaviours, as the engine does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class GameObjectLifecycle
    {
        static readonly List<GameObject> gameObjects = new List<GameObject>();

        internal static void Created(GameObject gameObject) => gameObjects.Add(gameObject);

        internal static IEnumerable<GameObject> AllGameObjects() => gameObjects.Where(Object.IsAlive).ToArray();

        internal static void Send(Component component, string message)
        {
            MethodInfo method = component.GetType().GetMethod(message,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            method?.Invoke(component, null);
        }

        internal static void ComponentAdded(Component component)
        {
            if (!component.gameObject.activeInHierarchy)
                return;
            Send(component, "Awake");
            if (component is Behaviour b && b.enabled)
                Send(component, "OnEnable");
        }

        internal static void ActiveChanged(GameObject gameObject, bool wasActive)
        {
            bool active = gameObject.activeInHierarchy;
            if (active == wasActive)
                return;
            foreach (Behaviour b in gameObject.GetComponentsInChildren<Behaviour>(true).Where(b => b.enabled))
                Send(b, active ? "OnEnable" : "OnDisable");
        }
    }
}
