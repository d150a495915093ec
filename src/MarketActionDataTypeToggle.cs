/*
 * A list entry for one market action data type. Clicking it asks the sell tab to show that type,
 * and selecting it slides its content from an x offset of -10 to 0 over 0.2 seconds.
 * HighlightItemOn and HighlightItemOff set the selection and a target state. Update moves progress
 * toward that target each frame, picking a direction when idle, and SetAnimationState reverses a
 * running slide. HighlightItemOffImmediate snaps back to closed without animating. A coloured dot
 * reflects the warehouse market action.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MarketActionDataTypeToggle : MonoBehaviour
{
    /// <summary>
    /// Decides which right-page subtype this entry requests and which tooltip it shows.
    /// </summary>
    public MarketActionDataType type;
    public UIWarehouseSellTab financesBook;
    public RectTransform itemTransformWrapper;
    public Button button;
    public Image dotIndicator;

    public UIOnHoverTooltip onHoverTooltip;

    private bool selected = false;

    /// <summary>
    /// Seconds for a full transition; Update divides deltaTime by it, so at 60 fps each frame adds
    /// about 0.083 and the slide takes about 12 frames.
    /// </summary>
    private float animationTime = 0.2f;
    /// <summary>
    /// Closed-state x offset; position is xposition * (1 - progress), which gives -10 at progress 0
    /// and 0 at progress 1.
    /// </summary>
    private float xposition = -10.0f;
    private bool animating = false;
    private UIBookDialogueListItemAnimation currentAnimation;
    private UIBookDialogueListItemAnimationState currentState = UIBookDialogueListItemAnimationState.closed;
    private UIBookDialogueListItemAnimationState targetState = UIBookDialogueListItemAnimationState.closed;
    /// <summary>
    /// 0 means fully closed and 1 fully open; it is clamped at both ends and kept across direction
    /// changes, so a reversal starts from wherever the slide is.
    /// </summary>
    private float animationProggress = 0.0f;

    private void Awake()
    {
        // Clicks go through ItemSelected, which ignores them while this entry is selected.
        button.onClick.AddListener(ItemSelected);
        onHoverTooltip.SetMarketActionDataType(type);
    }

    public void SetActiveIndicator(WarehouseMarketAction mode)
    {
        // The dot is hidden for Ignore; otherwise red means Buy and green means Sell.
        dotIndicator.gameObject.SetActive(mode != WarehouseMarketAction.Ignore);

        switch (mode)
        {
            case WarehouseMarketAction.Ignore:
                break;
            case WarehouseMarketAction.Buy:
                dotIndicator.color = Color.red;
                break;
            case WarehouseMarketAction.Sell:
                dotIndicator.color = Color.green;
                break;
            default:
                break;
        }
    }

    public void ItemSelected()
    {
        if (!selected)
        {
            // Only requests the page change; the selection state is changed by HighlightItemOn and
            // HighlightItemOff, not here.
            financesBook.SetRightPageSubType(type);
        }
    }

    public void HighlightItemOn()
    {
        if (selected == false)
        {
            selected = true;
            // Disabling the button while selected stops repeated clicks on the open entry.
            button.enabled = false;
            // Only sets the target; Update starts the slide once it sees currentState differ from
            // targetState.
            SetAnimationState(UIBookDialogueListItemAnimationState.open);
        }
    }

    public void HighlightItemOff()
    {
        if (selected == true)
        {
            selected = false;
            button.enabled = true;
            SetAnimationState(UIBookDialogueListItemAnimationState.closed);
        }
    }

    public void HighlightItemOffImmediate()
    {
        if (selected == true)
        {
            selected = false;
            // This path restores enabled, so a button disabled by
            // HighlightItemOn can be clicked again.
            button.enabled = true;
            animationProggress = 0.0f;
            animating = false;
            currentState = UIBookDialogueListItemAnimationState.closed;
            targetState = UIBookDialogueListItemAnimationState.closed;
            // Snaps straight to the closed offset; currentAnimation is left as it is, because
            // animating is false and Update picks a fresh direction on the next state change.
            itemTransformWrapper.anchoredPosition = new Vector2(xposition, 0.0f);
        }
    }

    private void Update()
    {
        if (animating)
        {
            float timeChange = Time.deltaTime / animationTime;

            switch (currentAnimation)
            {
                // currentState stays closed until progress passes 1, so an opening that is
                // interrupted is still recorded as closed.
                case UIBookDialogueListItemAnimation.ClosedToOpen:
                    animationProggress += timeChange;
                    if (animationProggress > 1.0f)
                    {
                        animationProggress = 1.0f;
                        animating = false;
                        currentState = UIBookDialogueListItemAnimationState.open;
                    }
                    itemTransformWrapper.anchoredPosition = new Vector2(xposition * (1.0f - animationProggress), 0.0f);
                    break;
                case UIBookDialogueListItemAnimation.OpenToClosed:
                    animationProggress -= timeChange;
                    if (animationProggress < 0.0f)
                    {
                        animationProggress = 0.0f;
                        animating = false;
                        currentState = UIBookDialogueListItemAnimationState.closed;
                    }
                    itemTransformWrapper.anchoredPosition = new Vector2(xposition * (1.0f - animationProggress), 0.0f);
                    break;
                default:
                    break;
            }
        }
        else
        {
            // When idle and the target differs, the direction comes from the current end state;
            // movement starts on the next frame.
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
                    default:
                        break;
                }

                animating = true;
            }
        }
    }

    public void SetAnimationState(UIBookDialogueListItemAnimationState toState)
    {
        if(targetState!=toState)
        {
            targetState = toState;
            // While a slide runs, flipping currentAnimation reverses it in place without resetting
            // progress; for example, reversing at 0.6 slides back to 0 in about 0.12 seconds. When
            // idle, only the target changes here and Update starts the slide.
            if (animating == true)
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
                    default:
                        break;
                }
            }
        }
        

    }
}
