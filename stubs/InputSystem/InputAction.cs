// Stand-in for Unity's UnityEngine.InputSystem.InputAction (Unity's Input System package is not on this
// machine). There is no device behind an action: the program (or a test) drives it.
//
// How to drive an action:
// - action.Trigger(value) hands the action a value, e.g. Trigger(1f) or Trigger(true) for a pressed
//   button, Trigger(new Vector2(0, 1)) for a Vector2 action. A value other than the type's default is a
//   press: an action that was waiting goes Started (the started event) then Performed (the performed
//   event); a Value action that is already performed performs again with the new value. The default value
//   (0f, false, Vector2.zero) is a release: an action in progress goes Canceled (the canceled event) and
//   back to Waiting.
// - action.TriggerStarted(value) begins a press that has not performed yet (e.g. a key held for a hold
//   interaction): only the started event, the phase stays Started until Trigger performs or releases it.
// - A disabled action ignores both. Disable() drops a press in progress without raising canceled.
// - "This frame" (triggered, WasPerformedThisFrame, WasReleasedThisFrame) means since the last
//   InputSystem.Update(), which the program calls once at the start of every frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        /// <summary>Carries a value (an axis, a Vector2) and performs again whenever the value changes.</summary>
        Value,
        /// <summary>Pressed or not: performs once per press.</summary>
        Button
    }

    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    public sealed class InputAction
    {
        /// <summary>What an action's started/performed/canceled event hands its handlers.</summary>
        public struct CallbackContext
        {
            readonly object value;

            internal CallbackContext(InputAction action, InputActionPhase phase, object value)
            {
                this.action = action;
                this.phase = phase;
                this.value = value;
            }

            public InputAction action { get; }

            public InputActionPhase phase { get; }

            public bool started => phase == InputActionPhase.Started;

            public bool performed => phase == InputActionPhase.Performed;

            public bool canceled => phase == InputActionPhase.Canceled;

            /// <summary>The action's value when the event was raised (the default for canceled).</summary>
            public TValue ReadValue<TValue>() where TValue : struct => ConvertValue<TValue>(value, action);
        }

        InputBinding[] m_Bindings = Array.Empty<InputBinding>();
        object m_Value;
        int m_PerformedInUpdate = -1;
        int m_ReleasedInUpdate = -1;

        internal InputAction(string name, InputActionType type, string expectedControlType)
        {
            this.name = name;
            this.type = type;
            this.expectedControlType = expectedControlType;
        }

        public string name { get; }

        public InputActionType type { get; }

        /// <summary>Layout of the controls the action expects: "Button", "Axis", "Vector2"...</summary>
        public string expectedControlType { get; }

        public InputActionMap actionMap { get; internal set; }

        public bool enabled { get; private set; }

        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;

        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(m_Bindings);

        /// <summary>The Keyboard and Mouse controls that the bindings' effective paths name.</summary>
        public ReadOnlyArray<InputControl> controls
        {
            get
            {
                var result = new List<InputControl>();
                foreach (InputBinding binding in m_Bindings)
                {
                    if (binding.isComposite)
                        continue;
                    InputControl control = InputControlPath.TryFindControl(binding.effectivePath);
                    if (control != null && !result.Contains(control))
                        result.Add(control);
                }
                return new ReadOnlyArray<InputControl>(result.ToArray());
            }
        }

        /// <summary>Whether the action performed this frame.</summary>
        public bool triggered => WasPerformedThisFrame();

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable()
        {
            if (enabled)
                return;
            enabled = true;
            phase = InputActionPhase.Waiting;
        }

        public void Disable()
        {
            if (!enabled)
                return;
            enabled = false;
            phase = InputActionPhase.Disabled;
            m_Value = null;
        }

        /// <summary>Ends a press in progress as a release (the canceled event); the action stays enabled.</summary>
        public void Reset()
        {
            Release();
        }

        /// <summary>The current value: the last one triggered while the action is in progress, else the default.</summary>
        public TValue ReadValue<TValue>() where TValue : struct => ConvertValue<TValue>(m_Value, this);

        /// <summary>Whether the action is held: started or performed and not yet released.</summary>
        public bool IsPressed() => phase == InputActionPhase.Started || phase == InputActionPhase.Performed;

        public bool WasPerformedThisFrame() => m_PerformedInUpdate == InputSystem.updateCount;

        public bool WasReleasedThisFrame() => m_ReleasedInUpdate == InputSystem.updateCount;

        /// <summary>
        /// Hands the action a value, as a device would: a value other than the default presses (started,
        /// then performed), the default releases (canceled). See the top of this file.
        /// </summary>
        public void Trigger<TValue>(TValue value) where TValue : struct
        {
            if (!enabled)
                return;
            if (EqualityComparer<TValue>.Default.Equals(value, default))
            {
                Release();
                return;
            }

            m_Value = value;
            if (phase == InputActionPhase.Waiting)
            {
                phase = InputActionPhase.Started;
                Raise(started);
            }
            if (phase == InputActionPhase.Started || (phase == InputActionPhase.Performed && type == InputActionType.Value))
            {
                phase = InputActionPhase.Performed;
                m_PerformedInUpdate = InputSystem.updateCount;
                Raise(performed);
            }
        }

        /// <summary>Begins a press without performing it (the started event only). See the top of this file.</summary>
        public void TriggerStarted<TValue>(TValue value) where TValue : struct
        {
            if (!enabled || EqualityComparer<TValue>.Default.Equals(value, default))
                return;
            m_Value = value;
            if (phase == InputActionPhase.Waiting)
            {
                phase = InputActionPhase.Started;
                Raise(started);
            }
        }

        public override string ToString() => actionMap != null ? actionMap.name + "/" + name : name;

        void Release()
        {
            m_Value = null;
            if (phase != InputActionPhase.Started && phase != InputActionPhase.Performed)
                return;
            phase = InputActionPhase.Canceled;
            m_ReleasedInUpdate = InputSystem.updateCount;
            Raise(canceled);
            if (phase == InputActionPhase.Canceled)
                phase = InputActionPhase.Waiting;
        }

        void Raise(Action<CallbackContext> handlers)
        {
            handlers?.Invoke(new CallbackContext(this, phase, m_Value));
        }

        internal void AppendBinding(InputBinding binding)
        {
            binding.action = name;
            if (binding.id == Guid.Empty)
                binding.id = Guid.NewGuid();
            var grown = new InputBinding[m_Bindings.Length + 1];
            Array.Copy(m_Bindings, grown, m_Bindings.Length);
            grown[m_Bindings.Length] = binding;
            m_Bindings = grown;
        }

        /// <summary>Sets (null: removes) the override of one binding and reports the change.</summary>
        internal void SetOverridePath(int bindingIndex, string overridePath)
        {
            if (bindingIndex < 0 || bindingIndex >= m_Bindings.Length)
                throw new ArgumentOutOfRangeException(nameof(bindingIndex), $"Action '{this}' has no binding {bindingIndex}");
            m_Bindings[bindingIndex].overridePath = overridePath;
            InputSystem.NotifyActionChange(this, InputActionChange.BoundControlsChanged);
        }

        static TValue ConvertValue<TValue>(object value, InputAction action) where TValue : struct
        {
            if (value == null)
                return default;
            if (value is TValue typed)
                return typed;
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(TValue)))
                return (TValue)Convert.ChangeType(value, typeof(TValue), CultureInfo.InvariantCulture);
            throw new InvalidOperationException(
                $"Cannot read a {typeof(TValue).Name} from action '{action}', whose value is a {value.GetType().Name}");
        }
    }
}
