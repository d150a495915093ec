// Stand-in for Unity's UnityEngine.InputSystem.InputActionMap (Unity's Input System package is not on this
// machine): a named group of actions that are enabled and disabled together.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public sealed class InputActionMap : IInputActionCollection2
    {
        readonly List<InputAction> m_Actions = new List<InputAction>();

        /// <summary>
        /// The constructor is internal here, whereas Unity's InputActionMap has a public
        /// constructor taking the name.
        /// </summary>
        internal InputActionMap(string name)
        {
            this.name = name;
        }

        public string name { get; }

        public InputActionAsset asset { get; internal set; }

        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(m_Actions.ToArray());

        /// <summary>The bindings of all the map's actions, action after action.</summary>
        public ReadOnlyArray<InputBinding> bindings
        {
            get
            {
                var result = new List<InputBinding>();
                foreach (InputAction action in m_Actions)
                    result.AddRange(action.bindings);
                return new ReadOnlyArray<InputBinding>(result.ToArray());
            }
        }

        /// <summary>Whether any of the map's actions is enabled.</summary>
        public bool enabled => m_Actions.Exists(action => action.enabled);

        public void Enable()
        {
            foreach (InputAction action in m_Actions)
                action.Enable();
        }

        public void Disable()
        {
            foreach (InputAction action in m_Actions)
                action.Disable();
        }

        /// <summary>The action of the given name ("Action" or "Map/Action", case ignored), or null.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (actionNameOrId == null)
                throw new ArgumentNullException(nameof(actionNameOrId));
            string actionName = actionNameOrId;
            int slash = actionNameOrId.IndexOf('/');
            if (slash >= 0)
            {
                if (!string.Equals(actionNameOrId.Substring(0, slash), name, StringComparison.OrdinalIgnoreCase))
                    actionName = null;
                else
                    actionName = actionNameOrId.Substring(slash + 1);
            }
            // Matches names only: Unity's InputActionMap.FindAction also finds an action by its
            // id, which this stub never does.
            InputAction found = actionName == null
                ? null
                : m_Actions.Find(action => string.Equals(action.name, actionName, StringComparison.OrdinalIgnoreCase));
            if (found == null && throwIfNotFound)
                throw new ArgumentException($"No action '{actionNameOrId}' in map '{name}'", nameof(actionNameOrId));
            return found;
        }

        public IEnumerator<InputAction> GetEnumerator() => m_Actions.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => asset != null ? asset.name + ":" + name : name;

        internal void AddAction(InputAction action)
        {
            if (FindAction(action.name) != null)
                throw new InvalidOperationException($"Map '{name}' already has an action '{action.name}'");
            action.actionMap = this;
            m_Actions.Add(action);
        }
    }
}
