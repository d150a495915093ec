// Stand-in for Unity's UnityEngine.MonoBehaviour and ScriptableObject (Unity is not on this machine).
using System;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }
}
