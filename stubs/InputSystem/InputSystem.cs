// Stand-in for Unity's UnityEngine.InputSystem.InputSystem (Unity's Input System package is not on this
// machine). There are no devices: the program drives actions itself (see InputAction.Trigger) and marks
// the frames: call InputSystem.Update() once at the start of every frame, before the game's Update calls.
// An action's "this frame" answers (triggered, WasPerformedThisFrame, WasReleasedThisFrame) hold from the
// moment it is triggered until the next InputSystem.Update().
using System;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        /// <summary>Raised with the action, map or asset whose bindings changed (an override applied or removed).</summary>
        public static event Action<object, InputActionChange> onActionChange;

        /// <summary>Number of InputSystem.Update() calls so far: the input frame.</summary>
        internal static int updateCount { get; private set; }

        /// <summary>Starts a new input frame: what was pressed, performed or released before no longer counts as "this frame".</summary>
        public static void Update()
        {
            updateCount++;
        }

        internal static void NotifyActionChange(object actionOrMapOrAsset, InputActionChange change)
        {
            onActionChange?.Invoke(actionOrMapOrAsset, change);
        }
    }

    /// <summary>What changed, for InputSystem.onActionChange.</summary>
    public enum InputActionChange
    {
        /// <summary>The controls an action is bound to changed, e.g. through a binding override.</summary>
        BoundControlsChanged
    }
}
