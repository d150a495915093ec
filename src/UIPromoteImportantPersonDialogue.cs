/*
 * Lets the player pick a regiment for an NPC being promoted to an important person. Init keeps
 * only the ruling organization's work groups that can be changed in the UI and can take this NPC,
 * and lists them in the dropdown. It then wires OK and Cancel to the caller's callbacks, followed
 * by closing the dialogue. On OK the chosen work group goes to the confirm callback.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIPromoteImportantPersonDialogue : MonoBehaviour, IUIDialogue
{
    public delegate void WorkGroupCallback(WorkGroup workGroup);

    public UIDeskScreen UIDeskScreenScript;
    public Button okButton;
    public Button cancelButton;

    public GameObject messageLabelObject;
    public GameObject dropdownObject;
    public TMP_Dropdown dropdown;
    public GameObject noFreeRegimentLabelObject;

    [Header("Text fields")]
    public TMP_Text messageLabel;
    public TMP_Text defaultInformationLabel;
    public TMP_Text fullInformationLabel;

    /// <summary>
    /// Index-aligned with the dropdown options, so dropdown.value picks the work group directly.
    /// </summary>
    private List<WorkGroup> regimentOptions;

    private WorkGroupCallback messageConfirmedCallback;
    private UnityAction messagecancelCallback;

    public GameObject GetParentGameObject()
    {
        return base.gameObject;
    }

    public bool IsCached()
    {
        return UIDeskScreenScript.isCached;
    }

    public void InitForCache()
    {
    }

    public bool Init(WorkGroupCallback messageConfirmed, UnityAction messageCanceled, WorldNPC npc, ImportantPersonType importantPersonType)
    {
        // This listener is added before the closing listener, so on OK the confirm callback runs
        // before the dialogue closes.
        if (messageConfirmed != null)
        {
            messageConfirmedCallback = messageConfirmed;
            okButton.onClick.AddListener(OnConfirm);
        }
        if (messageCanceled != null)
        {
            messagecancelCallback = messageCanceled;
            // Clears the stored callback before calling it, so the close that follows does not run
            // it a second time.
            cancelButton.onClick.AddListener(delegate
            {
                messagecancelCallback = null;
                messageCanceled();
            });
        }
        messageLabel.text = LocalizationManager.GetUIText("UI_PromoteToGeneralMain");
        fullInformationLabel.text = LocalizationManager.GetUIText("UI_AllRegimentsGeneralAssigned");
        // Only the general type gets a prompt. Any other type shows an empty information line.
        if (importantPersonType == ImportantPersonType.General)
        {
            defaultInformationLabel.text = LocalizationManager.GetUIText("UI_SelectGeneralRegimentPrompt");
        }
        else
        {
            defaultInformationLabel.text = "";
        }
        List<IAgentFilter> list = PlayerManager.instance.GetActiveRulingOrganization().worldOrganization.CreateAgentFilterListWithDisplayOrder();
        regimentOptions = new List<WorkGroup>();
        foreach (IAgentFilter item in list)
        {
            // The list mixes filter kinds. Only work groups are offered, in the organization's
            // display order.
            if (item.GetAgentFilterType() == AgentFilterType.WorkGroup)
            {
                WorkGroup workGroup = item as WorkGroup;
                if (workGroup.CanBeUIModified() && ImportantPersonManager.instance.CanBeAssignedImportantPerson(npc, importantPersonType, workGroup))
                {
                    regimentOptions.Add(workGroup);
                }
            }
        }
        // With no candidate the prompt and dropdown are hidden, the no-regiment label is shown and
        // OK is disabled, leaving only Cancel.
        if (regimentOptions.Count == 0)
        {
            messageLabelObject.gameObject.SetActive(value: false);
            dropdownObject.gameObject.SetActive(value: false);
            noFreeRegimentLabelObject.gameObject.SetActive(value: true);
            okButton.interactable = false;
        }
        else
        {
            messageLabelObject.gameObject.SetActive(value: true);
            dropdownObject.gameObject.SetActive(value: true);
            noFreeRegimentLabelObject.gameObject.SetActive(value: false);
            List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
            foreach (WorkGroup regimentOption in regimentOptions)
            {
                options.Add(new TMP_Dropdown.OptionData(regimentOption.GetDisplayName()));
            }
            dropdown.options = options;
            // Selects the first regiment without firing the dropdown's change event.
            dropdown.SetValueWithoutNotify(0);
        }
        okButton.onClick.AddListener(delegate
        {
            UIManager.instance.CloseUIDialogue(this, false);
        });
        cancelButton.onClick.AddListener(delegate
        {
            UIManager.instance.CloseUIDialogue(this, false);
        });
        return true;
    }

    /// <summary>
    /// The bounds check covers an empty list: value 0 is not below a count of 0, so nothing is
    /// confirmed.
    /// </summary>
    public void OnConfirm()
    {
        if (messageConfirmedCallback != null && dropdown.value < regimentOptions.Count)
        {
            messagecancelCallback = null;
            messageConfirmedCallback(regimentOptions[dropdown.value]);
        }
    }

    public void Open()
    {
        UIDeskScreenScript.Render();
    }

    /// <summary>
    /// The cancel callback is invoked on every close except one that follows a confirmed OK.
    /// </summary>
    public bool Close(bool forceClose)
    {
        // Listeners are removed so a later Init on this object starts without handlers from this
        // run.
        okButton.onClick.RemoveAllListeners();
        cancelButton.onClick.RemoveAllListeners();
        UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);
        messagecancelCallback?.Invoke();
        return true;
    }

    public UIDialogueName GetName()
    {
        return UIDialogueName.PromoteGeneral;
    }
}
