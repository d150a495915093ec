/*
 * One family offer in the royal family-request screen, showing the family head, member count,
 * profession, the best level among members, and a button priced in favor points. Init must run
 * once to wire the accept button and subscribe to favor-point changes, late minute ticks and game
 * over; OnDestroy removes those three subscriptions. SetFamily fills in a real offer, while
 * SetOnRefresh shows the used placeholder instead. ValidateButton then chooses between the accept
 * button and an arrival countdown. It makes the button clickable only while enough favor points
 * are held and the game is not over.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Scripts.UI;

public class UIKingTaxFamilyChoiceItem : MonoBehaviour
{
    [Header("Context")]
    public GameObject usedObject;
    public GameObject familyObject;

    [Header("Family details")]
    public Button acceptButton;
    public TMP_Text arrivesInText;
    public TMP_Text acceptButtonText;
    public Image ownerPreview;
    public TMP_Text ownerText;
    public TMP_Text familyMembersAmountText;
    public Image professionImage;
    public TMP_Text professionLevelText;
    public UIOnHoverTooltip onHoverTooltip;
    private UIRequestFamilyWithFavor kingsReportScreen;
    private FamilyOption familyOption;
    
    public void Init(UIRequestFamilyWithFavor kingScreen)
    {
        kingsReportScreen = kingScreen;
        acceptButton.onClick.AddListener(OnAccept);
        RoyaltyManager.instance.OnFavorPointsChange.AddListener(ValidateButton);
        GameManager.instance.onLateMinuteTick.AddListener(OnMinuteTick);

        // This is checked before subscribing so that a screen opened after game over starts with
        // the button disabled; the event covers a game over that happens later.
        if (GameManager.instance.IsGameOver())
        {
            OnGameOver();
        }
        GameManager.instance.OnGameOverTriggered.AddListener(OnGameOver);
    }

    public NPCProfessionName GetOptionProfessionName()
    {
        // An option with no organization reports Undefined instead of reading its profession.
        if (familyOption.worldOrganization == null)
        {
            return NPCProfessionName.Undefined;
        }
        return familyOption.worldOrganization.baseOrganization.GetAssociatedProfession();
    }

    private void OnGameOver()
    {
        acceptButton.interactable = false;
    }

    void OnDestroy()
    {
        GameManager.instance.OnGameOverTriggered.RemoveListener(OnGameOver);
        RoyaltyManager.instance.OnFavorPointsChange.RemoveListener(ValidateButton);
        GameManager.instance.onLateMinuteTick.RemoveListener(OnMinuteTick);
    }

    void OnAccept()
    {
        kingsReportScreen.OnFamilyAccepted(this);
    }

    public void SetOnRefresh(FamilyOption option)
    {
        this.familyOption = option;
        
        usedObject.SetActive(true);
        familyObject.SetActive(false);
    }
    public void SetFamily(FamilyOption option)
    {
        this.familyOption = option;
        var org = option.worldOrganization;
        usedObject.SetActive(false);
        familyObject.SetActive(true);
        WorldNPC owner = org.GetHeadOfOrganization();
        ownerPreview.sprite = owner.baseNPC.GetPreviewSprite();
        ownerText.text = org.GetFamilyHeadFullName();
        familyMembersAmountText.text = org.GetMembers().Count.ToString();
        NPCProfessionName profName = org.baseOrganization.GetAssociatedProfession();
        professionImage.sprite = NPCManager.instance.GetProfessionIcon(profName);
        onHoverTooltip.SetProfessionName(profName);
        // Holds the highest level of the organization's profession among members who know it, and
        // stays 0 when none of them do.
        int maxLevel = 0;
        foreach (var member in org.GetMembers())
        {
            if (member.GetKnownProfessions().Contains(profName))
            {
                int lvl = member.professions[profName].GetProfessionLvl();
                if (maxLevel < lvl)
                {
                    maxLevel = lvl;
                }
            }
        }
        professionLevelText.text = $"{maxLevel}";

        int favorPoints = familyOption.price;
        acceptButtonText.text = $"{LocalizationManager.GetUIText("UI_request_label")}: {favorPoints} {LocalizationManager.GetUIText("UI_points_label")}";
        // Runs after the price label is written so that the button state matches the current favor
        // points.
        ValidateButton();
    }

    private void ValidateButton()
    {
        if(familyOption.worldOrganization != null)
        {
            // While the family is still waiting to spawn, the countdown replaces the button, but
            // the button's interactable state is still updated below.
            if (familyOption.isWaitingForSpawn)
            {
                SetArriveInText();
                arrivesInText.gameObject.SetActive(true);
                acceptButton.gameObject.SetActive(false);
            }
            else
            {
                arrivesInText.gameObject.SetActive(false);
                acceptButton.gameObject.SetActive(true);
            }
            
            int favorPoints = RoyaltyManager.instance.favorPoints;
            if (GameManager.instance.IsGameOver())
            {
                acceptButton.interactable = false;
            }
            else
            {
                acceptButton.interactable = favorPoints >= familyOption.price && (!GameManager.instance.IsGameOver() || GameManager.instance.GetGameOverTrigger() != GameOverTrigger.RoyalRelationship);
            }
        }
        else
        {
            // With no organization, both the countdown and the button are hidden.
            arrivesInText.gameObject.SetActive(false);
            acceptButton.gameObject.SetActive(false);
        }
    }

    private void SetArriveInText()
    {
        if (familyOption.isWaitingForSpawn)
        {
            if (GameManager.instance.IsGameOver())
            {
                arrivesInText.text = "";
            }
            else
            {
                // The remaining time is truncated to int, clamped at zero so late arrivals show
                // 0.00, and divided by 86400; a gap of 43200 gives 0.50. The en-US culture keeps a
                // dot as the decimal separator whatever the player's locale.
                float hours = Mathf.Max(0, (int)(familyOption.spawnTimestamp - GameManager.instance.GetWorldTime())) / 86400f;
                arrivesInText.text = $"{hours.ToString("F2", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"))} {LocalizationManager.GetUIText("UI_king_arrivingIn")}";
            }
        }
    }

    private void OnMinuteTick(uint minute, uint deltaMinute)
    {
        SetArriveInText();
    }
}
