/*
 * Slides a tab toggle down by up to 8 units while its page type is selected and back up when it is
 * not, animating the move frame by frame over 0.2 seconds. A click only forwards the tab's type to
 * the toggle group. HighlightItemOn and HighlightItemOff then set the target state through
 * SetAnimationState and lock or unlock the button. Update moves the progress value toward 1 or 0
 * while animating. When idle, it starts a new animation whenever the reached state differs from
 * the target.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIPopulationBookMainTypeToggle : MonoBehaviour
{
    public UIPopulationBookMainTypeToggleGroup toggleGroup;
    public Button button;

    public FamilyBookPageType type;

    public UIOnHoverTooltip onHoverTooltip;

    /// <summary>
    /// Seconds for a full slide. At 60 fps, deltaTime is about 0.0167, so each frame adds about
    /// 0.083 progress and a full slide takes about 12 frames.
    /// </summary>
    private float animationTime = 0.2f;
    public RectTransform toggleTransform;

    private bool animating = false;
    private UIBookDialogueFamilyTypeToggleAnimation currentAnimation;
    private UIBookDialogueFamilyTypeToggleAnimationState currentState;
    private UIBookDialogueFamilyTypeToggleAnimationState targetState;

    /// <summary>
    /// Progress runs from 0 (closed, y = 0) to 1 (open, y = -8). The y offset is always -8 times
    /// this value, so 0.5 gives y = -4.
    /// </summary>
    private float animationProggress;

    public void Awake()
    {
        button.onClick.AddListener(OnButtonClick);
        // Starts the tab at the closed position, which matches a progress of 0.
        toggleTransform.anchoredPosition = new Vector2(toggleTransform.anchoredPosition.x, 0);
        onHoverTooltip.SetFamilyBookPageType(type);
    }

    void OnButtonClick()
    {
        toggleGroup.SelectItem(type);
    }

    public void HighlightItemOn()
    {
        SetAnimationState(UIBookDialogueFamilyTypeToggleAnimationState.open);
        // The selected tab cannot be clicked again until another tab is chosen.
        button.interactable = false;
    }

    public void HighlightItemOff()
    {
        SetAnimationState(UIBookDialogueFamilyTypeToggleAnimationState.closed);
        button.interactable = true;
    }

    private void Update()
    {
        if (animating == true)
        {
            float animationStep = Time.deltaTime / animationTime;

            if (currentAnimation == UIBookDialogueFamilyTypeToggleAnimation.ClosedToOpen)
            {
                animationProggress += animationStep;

                //reach target?
                if (animationProggress > 1f)
                {
                    animationProggress = 1f;
                    animating = false;
                    currentState = UIBookDialogueFamilyTypeToggleAnimationState.open;
                }
                toggleTransform.anchoredPosition = new Vector2(toggleTransform.anchoredPosition.x, -8f * animationProggress);
            }
            else if (currentAnimation == UIBookDialogueFamilyTypeToggleAnimation.OpenToClosed)
            {
                animationProggress -= animationStep;

                //reach target?
                if (animationProggress < 0)
                {
                    animationProggress = 0;
                    animating = false;
                    currentState = UIBookDialogueFamilyTypeToggleAnimationState.closed;
                }
                toggleTransform.anchoredPosition = new Vector2(toggleTransform.anchoredPosition.x, -8f * animationProggress);
            }
        }
        else
        {
            //check if refresh needed 
            if (currentState != targetState)
            {
                if(currentState == UIBookDialogueFamilyTypeToggleAnimationState.closed) 
                {
                    currentAnimation = UIBookDialogueFamilyTypeToggleAnimation.ClosedToOpen;
                } else if(currentState == UIBookDialogueFamilyTypeToggleAnimationState.open)
                {
                    currentAnimation = UIBookDialogueFamilyTypeToggleAnimation.OpenToClosed;
                }
                animating = true;
            }
        }
    }

    public void SetAnimationState(UIBookDialogueFamilyTypeToggleAnimationState toState)
    {
        // Setting the same target twice does nothing.
        if(targetState != toState)
        {
            targetState = toState;
            // An animation in flight is reversed in place rather than restarted. currentState
            // still holds the old end state until the reversed run finishes and records the new
            // one.
            if (animating == true)
            {
                if (currentAnimation == UIBookDialogueFamilyTypeToggleAnimation.ClosedToOpen)
                {
                    if (targetState == UIBookDialogueFamilyTypeToggleAnimationState.closed)
                    {
                        currentAnimation = UIBookDialogueFamilyTypeToggleAnimation.OpenToClosed;
                    }
                }
                else if (currentAnimation == UIBookDialogueFamilyTypeToggleAnimation.OpenToClosed)
                {
                    if (targetState == UIBookDialogueFamilyTypeToggleAnimationState.open)
                    {
                        currentAnimation = UIBookDialogueFamilyTypeToggleAnimation.ClosedToOpen;
                    }
                }
            }
        }        
    }
}
