/*
 * One row in the population book's left-hand list. A row stands for a family, a work group or an
 * agent filter. The matching Set method fills the icon, label and flag and clears the other two
 * modes, so ItemSelected can tell which detail page to load. When the list highlights or
 * unhighlights a row, the row slides its wrapper horizontally. SetAnimationState only records a
 * target state. Update starts, moves, reverses and ends the slide frame by frame.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIPopulationBookNPCListItem : MonoBehaviour
{
    #region ANIMATAION
    /// <summary>
    /// A full slide takes 0.2 seconds, because each frame adds deltaTime / 0.2 to the progress.
    /// </summary>
    private float animationTime = 0.2f;
    /// <summary>
    /// Horizontal offset of the closed (unselected) row; the open row sits at x = 0.
    /// </summary>
    private float xposition = 20f;
    #endregion

    #region Public
    public UIPopulationBook bookDialogueDetail;
    public UIPopulationBookNPCList bookDialogueList;
    public RectTransform itemTransformWrapper;
    public Image FamilyListItemImage;
    public TMP_Text FamilyListItemText;
    public Button button;
    public Image flagImage;
    public Sprite peasantSprite;
    public Sprite artisanSprite;
    public Sprite nobleSprite;
    public Sprite clergySprite;
    public Sprite specialClergySprite;
    public Color specialClergyTextColor;
    public Color regimentInWarColor;
    #endregion

    public WorldOrganization worldOrganization;
    public WorkGroup activeWorkGroup;
    public AgentFilterDefinition activeFilter;
    public UITutorialElementGlow elementGlow;

    /// <summary>
    /// selected mirrors the list's highlight and makes repeated HighlightItemOn/Off calls no-ops;
    /// currentState is where the wrapper last came to rest, and targetState is where it should end
    /// up.
    /// </summary>
    private bool selected = false;
    private bool animating = false;
    private UIBookDialogueListItemAnimation currentAnimation;
    private UIBookDialogueListItemAnimationState currentState;
    private UIBookDialogueListItemAnimationState targetState;
    /// <summary>
    /// 0 means fully closed (x = 20) and 1 fully open (x = 0); at 0.5 the wrapper sits at x = 10.
    /// </summary>
    private float animationProggress = 0;

    void Awake()
    {
        button.onClick.AddListener(ItemSelected);
    }
    /// <summary>
    /// Refreshes only the label: the work group name if one is set, otherwise the organization
    /// name. Filter rows also fall through to the organization name.
    /// </summary>
    public void UpdateFamilyName()
    {
        if (activeWorkGroup != null)
        {
            FamilyListItemText.text = activeWorkGroup.GetDisplayName();
            return;
        }
        FamilyListItemText.text = worldOrganization.GetOrganizationName();
    }
    public void SetFamily(WorldOrganization worldOrganization)
    {
        // Families with an undefined profession get a null sprite instead of a profession icon.
        FamilyListItemImage.sprite = worldOrganization.GetFamilyProfession() != NPCProfessionName.Undefined ? NPCManager.instance.GetProfessionIcon(worldOrganization.GetFamilyProfession()) : null;
        FamilyListItemText.text = worldOrganization.GetOrganizationName();
        this.worldOrganization = worldOrganization;
        // Clearing the work group and filter makes ItemSelected take the family branch.
        activeWorkGroup = null;
        activeFilter = null;

        bool isArtisan = worldOrganization.IsArtisanFamilyBusiness();
        if (isArtisan)
        {
            flagImage.sprite = artisanSprite;
        }
        else
        {
            flagImage.sprite = peasantSprite;
        }
        FinalizeInit();
    }

    /// <summary>
    /// Work-group mode: the icon and label come from the group, and the filter is cleared. The flag
    /// sprite is only assigned here for clergy organizations: the Ministry group gets the special
    /// sprite and text colour, and other groups get the plain clergy sprite.
    /// </summary>
    public void SetWorkGroup(WorldOrganization WorldOrganization, WorkGroup workGroup)
    {
        FamilyListItemImage.sprite = workGroup.GetIcon();
        FamilyListItemText.text = workGroup.GetDisplayName();
        this.worldOrganization = WorldOrganization;
        this.activeWorkGroup = workGroup;
        activeFilter = null;

        if (WorldOrganization.IsClergyOrganization())
        {
            if (workGroup.GetWorkGroupName() == WorkGroupName.Ministry)
            {
                flagImage.sprite = specialClergySprite;
                FamilyListItemText.color = specialClergyTextColor;
            }
            else
            {
                flagImage.sprite = clergySprite;
            }
        }

        // Soldier groups get their war tint straight away.
        UpdateWarHighlight();

        FinalizeInit();
    }

    /// <summary>
    /// Applies only to Soldiers work groups: the flag is tinted regimentInWarColor while the group
    /// is at war and white otherwise. The flag colour of other rows is not touched.
    /// </summary>
    public void UpdateWarHighlight()
    {
        if (activeWorkGroup != null && activeWorkGroup.GetWorkGroupName() == WorkGroupName.Soldiers)
        {
            if (activeWorkGroup.IsInWar())
            {
                flagImage.color = regimentInWarColor;
            }else
            flagImage.color = Color.white;
        }
    }

    /// <summary>
    /// Filter mode: the icon, flag and localized label come from the filter definition. The work
    /// group is cleared so that ItemSelected takes the filter branch.
    /// </summary>
    public void SetAgentFilter(WorldOrganization worldOrganization, AgentFilterDefinition filterDefinition)
    {
        FamilyListItemImage.sprite = filterDefinition.icon;
        FamilyListItemText.text = LocalizationManager.GetDisplayName(filterDefinition.filterType);
        flagImage.sprite = filterDefinition.flagSprite;
        this.worldOrganization = worldOrganization;
        activeWorkGroup = null;
        activeFilter = filterDefinition;

        FinalizeInit();
    }

    /// <summary>
    /// Places the wrapper at the closed offset without animating, so a newly filled row starts
    /// unselected.
    /// </summary>
    void FinalizeInit()
    {
        itemTransformWrapper.anchoredPosition = new Vector2(xposition, 0f);
    }
    /// <summary>
    /// Confirm callback of the warning dialogue: it clears the modified-equipment flag and runs the
    /// selection again, which then takes the normal path.
    /// </summary>
    public void OnEquipmentModifiedErrorConfirmed()
    {
        bookDialogueDetail.prioritizedEquipmentWasModified = false;
        ItemSelected();
    }
    /// <summary>
    /// While the detail page holds unsaved equipment-priority changes, the selection is held back
    /// and a confirmation dialogue is shown instead. Otherwise the row marks itself selected in the
    /// list and loads the left page. The work group is checked first, then the filter, then the
    /// family, and the family case passes the organization's head as the NPC. The detail page's
    /// current subtype is kept.
    /// </summary>
    public void ItemSelected()
    {
        if(bookDialogueDetail.prioritizedEquipmentWasModified == true)
        {
            UIConfirmMessageDialogue dialogue = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ConfirmMessageDialogue, false) as UIConfirmMessageDialogue;
            dialogue.InitWithID("UIFamilyDetail_EquipmentIsModifiedError1", "UIFamilyDetail_EquipmentIsModifiedError2", null, () => OnEquipmentModifiedErrorConfirmed(), null, false);
            dialogue.Open();
        }else
        {
            bookDialogueList.SelectItem(this);
            if (activeWorkGroup != null)
            {
                bookDialogueDetail.LoadLeftPageData(worldOrganization, null, activeWorkGroup, null, bookDialogueDetail.selectedSubType);
            }
            else if (activeFilter != null)
            {
                bookDialogueDetail.LoadLeftPageData(worldOrganization, null, null, activeFilter, bookDialogueDetail.selectedSubType);
            }else if(worldOrganization != null)
            {
                bookDialogueDetail.LoadLeftPageData(worldOrganization, worldOrganization.GetHeadOfOrganization(), null, null, bookDialogueDetail.selectedSubType);
            }
        }
    }

    /// <summary>
    /// Called through the list. Disabling the button stops a selected row from being clicked again,
    /// and the slide to the open position starts on a later Update.
    /// </summary>
    public void HighlightItemOn()
    {
        if (!selected)
        {
            selected = true;
            button.interactable = false;
            SetAnimationState(UIBookDialogueListItemAnimationState.open);
        }
    }
    public void HighlightItemOff()
    {
        if (selected)
        {
            selected = false;
            button.interactable = true;
            SetAnimationState(UIBookDialogueListItemAnimationState.closed);
        }
    }
    /// <summary>
    /// Unlike HighlightItemOff, this resets the state and position at once and starts no slide; the
    /// wrapper ends at the closed offset in the same frame.
    /// </summary>
    public void HighlightItemOffImmediate()
    {
        if (selected)
        {
            selected = false;
            button.interactable = true;
            animationProggress = 0f;
            animating = false;
            currentState = UIBookDialogueListItemAnimationState.closed;
            targetState = UIBookDialogueListItemAnimationState.closed;
            itemTransformWrapper.anchoredPosition = new Vector2(xposition, 0f);
        }

    }

    /// <summary>
    /// While animating, the progress moves toward 1 (opening) or 0 (closing) and is clamped there.
    /// At the clamp, currentState takes the end state and animating stops. At 60 fps each frame
    /// adds about 0.083, so a full slide takes about 12 frames. When idle and the target differs,
    /// the direction is chosen from currentState and the slide begins on the next frame.
    /// </summary>
    private void Update()
    {
        if (animating)
        {
            float incrementValue = Time.deltaTime / animationTime;
            switch (currentAnimation)
            {
                case UIBookDialogueListItemAnimation.ClosedToOpen:
                    animationProggress += incrementValue;
                    if (animationProggress > 1f)
                    {
                        animationProggress = 1f;
                        animating = false;
                        currentState = UIBookDialogueListItemAnimationState.open;
                    }
                    // Position is xposition * (1 - progress): closed at 20, open at 0.
                    itemTransformWrapper.anchoredPosition = new Vector2(xposition * (1f - animationProggress), 0f);
                    break;
                case UIBookDialogueListItemAnimation.OpenToClosed:
                    animationProggress -= incrementValue;
                    if (animationProggress < 0f)
                    {
                        animationProggress = 0f;
                        animating = false;
                        currentState = UIBookDialogueListItemAnimationState.closed;
                    }
                    itemTransformWrapper.anchoredPosition = new Vector2(xposition * (1f - animationProggress), 0f);
                    break;
            }
        }
        else
        {
            if (currentState != targetState)
            {
                switch (currentState)
                {
                    case UIBookDialogueListItemAnimationState.closed:
                        currentAnimation = UIBookDialogueListItemAnimation.ClosedToOpen;
                        break;
                    case UIBookDialogueListItemAnimationState.open:
                        currentAnimation = UIBookDialogueListItemAnimation.OpenToClosed;
                        break;
                }
                animating = true;
            }
        }

    }

    /// <summary>
    /// Only records a new target. If a slide is running toward the opposite state, its direction is
    /// flipped, so the wrapper reverses from its current progress instead of jumping. Setting the
    /// current target again does nothing.
    /// </summary>
    public void SetAnimationState(UIBookDialogueListItemAnimationState toState)
    {
        if (targetState != toState)//New target
        {
            targetState = toState;
            if (animating)
            {
                switch (currentAnimation)
                {
                    case UIBookDialogueListItemAnimation.ClosedToOpen:
                        if (targetState == UIBookDialogueListItemAnimationState.closed)
                        {
                            currentAnimation = UIBookDialogueListItemAnimation.OpenToClosed;
                        }
                        break;
                    case UIBookDialogueListItemAnimation.OpenToClosed:
                        if (targetState == UIBookDialogueListItemAnimationState.open)
                        {
                            currentAnimation = UIBookDialogueListItemAnimation.ClosedToOpen;
                        }
                        break;
                }
            }
        }
    }
}
