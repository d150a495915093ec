// Stand-in for Unity's UnityEngine.InputSystem.IInputActionCollection and IInputActionCollection2 (Unity's
// Input System package is not on this machine): a set of actions (an asset, a map, or a class such as the
// project's MainInputActions) that binding overrides can be saved from and loaded into.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public interface IInputActionCollection : IEnumerable<InputAction>
    {
    }

    public interface IInputActionCollection2 : IInputActionCollection
    {
        /// <summary>The action of the given name ("Action" or "Map/Action", case ignored), or null.</summary>
        InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false);
    }
}
