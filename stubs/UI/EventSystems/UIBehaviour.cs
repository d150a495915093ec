// Stand-in for Unity's UnityEngine.EventSystems.UIBehaviour (Unity is not on this machine): the base
// of the UI components, whose message methods are protected virtual hooks that the controls override.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }

        protected virtual void OnEnable() { }

        protected virtual void Start() { }

        protected virtual void OnDisable() { }

        protected virtual void OnDestroy() { }

        /// <summary>True while the component is enabled on an active GameObject.</summary>
        public virtual bool IsActive() => isActiveAndEnabled;
    }
}
