// Stand-in for Unity's UnityEngine.InputSystem.InputActionRebindingExtensions (Unity's Input System package
// is not on this machine): binding overrides (apply, remove, save as JSON, load from JSON), readable
// binding strings, and interactive rebinding.
//
// Interactive rebinding has no device to listen to: once started, a RebindingOperation waits until the
// program hands it the path of the control the player pressed, through SelectControl("<Keyboard>/p")
// (RebindingOperation.current is the operation waiting now). A path given to WithCancelingThrough cancels
// it; a path of a control that does not fit the expected control type, or that is no Keyboard/Mouse
// control, is ignored; any other applies the override to the target binding and completes it.
//
// The JSON of saved overrides reads {"bindings":[{"action":"Global/Pause","id":"<binding id>","path":"<Keyboard>/p"}]};
// loading finds each binding by its id.
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine.InputSystem.Layouts;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        // Paths such as "<Keyboard>/p" are written as they are, not with their angle brackets escaped.
        static readonly JsonSerializerOptions s_JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        sealed class BindingOverrideJson
        {
            public string action { get; set; }
            public string id { get; set; }
            public string path { get; set; }
        }

        sealed class BindingOverrideListJson
        {
            public List<BindingOverrideJson> bindings { get; set; } = new List<BindingOverrideJson>();
        }

        /// <summary>Binds the binding to <paramref name="path"/> instead of its default path; "" binds it to nothing.</summary>
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            action.SetOverridePath(bindingIndex, path ?? string.Empty);
        }

        /// <summary>Returns the binding to its default path.</summary>
        public static void RemoveBindingOverride(this InputAction action, int bindingIndex)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            action.SetOverridePath(bindingIndex, null);
        }

        public static void RemoveAllBindingOverrides(this InputAction action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            for (int i = 0; i < action.bindings.Count; i++)
            {
                if (action.bindings[i].overridePath != null)
                    action.SetOverridePath(i, null);
            }
        }

        public static void RemoveAllBindingOverrides(this IInputActionCollection2 actions)
        {
            if (actions == null)
                throw new ArgumentNullException(nameof(actions));
            foreach (InputAction action in actions)
                action.RemoveAllBindingOverrides();
        }

        /// <summary>
        /// Readable form of the binding's effective path, e.g. "Escape" for "&lt;Keyboard&gt;/escape", "LMB" for
        /// "&lt;Mouse&gt;/leftButton". A composite gives its parts joined with "/" ("W/S/A/D").
        /// </summary>
        public static string GetBindingDisplayString(this InputAction action, int bindingIndex, InputBinding.DisplayStringOptions options = default)
        {
            return action.GetBindingDisplayString(bindingIndex, out _, out _, options);
        }

        /// <param name="deviceLayoutName">Layout of the device the binding names ("Keyboard"), null for a composite.</param>
        /// <param name="controlPath">Path of the control inside the device ("escape"), null for a composite.</param>
        public static string GetBindingDisplayString(this InputAction action, int bindingIndex, out string deviceLayoutName, out string controlPath,
            InputBinding.DisplayStringOptions options = default)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            var bindings = action.bindings;
            if (bindingIndex < 0 || bindingIndex >= bindings.Count)
                throw new ArgumentOutOfRangeException(nameof(bindingIndex), $"Action '{action}' has no binding {bindingIndex}");

            bool useShortNames = (options & InputBinding.DisplayStringOptions.DontUseShortDisplayNames) == 0;
            if (!bindings[bindingIndex].isComposite)
                return InputControlPath.ToHumanReadableString(bindings[bindingIndex].effectivePath, out deviceLayoutName, out controlPath, useShortNames);

            deviceLayoutName = null;
            controlPath = null;
            var parts = new List<string>();
            for (int i = bindingIndex + 1; i < bindings.Count && bindings[i].isPartOfComposite; i++)
                parts.Add(InputControlPath.ToHumanReadableString(bindings[i].effectivePath, out _, out _, useShortNames));
            return string.Join("/", parts);
        }

        /// <summary>The overrides of all the collection's bindings as JSON (see the top of this file).</summary>
        public static string SaveBindingOverridesAsJson(this IInputActionCollection2 actions)
        {
            if (actions == null)
                throw new ArgumentNullException(nameof(actions));
            var list = new BindingOverrideListJson();
            foreach (InputAction action in actions)
                AddOverrides(action, list);
            return JsonSerializer.Serialize(list, s_JsonOptions);
        }

        /// <summary>The overrides of the action's bindings as JSON (see the top of this file).</summary>
        public static string SaveBindingOverridesAsJson(this InputAction action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            var list = new BindingOverrideListJson();
            AddOverrides(action, list);
            return JsonSerializer.Serialize(list, s_JsonOptions);
        }

        /// <summary>
        /// Applies overrides saved by SaveBindingOverridesAsJson to the bindings of the same ids; with
        /// <paramref name="removeExisting"/> the collection's other overrides are removed first.
        /// </summary>
        public static void LoadBindingOverridesFromJson(this IInputActionCollection2 actions, string json, bool removeExisting = true)
        {
            if (actions == null)
                throw new ArgumentNullException(nameof(actions));
            if (removeExisting)
                actions.RemoveAllBindingOverrides();
            ApplyOverrides(actions, json);
        }

        /// <summary>As for a collection, limited to the action's own bindings.</summary>
        public static void LoadBindingOverridesFromJson(this InputAction action, string json, bool removeExisting = true)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            if (removeExisting)
                action.RemoveAllBindingOverrides();
            ApplyOverrides(new[] { action }, json);
        }

        /// <summary>
        /// An operation that rebinds the binding at <paramref name="bindingIndex"/> once started and handed a
        /// control (see the top of this file).
        /// </summary>
        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            var bindings = action.bindings;
            if (bindingIndex < 0 || bindingIndex >= bindings.Count)
                throw new ArgumentOutOfRangeException(nameof(bindingIndex), $"Action '{action}' has no binding {bindingIndex}");
            if (bindings[bindingIndex].isComposite)
                throw new InvalidOperationException($"Binding {bindingIndex} of action '{action}' is a composite: rebind its parts");

            // The parts of the composites used here (directions, modifier) are buttons.
            string expected = bindings[bindingIndex].isPartOfComposite ? "Button" : action.expectedControlType;
            return new RebindingOperation(action, bindingIndex, expected);
        }

        static void AddOverrides(InputAction action, BindingOverrideListJson list)
        {
            foreach (InputBinding binding in action.bindings)
            {
                if (binding.overridePath == null)
                    continue;
                list.bindings.Add(new BindingOverrideJson
                {
                    action = action.ToString(),
                    id = binding.id.ToString(),
                    path = binding.overridePath
                });
            }
        }

        static void ApplyOverrides(IEnumerable<InputAction> actions, string json)
        {
            if (string.IsNullOrEmpty(json))
                return;
            BindingOverrideListJson list = JsonSerializer.Deserialize<BindingOverrideListJson>(json);
            if (list?.bindings == null)
                return;

            var byId = new Dictionary<Guid, (InputAction action, int index)>();
            foreach (InputAction action in actions)
            {
                var bindings = action.bindings;
                for (int i = 0; i < bindings.Count; i++)
                    byId[bindings[i].id] = (action, i);
            }

            foreach (BindingOverrideJson entry in list.bindings)
            {
                if (entry == null || !Guid.TryParse(entry.id, out Guid id))
                    continue;
                if (byId.TryGetValue(id, out var target))
                    target.action.ApplyBindingOverride(target.index, entry.path);
            }
        }

        /// <summary>
        /// Rebinds one binding to the control the player presses next. The program stands in for the
        /// device: it hands the pressed control's path to SelectControl (see the top of this file).
        /// </summary>
        public sealed class RebindingOperation : IDisposable
        {
            readonly InputAction m_Action;
            readonly int m_BindingIndex;
            readonly List<string> m_CancelingPaths = new List<string>();
            Action<RebindingOperation> m_OnComplete;
            Action<RebindingOperation> m_OnCancel;
            bool m_Waiting;
            bool m_Disposed;

            internal RebindingOperation(InputAction action, int bindingIndex, string expectedControlType)
            {
                m_Action = action;
                m_BindingIndex = bindingIndex;
                this.expectedControlType = expectedControlType;
            }

            /// <summary>The operation started last that still waits for a control, or null.</summary>
            public static RebindingOperation current { get; private set; }

            /// <summary>Layout of the control the binding expects ("Button", "Axis"...); others are ignored.</summary>
            public string expectedControlType { get; }

            /// <summary>Called after the override is applied.</summary>
            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                m_OnComplete = callback;
                return this;
            }

            public RebindingOperation OnCancel(Action<RebindingOperation> callback)
            {
                m_OnCancel = callback;
                return this;
            }

            /// <summary>A control at this path cancels the operation instead of being bound.</summary>
            public RebindingOperation WithCancelingThrough(string binding)
            {
                if (!string.IsNullOrEmpty(binding))
                    m_CancelingPaths.Add(binding);
                return this;
            }

            /// <summary>Begins waiting for a control.</summary>
            public RebindingOperation Start()
            {
                if (m_Disposed)
                    throw new ObjectDisposedException(nameof(RebindingOperation));
                m_Waiting = true;
                current = this;
                return this;
            }

            /// <summary>Stops waiting and calls the OnCancel callback; nothing when not waiting.</summary>
            public void Cancel()
            {
                if (!m_Waiting)
                    return;
                Stop();
                m_OnCancel?.Invoke(this);
            }

            /// <summary>
            /// The player pressed the control at <paramref name="controlPath"/>, e.g. "&lt;Keyboard&gt;/p": cancels
            /// on a canceling path, else binds the control and completes (see the top of this file).
            /// </summary>
            public void SelectControl(string controlPath)
            {
                if (!m_Waiting)
                    return;
                foreach (string cancelingPath in m_CancelingPaths)
                {
                    if (InputControlPath.Matches(controlPath, cancelingPath))
                    {
                        Cancel();
                        return;
                    }
                }

                InputControl control = InputControlPath.TryFindControl(controlPath);
                if (control == null || !InputControlLayout.IsCompatible(control.layout, expectedControlType))
                    return;

                Stop();
                m_Action.ApplyBindingOverride(m_BindingIndex, control.path);
                m_OnComplete?.Invoke(this);
            }

            /// <summary>Stops waiting without calling back.</summary>
            public void Dispose()
            {
                Stop();
                m_Disposed = true;
            }

            void Stop()
            {
                m_Waiting = false;
                if (current == this)
                    current = null;
            }
        }
    }
}
