using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the issue an NPC presents at a public hearing and lets the player grant it, turn it
/// down, or (when the encounter allows it) put it off. Each answer goes to PublicHearingManager,
/// which also lifts the pause that presenting the issue started.
/// </summary>
public class UICityHallEncounterDialogue : MonoBehaviour, IUIDialogue
{
    public UIDeskScreen UIDeskScreenScript;

    public TMP_Text encounterNameLabel;
    public TMP_Text presenterNameLabel;
    public TMP_Text speechLabel;
    public TMP_Text pretextLabel;
    public TMP_Text noteLabel;
    public Image presenterPreview;
    public Image encounterIcon;

    public Button resolveButton;
    public Button neglectButton;
    public Button delayButton;

    private ActiveNPC presenter;
    private PublicHearingEncounter encounter;
    private bool answered;

    #region IUIDialogue
    public GameObject GetParentGameObject()
    {
        return gameObject;
    }

    public bool IsCached()
    {
        return UIDeskScreenScript.isCached;
    }

    public void InitForCache()
    {
    }

    public UIDialogueName GetName()
    {
        return UIDialogueName.CityHallEncounter;
    }
    #endregion

    /// <summary>
    /// The encounter's context data must already be generated; granting is offered only when the
    /// definition says it can be granted now.
    /// </summary>
    public void Init(ActiveNPC presenter, PublicHearingEncounter encounter)
    {
        this.presenter = presenter;
        this.encounter = encounter;
        answered = false;

        PublicHearingEncounterDefinition definition = encounter.publicHearingEncounterDefinition;
        encounterNameLabel.text = LocalizationManager.GetDisplayName(definition.encounterName);
        presenterNameLabel.text = presenter.baseNPC.GetFullName();
        speechLabel.text = LocalizationManager.GetEncounterSpeech(definition.encounterName);
        pretextLabel.text = definition.ObtainEncounterPretext(encounter.publicHearingEncounterContextData);
        bool hasNote = !string.IsNullOrEmpty(definition.encounterNoteLocale);
        noteLabel.gameObject.SetActive(hasNote);
        if (hasNote)
        {
            noteLabel.text = LocalizationManager.GetUIText(definition.encounterNoteLocale);
        }
        presenterPreview.sprite = presenter.baseNPC.GetPreviewSprite();
        encounterIcon.sprite = definition.uiIcon;

        resolveButton.interactable = definition.CanResolveEncounter(presenter, encounter.activeOrganization, encounter.publicHearingEncounterContextData);
        delayButton.gameObject.SetActive(definition.canBeDelayed);

        resolveButton.onClick.RemoveAllListeners();
        neglectButton.onClick.RemoveAllListeners();
        delayButton.onClick.RemoveAllListeners();
        resolveButton.onClick.AddListener(OnResolveClick);
        neglectButton.onClick.AddListener(OnNeglectClick);
        delayButton.onClick.AddListener(OnDelayClick);
    }

    public void Open()
    {
        UIDeskScreenScript.Render();
    }

    /// <summary>
    /// An unanswered issue is put off when it can be; otherwise the dialogue stays open unless
    /// forced, and a forced close turns the issue down.
    /// </summary>
    public bool Close(bool forceClose)
    {
        if (!answered)
        {
            if (encounter.publicHearingEncounterDefinition.canBeDelayed)
            {
                Answer(() => PublicHearingManager.instance.DelayEncounter(presenter, encounter));
            }
            else if (forceClose)
            {
                Answer(() => PublicHearingManager.instance.NeglectEncounter(presenter, encounter));
            }
            else
            {
                return false;
            }
        }
        UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);
        return true;
    }

    public void OnResolveClick()
    {
        Answer(() => PublicHearingManager.instance.ResolveEncounter(presenter, encounter));
        UIManager.instance.CloseUIDialogue(this);
    }

    public void OnNeglectClick()
    {
        Answer(() => PublicHearingManager.instance.NeglectEncounter(presenter, encounter));
        UIManager.instance.CloseUIDialogue(this);
    }

    public void OnDelayClick()
    {
        Answer(() => PublicHearingManager.instance.DelayEncounter(presenter, encounter));
        UIManager.instance.CloseUIDialogue(this);
    }

    /// <summary>
    /// Each issue is answered once, whichever way the dialogue is left.
    /// </summary>
    private void Answer(System.Action answer)
    {
        if (answered)
        {
            return;
        }
        answered = true;
        answer();
    }
}
