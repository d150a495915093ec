#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Layouts;
using System;
using System.Collections.Generic;
using TMPro;

public class UIMainMenuRebindActionItem : MonoBehaviour
{
    [System.Serializable]
    public class UpdateBindingUIEvent : UnityEvent<UIMainMenuRebindActionItem, string, string, string> { }
    [System.Serializable]
    public class InteractiveRebindEvent : UnityEvent<UIMainMenuRebindActionItem, InputActionRebindingExtensions.RebindingOperation> { }

    private InputAction m_Action;
    [SerializeField]
    private string m_BindingId;
    [SerializeField]
    private InputBinding.DisplayStringOptions m_DisplayStringOptions;
    [Tooltip("Text label that will receive the name of the action. Optional. Set to None to have the " +
        "rebind UI not show a label for the action.")]
    [SerializeField]
    private TMP_Text m_ActionLabel;
    [Tooltip("Text label that will receive the current, formatted binding string.")]
    [SerializeField]
    private TMP_Text m_BindingText;
    [Tooltip("Optional UI that will be shown while a rebind is in progress.")]
    [SerializeField]
    private GameObject m_RebindOverlay;
    [Tooltip("Optional text label that will be updated with prompt for user input.")]
    [SerializeField]
    private TMP_Text m_RebindText;
    [Tooltip("Event that is triggered when the way the binding is display should be updated. This allows displaying " +
        "bindings in custom ways, e.g. using images instead of text.")]
    [SerializeField]
    private UpdateBindingUIEvent m_UpdateBindingUIEvent;
    [Tooltip("Event that is triggered when an interactive rebind is being initiated. This can be used, for example, " +
        "to implement custom UI behavior while a rebind is in progress. It can also be used to further " +
        "customize the rebind.")]
    [SerializeField]
    private InteractiveRebindEvent m_RebindStartEvent;
    [Tooltip("Event that is triggered when an interactive rebind is complete or has been aborted.")]
    [SerializeField]
    private InteractiveRebindEvent m_RebindStopEvent;

    private InputActionRebindingExtensions.RebindingOperation m_RebindOperation;

    static List<UIMainMenuRebindActionItem> s_RebindActionUIs;

    public void Awake()
    {
        m_RebindOverlay = UIManager.instance.rebindOverlay.gameObject;
        m_RebindText = UIManager.instance.rebindOverlay.rebindText;
    }

    public string bindingId
    {
        get => m_BindingId;
        set
        {
            m_BindingId = value;
            UpdateBindingDisplay();
        }
    }
    public bool ResolveActionAndBinding(out InputAction action, out int bindingIndex)
    {
        bindingIndex = -1;

        action = m_Action;
        if (action == null)
            return false;

        if (string.IsNullOrEmpty(m_BindingId))
            return false;

        // Look up binding index.
        var bindingId = new Guid(m_BindingId);
        bindingIndex = action.bindings.IndexOf(x => x.id == bindingId);
        if (bindingIndex == -1)
        {
            Debug.LogError($"Cannot find binding with ID '{bindingId}' on '{action}'", this);
            return false;
        }

        return true;
    }
    public void UpdateBindingDisplay()
    {
        var displayString = string.Empty;
        string deviceLayoutName = null;
        string controlPath = null;

        // Get display string from action.
        var action = m_Action;
        if (action != null)
        {
            int bindingIndex = action.bindings.IndexOf(x => x.id.ToString() == m_BindingId);
            if (bindingIndex != -1)
                displayString = action.GetBindingDisplayString(bindingIndex, out deviceLayoutName, out controlPath);
        }

        // Set on label (if any).
        if (m_BindingText != null)
            m_BindingText.text = displayString;

        // Give listeners a chance to configure UI in response.
        m_UpdateBindingUIEvent?.Invoke(this, displayString, deviceLayoutName, controlPath);
    }
    public void ResetToDefault()
    {
        if (!ResolveActionAndBinding(out var action, out var bindingIndex))
            return;

        // If the binding is a composite, we need to reset
        // all part bindings.
        if (action.bindings[bindingIndex].isComposite)
        {
            for (var i = bindingIndex + 1;
                 i < action.bindings.Count && action.bindings[i].isPartOfComposite;
                 ++i)
            {
                action.RemoveBindingOverride(i);
            }
        }
        else
        {
            action.RemoveBindingOverride(bindingIndex);
        }

        UpdateBindingDisplay();
    }

