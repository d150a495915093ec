/*
 * Animates a sprite selection highlight that grows from nothing to targetSize when opened and
 * shrinks back when closed. HighlightOn and HighlightOff only set a target state. Update starts an
 * animation whenever the current state differs from the target, then steps a 0 to 1 scale at
 * transitionSpeed per second and writes targetSize times that scale into the sprite size. If the
 * target flips mid-animation, SetAnimationState reverses the running animation so the scale turns
 * around where it is. When a close finishes, the object is destroyed or deactivated, as chosen in
 * HighlightOn.
 */
using UnityEngine;

public class SelectionHighlight : MonoBehaviour {
    [SerializeField] SpriteRenderer spriteRenderer;
    [SerializeField] Vector2 targetSize = new Vector2(1,1);

    /// <summary>
    /// Scale units per second, so a full open or close takes about 0.1 seconds.
    /// </summary>
    float transitionSpeed = 10f;
    SelectionHighlightAnimationState currentState;
    SelectionHighlightAnimationState targetState;
    SelectionHighlightAnimation currentAnimation;

    bool animating;
    float currentScale;

    bool destroyOnAnimationEnd;
    
    public void Start() {
        spriteRenderer.sortingOrder = 0;
        spriteRenderer.sortingLayerName = "UI";
    }
    public void SetOffset(Vector2 offset) {
        transform.localPosition = new Vector3(offset.x, offset.y, transform.localPosition.z);
    }
    /// <summary>
    /// Each axis is raised to at least 1, so (0.5, 3) becomes (1, 3); values of 1 or more pass
    /// through unchanged.
    /// </summary>
    public void SetTargetSize(Vector2 targetSize) {
        float targetWidth = 1f;
        if(targetSize.x >= 1f) {
            targetWidth = targetSize.x;
        }
        float targetHeight = 1f;
        if (targetSize.y >= 1f) {
            targetHeight = targetSize.y;
        }
        this.targetSize = new Vector2(targetWidth, targetHeight);
    }
    public bool IsHighlighted() {
        return this.targetState == SelectionHighlightAnimationState.open;
    }
    public void HighlightOn(bool destroyOnAnimationEnd = false) {
        this.destroyOnAnimationEnd = destroyOnAnimationEnd;
        // Zeroed so the highlight does not show at full size before Update applies the first
        // animated frame.
        spriteRenderer.size = new Vector2(0f, 0f);
        SetAnimationState(SelectionHighlightAnimationState.open);
    }
    public void HighlightOff() {
        SetAnimationState(SelectionHighlightAnimationState.closed);
    }

    private void Update() {
        if (animating) {
            // With transitionSpeed 10 and a 0.016 second frame, the scale moves by 0.16 per frame.
            float amount = Time.deltaTime * transitionSpeed;
            switch (currentAnimation) {
                case SelectionHighlightAnimation.ClosedToOpen:
                    currentScale += amount;
                    // Clamped at 1, which also ends the animation and records the open state.
                    if (currentScale > 1f) {
                        currentScale = 1f;
                        animating = false;
                        currentState = SelectionHighlightAnimationState.open;
                    }
                    spriteRenderer.size = targetSize * currentScale;
                    break;
                case SelectionHighlightAnimation.OpenToClosed:
                    currentScale -= amount;
                    // Once the scale drops below zero, the object is destroyed or deactivated
                    // according to the flag stored by HighlightOn.
                    if (currentScale < 0f) {
                        if (destroyOnAnimationEnd) {
                            Destroy(this.gameObject);
                        } else {
                            this.gameObject.SetActive(false);
                        }
                    }
                    spriteRenderer.size = targetSize * currentScale;
                    break;
            }
        } else {
            // While idle, a mismatch between current and target state starts the animation leading
            // away from the current state.
            if(currentState != targetState) {
                //Determine Animation
                switch (currentState) {
                    case SelectionHighlightAnimationState.closed:
                        currentAnimation = SelectionHighlightAnimation.ClosedToOpen;
                        break;
                    case SelectionHighlightAnimationState.open:
                        currentAnimation = SelectionHighlightAnimation.OpenToClosed;
                        break;
                }

                animating = true;
            }
        }
    }

    private void SetAnimationState(SelectionHighlightAnimationState toState) {
        // Repeated requests for the same target are ignored.
        if (targetState != toState) {
            targetState = toState;
            if (targetState == SelectionHighlightAnimationState.open) {
                // Activated here because an inactive object gets no Update calls and so could
                // never start opening.
                gameObject.SetActive(true);
            }

            // A reversal only switches direction and keeps currentScale, so the size continues
            // from its present value.
            if (animating) {
                //Check if reversing the current animation
                switch (currentAnimation) {
                    case SelectionHighlightAnimation.ClosedToOpen:
                        if (targetState == SelectionHighlightAnimationState.closed) {
                            currentAnimation = SelectionHighlightAnimation.OpenToClosed;
                        }
                        break;
                    case SelectionHighlightAnimation.OpenToClosed:
                        if (targetState == SelectionHighlightAnimationState.open) {
                            currentAnimation = SelectionHighlightAnimation.ClosedToOpen;
                        }
                        break;
                }
            }
        }
    }
}
