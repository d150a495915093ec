using UnityEngine;

public class UIPopulationBookMainTypeToggleGroup : MonoBehaviour {
	public RectTransform toggleGroupRectTransform;
	
	/// <summary>
	/// Length of one full slide in seconds. Update divides Time.deltaTime by it, so progress runs
	/// from 0 to 1 in 0.3 s.
	/// </summary>
	float animationTime = 0.3f;

	public UIPopulationBook populationBook;
	public UIPopulationBookNPCList familyList;

	public UIPopulationBookMainTypeToggle peasantFamiliesToggle;
	public UIPopulationBookMainTypeToggle artisanFamiliesToggle;

    public UIPopulationBookMainTypeToggle nobleFamiliesToggle;
	public UIPopulationBookMainTypeToggle clergyToggle;
	public UIPopulationBookMainTypeToggle demesneToggle;

    /// <summary>
    /// currentState is the settled position and targetState the requested one. When nothing is
    /// animating, Update starts a slide whenever the two differ.
    /// </summary>
    FamilyTypeToggleGroupAnimationState currentState;
    FamilyTypeToggleGroupAnimationState targetState;
    FamilyTypeToggleGroupAnimation currentAnimation;

    public UIPopulationBookMainTypeToggle highlightedItem;
    
    bool animating;
    /// <summary>
    /// 0 means fully closed and 1 fully open. Reversing mid-slide keeps this value, so the group
    /// turns back from where it is.
    /// </summary>
    float animationProggress;

    /// <summary>
    /// Callback for the confirm dialogue opened by SelectItem. Clearing the flag first lets the
    /// repeated SelectItem call get past the equipment check and switch to the requested type.
    /// </summary>
    public void OnEquipmentModifiedErrorConfirmed(FamilyBookPageType type) {
        populationBook.prioritizedEquipmentWasModified = false;
        SelectItem(type); // Auto select the new type
    }

    /// <summary>
    /// Does nothing when the requested type is already highlighted. While the book reports modified
    /// prioritized equipment, it opens a confirm dialogue instead and returns, so the highlight and
    /// the list stay as they are until the player confirms.
    /// </summary>
    public void SelectItem(FamilyBookPageType type) {
        if(highlightedItem == null || highlightedItem.type != type) {
            if(populationBook.prioritizedEquipmentWasModified) {
                UIConfirmMessageDialogue dialogue = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ConfirmMessageDialogue, false) as UIConfirmMessageDialogue;
                dialogue.InitWithID(
                    "UIFamilyDetail_EquipmentIsModifiedError1",
                    "UIFamilyDetail_EquipmentIsModifiedError2",
                    null,
                    () => this.OnEquipmentModifiedErrorConfirmed(type),
                    null,
                    false);

                dialogue.Open();
                return;
            }

            // Cancel current highlighted item
            if(highlightedItem != null) 
                highlightedItem.HighlightItemOff();

            // Find toggle to highlight
            switch (type) {
                case FamilyBookPageType.Peasant:
                    highlightedItem = peasantFamiliesToggle;
                    break;
                case FamilyBookPageType.Artisan:
                    highlightedItem = artisanFamiliesToggle;
                    break;
                case FamilyBookPageType.Noble:
                    highlightedItem = this.nobleFamiliesToggle;
                    break;
                case FamilyBookPageType.Clergy:
                    highlightedItem = clergyToggle;
                    break;
                case FamilyBookPageType.Demesne:
                    highlightedItem = demesneToggle;
                    break;
            }

            //Highlight Item
            highlightedItem.HighlightItemOn();
            // Passing true makes the list pick its first entry and load that entry's data into the
            // book's left page.
            familyList.SetActiveType(type, true);
        }
    }

    public void Init() {
    }
    
    /// <summary>
    /// Both states are forced to closed and progress to 0 so that the open request below counts as
    /// a change. The next Update then starts ClosedToOpen from the start of the slide.
    /// </summary>
    public void Open() {
        toggleGroupRectTransform.anchoredPosition = new Vector2(toggleGroupRectTransform.anchoredPosition.x, 20);
        currentState = FamilyTypeToggleGroupAnimationState.closed;
        targetState = FamilyTypeToggleGroupAnimationState.closed;
        currentAnimation = FamilyTypeToggleGroupAnimation.None;
        animating = false;
        animationProggress = 0;
        // Activating the object lets Update run. The closing slide deactivates it again.
        gameObject.SetActive(true);
        SetAnimationState(FamilyTypeToggleGroupAnimationState.open);
    }

    void Update() {
        if(animating) {
            float delta = Time.deltaTime / animationTime;
            switch (currentAnimation) {
                case FamilyTypeToggleGroupAnimation.ClosedToOpen:
                    animationProggress+=delta;
                    // y = 25 - progress*36, so y is 25 at progress 0 and heads toward -11 at
                    // progress 1. At progress 0.5 it is 7.
                    toggleGroupRectTransform.anchoredPosition = new Vector2(toggleGroupRectTransform.anchoredPosition.x, 25-animationProggress*36);

                    if(animationProggress > 1) {
                        animationProggress = 1;
                        animating = false;
                        currentState = FamilyTypeToggleGroupAnimationState.open;
                    }
                    break;
                
                case FamilyTypeToggleGroupAnimation.OpenToClosed:
                    animationProggress-=delta;
                    toggleGroupRectTransform.anchoredPosition = new Vector2(toggleGroupRectTransform.anchoredPosition.x, 25-animationProggress*36);
                    if(animationProggress < 0) {
                        animationProggress = 0;
                        animating = false;
                        // Deactivating stops Update, so nothing more happens until Open runs
                        // again.
                        this.gameObject.SetActive(false);
                    }
                    break;

            }
        } else {
            // Picks the direction from the settled state. The slide itself moves from the
            // following frame on.
            if(currentState != targetState) {
                switch (currentState) {
                    case FamilyTypeToggleGroupAnimationState.closed:
                        currentAnimation = FamilyTypeToggleGroupAnimation.ClosedToOpen;
                        break;
                    case FamilyTypeToggleGroupAnimationState.open:
                        currentAnimation = FamilyTypeToggleGroupAnimation.OpenToClosed;
                        break;
                }
                animating = true;
            }
        }
    }

    /// <summary>
    /// When idle, this only records the target and Update picks it up. During a slide it flips the
    /// direction if the new target opposes it. For example, a close request at progress 0.4
    /// reverses from 0.4 and reaches 0 in 0.12 s.
    /// </summary>
    public void SetAnimationState(FamilyTypeToggleGroupAnimationState toState) {
        if(targetState != toState) {
            targetState = toState;
            if(animating) {
                switch (currentAnimation) {
                    case FamilyTypeToggleGroupAnimation.ClosedToOpen:
                        if(targetState == FamilyTypeToggleGroupAnimationState.closed) {
                            currentAnimation = FamilyTypeToggleGroupAnimation.OpenToClosed;
                        }
                        break;
                    case FamilyTypeToggleGroupAnimation.OpenToClosed:
                        if(targetState == FamilyTypeToggleGroupAnimationState.open) {
                            currentAnimation = FamilyTypeToggleGroupAnimation.ClosedToOpen;
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Undefined means no toggle has been highlighted yet.
    /// </summary>
    public FamilyBookPageType GetHighlightedItemType() {
        if(highlightedItem != null) {
            return highlightedItem.type;
        } else {
            return FamilyBookPageType.Undefined;
        }
    }
}
