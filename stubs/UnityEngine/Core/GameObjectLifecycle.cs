// Part of the Unity stand-in (Unity is not on this machine): keeps every live GameObject and
// MonoBehaviour and calls the message methods of the MonoBehaviours as the engine does:
// - Awake once, when the GameObject is first active in the hierarchy (at AddComponent, Instantiate,
//   SetActive(true) or SetParent under an active parent), then OnEnable if the behaviour is enabled;
// - OnDisable when the behaviour is disabled or its GameObject leaves the active hierarchy, which also
//   stops the coroutines of that GameObject;
// - OnDestroy (after OnDisable) when a behaviour that had its Awake is destroyed;
// - Start once, before the first Update of an enabled behaviour; Update and LateUpdate every frame
//   (PlayerLoopDriver runs the phases).
// Message methods are found by name, public or private, declared on the script's class or a base
// class. An exception thrown by one is logged and the others still run, as in Unity.
// While a scene is being built (SceneManager, see PlayerLoopDriver.SceneBuilder) Awake and OnEnable
// wait until the whole scene is built, as Unity calls them only after a scene is loaded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace UnityEngine
{
    internal static class GameObjectLifecycle
    {
        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static int destroyedSinceCompaction;

        static readonly Dictionary<(Type, string), Action<MonoBehaviour>> messageCache = new Dictionary<(Type, string), Action<MonoBehaviour>>();

        /// <summary>Destroys asked for during a frame, done at the end of the frame's current phase.</summary>
        static readonly List<Object> pendingDestroys = new List<Object>();

        /// <summary>Above zero while a scene is being built or a clone made: Awake and OnEnable wait.</summary>
        internal static int suspended;

        internal static void Created(GameObject gameObject) => gameObjects.Add(gameObject);

        internal static void ComponentCreated(Component component)
        {
            if (component is MonoBehaviour behaviour)
                behaviours.Add(behaviour);
        }

        internal static IEnumerable<GameObject> AllGameObjects() => gameObjects.Where(Object.IsAlive).ToArray();

        internal static MonoBehaviour[] AllBehaviours() => behaviours.Where(Object.IsAlive).ToArray();

        // ---- messages ----

        static Action<MonoBehaviour> FindMessage(Type type, string message)
        {
            if (messageCache.TryGetValue((type, message), out Action<MonoBehaviour> call))
                return call;
            MethodInfo method = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (method != null)
                    break;
            }
            if (method != null)
            {
                ParameterExpression parameter = Expression.Parameter(typeof(MonoBehaviour), "behaviour");
                call = Expression.Lambda<Action<MonoBehaviour>>(
                    Expression.Call(Expression.Convert(parameter, method.DeclaringType), method), parameter).Compile();
            }
            messageCache[(type, message)] = call;
            return call;
        }

        internal static bool HasMessage(MonoBehaviour behaviour, string message) => FindMessage(behaviour.GetType(), message) != null;

        /// <summary>Calls the message method if the behaviour has one; an exception is logged.</summary>
        internal static void Send(MonoBehaviour behaviour, string message)
        {
            Action<MonoBehaviour> call = FindMessage(behaviour.GetType(), message);
            if (call == null)
                return;
            try
            {
                call(behaviour);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // ---- activation ----

        /// <summary>Brings the behaviours of a GameObject and its children in line with their active and
        /// enabled state: Awake and OnEnable for those that became active, OnDisable for those that left.</summary>
        internal static void Sync(GameObject root)
        {
            if (!Object.IsAlive(root))
                return;
            foreach (GameObject gameObject in SelfAndDescendants(root))
            {
                foreach (Component component in gameObject.components.ToArray())
                    if (component is MonoBehaviour behaviour)
                        Sync(behaviour);
            }
        }

        internal static void Sync(MonoBehaviour behaviour)
        {
            if (!Object.IsAlive(behaviour))
                return;
            GameObject gameObject = behaviour.gameObject;
            if (gameObject.activeInHierarchy && suspended == 0)
            {
                if (!behaviour.awoken)
                {
                    behaviour.awoken = true;
                    Send(behaviour, "Awake");
                }
                if (Object.IsAlive(behaviour) && behaviour.enabled && !behaviour.enableCalled && gameObject.activeInHierarchy)
                {
                    behaviour.enableCalled = true;
                    Send(behaviour, "OnEnable");
                }
            }
            if (!gameObject.activeInHierarchy)
                behaviour.StopCoroutinesOnDeactivation();
            if (behaviour.enableCalled && (!behaviour.enabled || !gameObject.activeInHierarchy))
            {
                behaviour.enableCalled = false;
                Send(behaviour, "OnDisable");
            }
        }

        /// <summary>Every GameObject of the hierarchy under root, root first, in child order.</summary>
        internal static List<GameObject> SelfAndDescendants(GameObject root)
        {
            var found = new List<GameObject>();
            var stack = new Stack<Transform>();
            stack.Push(root.transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                found.Add(t.gameObject);
                for (int i = t.children.Count - 1; i >= 0; i--)
                    stack.Push(t.children[i]);
            }
            return found;
        }

        // ---- destruction ----

        /// <summary>Object.Destroy: during a frame the object goes at the end of the frame's current phase,
        /// outside the frame loop at once.</summary>
        internal static void Destroy(Object target)
        {
            if (!Object.IsAlive(target))
                return;
            if (PlayerLoopDriver.inFrame)
            {
                if (!pendingDestroys.Contains(target))
                    pendingDestroys.Add(target);
            }
            else
                DestroyNow(target);
        }

        /// <summary>Carries out the destroys that are due.</summary>
        internal static void FlushDestroys()
        {
            while (pendingDestroys.Count > 0)
            {
                Object[] due = pendingDestroys.ToArray();
                pendingDestroys.Clear();
                foreach (Object target in due)
                    DestroyNow(target);
            }
        }

        internal static void DestroyNow(Object target)
        {
            if (!Object.IsAlive(target))
                return;
            switch (target)
            {
                case GameObject gameObject:
                    DestroyGameObject(gameObject);
                    break;
                case Transform transform:
                    Debug.LogError("Destroying the Transform of " + transform.name + " is not allowed; destroy its GameObject instead.");
                    break;
                case Component component:
                    DestroyComponent(component);
                    break;
                default:
                    target.isDestroyed = true;
                    break;
            }
        }

        static void DestroyGameObject(GameObject root)
        {
            List<GameObject> hierarchy = SelfAndDescendants(root);
            foreach (GameObject gameObject in hierarchy)
            {
                foreach (Component component in gameObject.components.ToArray())
                {
                    if (component is MonoBehaviour behaviour && Object.IsAlive(behaviour))
                        BeforeDestroy(behaviour);
                }
            }
            Transform parent = root.transform.parent;
            if (parent != null)
                parent.children.Remove(root.transform);
            foreach (GameObject gameObject in hierarchy)
            {
                foreach (Component component in gameObject.components)
                    component.isDestroyed = true;
                gameObject.isDestroyed = true;
            }
            Compact(hierarchy.Count);
        }

        static void DestroyComponent(Component component)
        {
            if (component is MonoBehaviour behaviour)
                BeforeDestroy(behaviour);
            component.isDestroyed = true;
            component.gameObject?.components.Remove(component);
            Compact(1);
        }

        static void BeforeDestroy(MonoBehaviour behaviour)
        {
            behaviour.StopCoroutinesOnDeactivation();
            if (behaviour.enableCalled)
            {
                behaviour.enableCalled = false;
                Send(behaviour, "OnDisable");
            }
            if (behaviour.awoken)
                Send(behaviour, "OnDestroy");
            behaviour.StopCoroutinesOnDeactivation();
        }

        /// <summary>Drops destroyed entries from the registries now and then.</summary>
        static void Compact(int destroyed)
        {
            destroyedSinceCompaction += destroyed;
            if (destroyedSinceCompaction < 256 || destroyedSinceCompaction < gameObjects.Count / 4)
                return;
            destroyedSinceCompaction = 0;
            gameObjects.RemoveAll(go => !Object.IsAlive(go));
            behaviours.RemoveAll(b => !Object.IsAlive(b));
        }

        // ---- frame phases ----

        /// <summary>Start for every active, enabled behaviour that has not had it, including those that
        /// appear while the phase runs.</summary>
        internal static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour behaviour in AllBehaviours())
                {
                    if (behaviour.started || !behaviour.enableCalled || !Object.IsAlive(behaviour))
                        continue;
                    behaviour.started = true;
                    any = true;
                    Send(behaviour, "Start");
                }
            }
        }

        /// <summary>Update or LateUpdate for every active, enabled, started behaviour that has one.</summary>
        internal static void RunUpdates(string message)
        {
            foreach (MonoBehaviour behaviour in AllBehaviours())
            {
                if (behaviour.started && behaviour.enableCalled && Object.IsAlive(behaviour) && HasMessage(behaviour, message))
                    Send(behaviour, message);
            }
        }

        /// <summary>Scene change: destroys at once every root GameObject not kept by DontDestroyOnLoad.</summary>
        internal static void DestroySceneObjects()
        {
            pendingDestroys.Clear();
            foreach (GameObject gameObject in AllGameObjects())
            {
                if (Object.IsAlive(gameObject) && gameObject.transform.parent == null && !gameObject.keptOnLoad)
                    DestroyNow(gameObject);
            }
        }
    }
}