    public void StartInteractiveRebind()
    {
        if (!ResolveActionAndBinding(out var action, out var bindingIndex))
            return;

        // If the binding is a composite, we need to rebind each part in turn.
        if (action.bindings[bindingIndex].isComposite)
        {
            var firstPartIndex = bindingIndex + 1;
            if (firstPartIndex < action.bindings.Count && action.bindings[firstPartIndex].isPartOfComposite)
                PerformInteractiveRebind(action, firstPartIndex, allCompositeParts: true);
        }
        else
        {
            PerformInteractiveRebind(action, bindingIndex);
        }
    }

    private void RebindOperationCleanUp()
    {
        m_RebindOperation?.Dispose();
        m_RebindOperation = null;
    }

    private void PerformInteractiveRebind(InputAction action, int bindingIndex, bool allCompositeParts = false)
    {
        m_RebindOperation?.Cancel(); // Will null out m_RebindOperation.
        var oldBindingPath = action.bindings[bindingIndex].overridePath;

        m_RebindOperation = action.PerformInteractiveRebinding(bindingIndex)
                .OnCancel(operation =>
                {
                    m_RebindStopEvent?.Invoke(this, operation);
                    m_RebindOverlay?.SetActive(false);
                    UpdateBindingDisplay();
                    RebindOperationCleanUp();
                })
                .OnComplete(operation =>
                {
                    if (IsDuplicateBinding(action.bindings[bindingIndex]))
                    {
                        UIManager.instance.rebindOverlay.TriggerConflict(delegate { OnConfirm(action, bindingIndex, allCompositeParts, operation); }, delegate { if (oldBindingPath == null) action.RemoveBindingOverride(bindingIndex); else action.ApplyBindingOverride(bindingIndex, oldBindingPath); PerformInteractiveRebind(action, bindingIndex, allCompositeParts); });
                        return;
                    }

                    OnRebindCompletedSuccessfully(action, bindingIndex, allCompositeParts, operation);
                }).WithCancelingThrough("<Keyboard>/escape");

        string ActionRebindMessage = "";

        if (action.bindings[bindingIndex].isPartOfComposite)
        {
            ControlTypeName nameEnum = Utils.ConvertBindingNameToEnum(action.bindings[bindingIndex].name);
            string localizedControlPartName = LocalizationManager.GetDisplayName(nameEnum);
            ActionRebindMessage = LocalizationManager.GetUIText("MainMenu_binding") + " " + localizedControlPartName + "\n";
        }

        // Configure UI.
        if (m_RebindOverlay != null)
        {
            m_RebindOverlay.SetActive(true);
        }
        if (m_RebindText != null)
        {
            string text;
            if (!string.IsNullOrEmpty(m_RebindOperation.expectedControlType))
            {
                ControlTypeName controlTypeName = Utils.ConvertExpectedControlTypeToEnum(m_RebindOperation.expectedControlType);
                string localizedControlTypeName = LocalizationManager.GetDisplayName(controlTypeName);
                text = ActionRebindMessage + LocalizationManager.GetUIText("MainMenu_waitingForInput").Replace("[INPUTNAME]", localizedControlTypeName);

            }
            else
            {
                text = ActionRebindMessage + LocalizationManager.GetUIText("MainMenu_waitingForInput").Replace("[INPUTNAME]", "");
            }
            m_RebindText.text = text;
        }

        // Give listeners a chance to act on the rebind starting.
        m_RebindStartEvent?.Invoke(this, m_RebindOperation);

        m_RebindOperation.Start();
    }

