// Stand-in for Unity's UnityEngine.InputSystem.InputActionSetupExtensions (Unity's Input System package is
// not on this machine): builds an asset in code, map by map, action by action, binding by binding.
using System;

namespace UnityEngine.InputSystem
{
    public static class InputActionSetupExtensions
    {
        public static InputActionMap AddActionMap(this InputActionAsset asset, string name)
        {
            if (asset == null)
                throw new ArgumentNullException(nameof(asset));
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("An action map needs a name", nameof(name));
            var map = new InputActionMap(name);
            asset.AddActionMap(map);
            return map;
        }

        /// <param name="expectedControlLayout">Layout of the controls the action reads: "Button", "Axis", "Vector2"...</param>
        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default, string expectedControlLayout = null)
        {
            if (map == null)
                throw new ArgumentNullException(nameof(map));
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("An action needs a name", nameof(name));
            var action = new InputAction(name, type, expectedControlLayout);
            map.AddAction(action);
            return action;
        }

        /// <summary>Appends the binding to the action's bindings; a binding without an id gets a new one.</summary>
        public static void AddBinding(this InputAction action, InputBinding binding)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            action.AppendBinding(binding);
        }
    }
}
