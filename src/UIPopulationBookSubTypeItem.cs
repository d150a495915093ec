/*
 * One subtype tab of the population book's right-hand page. Clicking an unselected tab asks the
 * book to load that subtype for the selected NPC. Highlight changes slide the tab horizontally,
 * using the same target-state and frame-by-frame progress scheme as the list rows. Here the closed
 * offset is -10, so a closed tab sits 10 units left and slides right to 0 when opened.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPopulationBookSubTypeItem : MonoBehaviour
{
    #region ANIMATAION
    /// <summary>
    /// A full slide takes 0.2 seconds; each frame adds deltaTime / 0.2 to the progress.
    /// </summary>
    private float animationTime = 0.2f;
    /// <summary>
    /// Closed offset: x = -10 at progress 0, x = 0 at progress 1.
    /// </summary>
    private float xposition = -10f;
    #endregion

    public UIPopulationBookSubTypeType type;
    public UIPopulationBook bookDialogueDetail;
    public RectTransform itemTransformWrapper;
    public Button button;

    private bool selected = false;
    private bool animating = false;
    private UIBookDialogueListItemAnimation currentAnimation;
    private UIBookDialogueListItemAnimationState currentState;
    private UIBookDialogueListItemAnimationState targetState;
    private float animationProggress = 0;

    void Awake()
    {
        button.onClick.AddListener(ItemSelected);
    }

    /// <summary>
    /// A tab that is already selected ignores clicks, so its page is not reloaded.
    /// </summary>
    public void ItemSelected()
    {
        if (!selected){
            // The book decides which tab becomes highlighted; this only passes the tab type and
            // the book's current NPC.
            bookDialogueDetail.LoadRightPageData(type, bookDialogueDetail.selectedNPC);
        }
    }

    public void HighlightItemOn()
    {
        if (!selected)
        {
            selected = true;
            // Disabling the Button component stops the selected tab from taking clicks until
            // HighlightItemOff or the immediate variant turns it back on.
            button.enabled = false;
            SetAnimationState(UIBookDialogueListItemAnimationState.open);
        }
    }
    public void HighlightItemOff()
    {
        if (selected)
        {
            selected = false;
            button.enabled = true;
            SetAnimationState(UIBookDialogueListItemAnimationState.closed);
        }
    }
    /// <summary>
    /// This sets enabled, like HighlightItemOff, so a button disabled by HighlightItemOn is enabled
    /// again after this runs.
    /// </summary>
    public void HighlightItemOffImmediate()
    {
        // Resets the state and position in the same call, with no slide; the tab ends at x = -10.
        if (selected)
        {
            selected = false;
            button.enabled = true;
            animationProggress = 0f;
            animating = false;
            currentState = UIBookDialogueListItemAnimationState.closed;
            targetState = UIBookDialogueListItemAnimationState.closed;
            itemTransformWrapper.anchoredPosition = new Vector2(xposition, 0f);
        }

    }

    /// <summary>
    /// While animating, the progress moves toward 1 or 0 and is clamped there. At the clamp,
    /// currentState takes the end state and animating stops. When idle and the target differs from
    /// the resting state, the direction is chosen from currentState and the slide starts on the
    /// next frame. Example: progress 0.5 places the tab at x = -5.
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
                    itemTransformWrapper.anchoredPosition = new Vector2(xposition * (1f - animationProggress),0f);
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
        }else
        {
            if(currentState != targetState)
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
    /// Records a new target. If a slide is running the other way, its direction is flipped so the
    /// tab reverses from its current progress; repeating the current target does nothing.
    /// </summary>
    public void SetAnimationState(UIBookDialogueListItemAnimationState toState)
    {
        if(targetState != toState)//New target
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
