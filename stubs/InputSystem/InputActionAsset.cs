// Stand-in for Unity's UnityEngine.InputSystem.InputActionAsset (Unity's Input System package is not on
// this machine): the action maps of one set of input actions. In Unity it is a ScriptableObject read from
// an .inputactions file; here it is a plain object that code fills (see InputActionSetupExtensions).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset : IInputActionCollection2
    {
        readonly List<InputActionMap> m_ActionMaps = new List<InputActionMap>();

        public string name { get; set; } = "";

        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(m_ActionMaps.ToArray());

        /// <summary>The map of the given name (case ignored), or null.</summary>
        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            if (nameOrId == null)
                throw new ArgumentNullException(nameof(nameOrId));
            InputActionMap found = m_ActionMaps.Find(map => string.Equals(map.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (found == null && throwIfNotFound)
                throw new ArgumentException($"No action map '{nameOrId}' in asset '{name}'", nameof(nameOrId));
            return found;
        }

        /// <summary>
        /// The action of the given name: "Map/Action" looks in that map, a bare "Action" in every map in
        /// turn. Case is ignored. Null when there is none.
        /// </summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (actionNameOrId == null)
                throw new ArgumentNullException(nameof(actionNameOrId));
            InputAction found = null;
            int slash = actionNameOrId.IndexOf('/');
            if (slash >= 0)
            {
                found = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            }
            else
            {
                foreach (InputActionMap map in m_ActionMaps)
                {
                    found = map.FindAction(actionNameOrId);
                    if (found != null)
                        break;
                }
            }
            if (found == null && throwIfNotFound)
                throw new ArgumentException($"No action '{actionNameOrId}' in asset '{name}'", nameof(actionNameOrId));
            return found;
        }

        public IEnumerator<InputAction> GetEnumerator()
        {
            foreach (InputActionMap map in m_ActionMaps)
            {
                foreach (InputAction action in map)
                    yield return action;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal void AddActionMap(InputActionMap map)
        {
            if (FindActionMap(map.name) != null)
                throw new InvalidOperationException($"Asset '{name}' already has a map '{map.name}'");
            map.asset = this;
            m_ActionMaps.Add(map);
        }
    }
}
