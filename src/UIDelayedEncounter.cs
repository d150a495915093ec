/*
 * Shows a postponed encounter in a HUD list, either a public hearing raised by a presenter or a
 * family arrival, with an hourglass that follows the time left before it expires. The SetItem
 * overload that was called decides the mode. A non-null worldOrganization takes precedence in both
 * clicks and Update. A click opens the family dialogue and removes the item, or presents the
 * hearing again. Update removes a family item once its organization is no longer active.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDelayedEncounter : MonoBehaviour
{
    public Image icon;
    public Image hourglass;
    public Sprite[] hourglassSprites;

    public Button button;

    public PublicHearingEncounter encounter; // public hearing encounter
    public ActiveNPC presenter;

    public UIOnHoverTooltip onHoverTooltip;

    public WorldOrganization worldOrganization; // encounter wich is worldOrganization (familly arrival)

    public void Awake()
    {
        this.button.onClick.AddListener(this.OnButtonClicked);
    }

    public void SetItem(ActiveNPC presenter, PublicHearingEncounter encounter)
    {
        this.icon.sprite = encounter.publicHearingEncounterDefinition.uiIcon;
        this.encounter = encounter;
        this.presenter = presenter;
        this.worldOrganization = null;

        this.onHoverTooltip.SetPublicHearingEncounterDefinition(encounter.publicHearingEncounterDefinition);
        this.onHoverTooltip.SetWorldOrganization(null);
    }

    /// <summary>
    /// Leaves encounter and presenter unchanged; clicks and Update check worldOrganization first,
    /// so those fields are ignored while it is set.
    /// </summary>
    public void SetItem(WorldOrganization organization)
    {
        this.worldOrganization = organization;

        this.onHoverTooltip.SetPublicHearingEncounterDefinition(null);
        this.onHoverTooltip.SetWorldOrganization(organization);
        this.icon.sprite = NPCManager.instance.GetProfessionIcon(organization.familyProfession);
    }

    public void OnButtonClicked()
    {
        if(this.worldOrganization != null)
        {
            UIAcceptNewFamily instance = UIManager.instance.InstantiateUIDialogue(UIDialogueName.AcceptNewFamily) as UIAcceptNewFamily;
            instance.Init(this.worldOrganization, false, null);
            instance.Open();

            UIManager.instance.RemoveDelayedEncounterItem(this.worldOrganization);
        }
        else
        {
            if (this.encounter != null && this.presenter != null)
            {
                PublicHearingManager.instance.PresentPreviousPublicHearingIssue(this.presenter, this.encounter);
            }
        }
    }

    private void Update()
    {
        float timeRatio;
        if (this.worldOrganization == null)
        {
            timeRatio = PublicHearingManager.instance.GetPercentageToEncounterExpiration();
        }
        else
        {
            if(this.worldOrganization.activeOrganization == null)
            {
                // The organization no longer has an active counterpart, so the item removes itself
                // before it reads a timer.
                UIManager.instance.RemoveDelayedEncounterItem(this.worldOrganization);
                return;
            }

            timeRatio = this.worldOrganization.activeOrganization.GetPercentageToEncounterExpiration();
        }


        // A ratio of exactly 1 would index one past the end of the array, so the last sprite is
        // used directly.
        if(timeRatio == 1.0f)
        {
            this.hourglass.sprite = this.hourglassSprites[this.hourglassSprites.Length - 1];
            return;
        }

        // Dividing the ratio by each sprite's share picks the frame: with 4 sprites, 0.6 / 0.25 =
        // 2.4 gives index 2.
        this.hourglass.sprite = this.hourglassSprites[(int)(timeRatio / (1f / this.hourglassSprites.Length))];
    }
}
