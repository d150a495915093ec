/*
 * Animates a scroll-shaped dialogue through three states: hidden (scaled to zero and rotated),
 * closed (full size but rolled up) and open (middle stretched to scrollOpenHeight with the bottom
 * piece moved down to match). Render puts the pieces in the hidden pose and asks for open.
 * SetState picks one animation step toward the target, Update advances that step each frame and,
 * once idle, chains the next step until currentState matches targetState. Shrinking from closed to
 * hidden destroys the whole game object. Open and close sounds play as the matching steps start.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIScrollDialogue : MonoBehaviour {
    public float timeToOpen = 0.6f;
    public float timeToClose = 0.3f;
    public float timeToRotate = 0.2f;
    public RectTransform middleTransform;
    public RectTransform bottomTransform;
    public RectTransform scrollRectTransform;
    public float scrollOpenHeight = 330f;
    public UnityEvent onScrollDialogueReopening;

    /// <summary>
    /// Hidden pose: rotated -90 degrees, with the middle 4 units high and the bottom piece at y
    /// -64.
    /// </summary>
    private float startingAngle = -90f;
    private float midMinHeight = 4f;
    private float bottomMinY = -64f;

    private UIScrollAnimationState currentState;
    private UIScrollAnimationState targetState;

    private UIScrollAnimation currentAnimation;
    private bool animating;

    public void Render() {
        // Set Scroll to initial state
        this.middleTransform.sizeDelta = new Vector2(this.middleTransform.sizeDelta.x, this.midMinHeight);
        this.bottomTransform.anchoredPosition = new Vector2(0, this.bottomMinY);
        this.scrollRectTransform.localScale = new Vector3(0f, 0f, 1);
        this.scrollRectTransform.eulerAngles = new Vector3(0f, 0f, this.startingAngle);
        this.currentState = UIScrollAnimationState.hidden;

        this.SetState(UIScrollAnimationState.open);
    }

    public void SetOpenHeight(float openHeight) {
        this.scrollOpenHeight = openHeight;
    }

    private void Update() {
        if (animating) {
            // Per-frame increments: the scale step is a fraction of full size, while the open and
            // close steps are heights. At 60 fps with timeToOpen 0.6 and height 330, for example,
            // the middle grows by 330 / 36 ≈ 9.17 per frame.
            float scaledTimeToRotate = Time.deltaTime / timeToRotate;
            float scaledTimeToOpen = Time.deltaTime / timeToOpen * scrollOpenHeight;
            float scaledTimeToClose = Time.deltaTime / timeToClose * scrollOpenHeight;

            switch (currentAnimation) {
                case UIScrollAnimation.HiddenToClosed:
                    this.scrollRectTransform.localScale = new Vector3(this.scrollRectTransform.localScale.x + scaledTimeToRotate,
                        this.scrollRectTransform.localScale.y + scaledTimeToRotate, 1);
                    // The angle follows the scale one step ahead; at scale 0.5 it is (1 - 0.5 -
                    // step) × -90, roughly -45 degrees, and it is capped at 0 so it never turns
                    // past upright.
                    float currentAngle = (1 - (this.scrollRectTransform.localScale.x + scaledTimeToRotate)) * this.startingAngle;
                    if (currentAngle > 0f) {
                        currentAngle = 0f;
                    }
                    this.scrollRectTransform.eulerAngles = new Vector3(0, 0, currentAngle);
                    if (this.scrollRectTransform.localScale.x >= 1) {
                        this.scrollRectTransform.localScale = new Vector3(1, 1, 1);
                        this.scrollRectTransform.eulerAngles = new Vector3(0, 0, 0);
                        this.StopAnimating();
                        this.currentState = UIScrollAnimationState.closed;
                    }
                    break;
                case UIScrollAnimation.ClosedToOpen:
                    this.middleTransform.sizeDelta = new Vector2(this.middleTransform.sizeDelta.x, this.middleTransform.sizeDelta.y + scaledTimeToOpen);
                    // The bottom piece moves down by as much as the middle grows, so it stays on
                    // the middle's lower edge.
                    this.bottomTransform.anchoredPosition = new Vector2(0, this.bottomTransform.transform.localPosition.y - scaledTimeToOpen);
                    if (this.middleTransform.rect.height >= scrollOpenHeight) {
                        this.middleTransform.sizeDelta = new Vector2(this.middleTransform.sizeDelta.x, scrollOpenHeight);
                        // The final bottom position is -64 + 4 - 330 = -390 at the default height,
                        // matching the middle's full growth.
                        this.bottomTransform.anchoredPosition = new Vector2(0, this.bottomMinY + this.midMinHeight - scrollOpenHeight);
                        this.StopAnimating();
                        this.currentState = UIScrollAnimationState.open;
                    }
                    break;
                case UIScrollAnimation.OpenToClosed:
                    this.middleTransform.sizeDelta = new Vector2(this.middleTransform.sizeDelta.x, this.middleTransform.sizeDelta.y - scaledTimeToClose);
                    this.bottomTransform.anchoredPosition = new Vector2(0, this.bottomTransform.transform.localPosition.y + scaledTimeToClose);
                    if (this.middleTransform.rect.height <= this.midMinHeight) {
                        this.middleTransform.sizeDelta = new Vector2(this.middleTransform.sizeDelta.x, this.midMinHeight);
                        this.bottomTransform.anchoredPosition = new Vector2(0, this.bottomMinY);
                        this.StopAnimating();
                        this.currentState = UIScrollAnimationState.closed;
                    }
                    break;
                case UIScrollAnimation.ClosedToHidden:
                    this.scrollRectTransform.localScale = new Vector3(this.scrollRectTransform.localScale.x - scaledTimeToRotate,
                        this.scrollRectTransform.localScale.y - scaledTimeToRotate, 1);

                    // The angle mirrors the opening formula, so the scroll turns back toward -90
                    // as it shrinks.
                    this.scrollRectTransform.eulerAngles = new Vector3(0, 0, (1 - (this.scrollRectTransform.localScale.x + scaledTimeToRotate)) * this.startingAngle);

                    // No state is recorded, because destroying the object ends the dialogue.
                    if (this.scrollRectTransform.localScale.x <= 0) {
                        Destroy(this.gameObject);
                    }
                    break;
            }
        } else {
            // Once a step finishes, the next one is chained; after Render, for example, hidden
            // goes to closed and then to open.
            if (currentState != targetState) {
                this.SetState(targetState);
            }
        }
    }

    /// <summary>
    /// Picks the single next step toward toState from currentState. A hidden target on an open
    /// scroll first rolls it closed, and Update continues on to hidden afterwards.
    /// </summary>
    public void SetState(UIScrollAnimationState toState) {
        targetState = toState;
        switch (targetState) {
            case UIScrollAnimationState.hidden:
                // currentState stays closed during ClosedToOpen, so this condition also catches a
                // scroll that is partly open and rolls it back before hiding.
                if (this.currentState == UIScrollAnimationState.open || (this.currentState == UIScrollAnimationState.closed
                    && this.currentAnimation == UIScrollAnimation.ClosedToOpen)) {
                    this.SwitchAnimation(UIScrollAnimation.OpenToClosed);
                } else {
                    this.SwitchAnimation(UIScrollAnimation.ClosedToHidden);
                }
                break;
            case UIScrollAnimationState.closed:
                if (this.currentState == UIScrollAnimationState.hidden) {
                    this.SwitchAnimation(UIScrollAnimation.HiddenToClosed);
                } else {
                    this.SwitchAnimation(UIScrollAnimation.OpenToClosed);
                }
                break;
            case UIScrollAnimationState.open:
                if (this.currentState == UIScrollAnimationState.hidden) {
                    this.SwitchAnimation(UIScrollAnimation.HiddenToClosed);
                } else {
                    this.SwitchAnimation(UIScrollAnimation.ClosedToOpen);
                }
                break;
        }
    }

    private void StopAnimating() {
        this.animating = false;
        this.currentAnimation = UIScrollAnimation.None;
    }

    /// <summary>
    /// Starting a step always sets animating, so Update takes over on the next frame whatever was
    /// playing before.
    /// </summary>
    private void SwitchAnimation(UIScrollAnimation targetAnimation) {
        this.animating = true;
        this.currentAnimation = targetAnimation;

        if (targetAnimation == UIScrollAnimation.OpenToClosed) {
            SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.UI_ScrollClose, null, 0.0001f, -1, true, true, false, 0f, false, 1f);
        } else if (targetAnimation == UIScrollAnimation.HiddenToClosed) {
            SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.UI_ScrollOpen, null, 0.0001f, -1, true, true, false, 0f, false, 1f);
        }
    }
}