    bool IsDuplicateBinding(InputBinding currentBinding)
    {
        foreach (InputBinding binding in m_Action.actionMap.bindings)
        {
            if (currentBinding == binding && currentBinding.path == binding.path)
            {
                continue;
            }

            if (currentBinding.effectivePath == binding.effectivePath)
            {
                return true;
            }
        }

        return false;
    }
    void OnConfirm(InputAction action, int bindingIndex, bool allCompositeParts, InputActionRebindingExtensions.RebindingOperation operation)
    {
        RemoveBindingsWithMatchingPath(action.bindings[bindingIndex]);
        OnRebindCompletedSuccessfully(action, bindingIndex, allCompositeParts, operation);
    }
    void RemoveBindingsWithMatchingPath(InputBinding currentBinding)
    {
        List<(string, System.Guid)> idListRemove = new List<(string, Guid)>();

        for (int i = 0; i < m_Action.actionMap.bindings.Count; i++)
        {
            InputBinding binding = m_Action.actionMap.bindings[i];
            if (currentBinding == binding && currentBinding.path == binding.path)
            {
                continue;
            }

            if (currentBinding.effectivePath == binding.effectivePath)
            {
                binding.overridePath = "";
                idListRemove.Add((binding.action, binding.id));
            }
        }

        foreach ((string, Guid) actionIndexPair in idListRemove)
        {
            InputAction existingAction = m_Action.actionMap.FindAction(actionIndexPair.Item1);
            int existingActionIndex = existingAction.bindings.IndexOf(x => x.id == actionIndexPair.Item2);
            existingAction.ApplyBindingOverride(existingActionIndex, "");
        }
    }
    void OnCancel(InputAction action, int bindingIndex, bool allCompositeParts, InputActionRebindingExtensions.RebindingOperation operation, string oldBindingPath)
    {
        action.ApplyBindingOverride(bindingIndex, oldBindingPath);

        OnRebindCompletedFailure(operation);
    }

    void OnRebindCompletedBase(InputActionRebindingExtensions.RebindingOperation operation)
    {
        if (m_RebindOverlay != null)
            m_RebindOverlay.SetActive(false);
        m_RebindStopEvent?.Invoke(this, operation);
        UpdateBindingDisplay();
        RebindOperationCleanUp();
    }
    void OnRebindCompletedSuccessfully(InputAction action, int bindingIndex, bool allCompositeParts, InputActionRebindingExtensions.RebindingOperation operation)
    {
        OnRebindCompletedBase(operation);
        // If there's more composite parts we should bind, initiate a rebind
        // for the next part.
        if (allCompositeParts)
        {
            var nextBindingIndex = bindingIndex + 1;
            if (nextBindingIndex < action.bindings.Count && action.bindings[nextBindingIndex].isPartOfComposite)
                PerformInteractiveRebind(action, nextBindingIndex, true);
        }
    }

    void OnRebindCompletedFailure(InputActionRebindingExtensions.RebindingOperation operation)
    {
        OnRebindCompletedBase(operation);
    }

    protected void OnEnable()
    {
        if (s_RebindActionUIs == null)
        {
            s_RebindActionUIs = new List<UIMainMenuRebindActionItem>();
        }
        s_RebindActionUIs.Add(this);
        if (s_RebindActionUIs.Count == 1)
        {
            InputSystem.onActionChange += OnActionChange;
        }
    }
    protected void OnDisable()
    {
        m_RebindOperation?.Dispose();
        m_RebindOperation = null;

        s_RebindActionUIs.Remove(this);
        if (s_RebindActionUIs.Count == 0)
        {
            s_RebindActionUIs = null;
            InputSystem.onActionChange -= OnActionChange;
        }
    }
    private static void OnActionChange(object obj, InputActionChange change)
    {
        if (change != InputActionChange.BoundControlsChanged)
            return;

        var action = obj as InputAction;
        var actionMap = action?.actionMap ?? obj as InputActionMap;
        var actionAsset = actionMap?.asset ?? obj as InputActionAsset;

        for (var i = 0; i < s_RebindActionUIs.Count; ++i)
        {
            var component = s_RebindActionUIs[i];
            var referencedAction = component.GetAction();
            if (referencedAction == null)
                continue;

            if (referencedAction == action ||
                referencedAction.actionMap == actionMap ||
                referencedAction.actionMap?.asset == actionAsset)
                component.UpdateBindingDisplay();
        }
    }

    public void SetActionText(string text)
    {
        m_ActionLabel.text = text;
    }

    public void SetAction(InputAction inputAction, int bindingIndex)
    {
        m_Action = inputAction;
        bindingId = inputAction.bindings[bindingIndex].id.ToString();
    }

    public InputAction GetAction()
    {
        return m_Action;
    }
}
