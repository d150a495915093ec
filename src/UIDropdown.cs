/*
 * Animates a dropdown panel that grows and shrinks in height below a toggle. The toggle's value
 * sets a target state, and Update then changes the panel's height by transitionSpeed per second
 * until it reaches maxY when opening or minY when closing. While the panel is open, an overlay
 * button is shown, and clicking it turns the toggle off. Initialize must be called first to hook
 * up the toggle and set the collapsed height.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDropdown : MonoBehaviour {
    public RectTransform toggleRectTransform;
    public Toggle dropdownToggle;
    public Button inputOverlay;
    public RectTransform rectTransform;
    public float minY;
    public float maxY = 100f;

    /// <summary>
    /// currentState is the state the last animation finished in, and targetState is what the toggle
    /// last asked for; they differ while an animation is waiting or running.
    /// </summary>
    private DropdownState currentState;
    private DropdownState targetState;

    private DropdownAnimation currentAnimation;
    private bool animating;
    /// <summary>
    /// Height change per second, shared by every dropdown because it is static. At 60 fps, for
    /// example, the height moves by 1500 / 60 = 25 each frame.
    /// </summary>
    public static float transitionSpeed = 1500f;

    public void Initialize() {
        dropdownToggle.onValueChanged.AddListener(this.DropdownToggleOnValueChanged);
        rectTransform.sizeDelta = new Vector2(toggleRectTransform.sizeDelta.x, minY);
    }

    private void DropdownToggleOnValueChanged(bool isOn) {
        if (isOn) {
            this.inputOverlay.gameObject.SetActive(true);
            // Turning the toggle off calls this handler again with false, which starts the close.
            this.inputOverlay.onClick.AddListener(() => {
                this.dropdownToggle.isOn = false;
            });
            // The panel has to be active for its Update to run the opening animation.
            this.gameObject.SetActive(true);
            this.SetAnimationState(DropdownState.open);
        } else {
            // Removing the listener on close keeps the next open from adding a second handler to
            // the overlay.
            this.inputOverlay.onClick.RemoveAllListeners();
            this.inputOverlay.gameObject.SetActive(false);
            this.SetAnimationState(DropdownState.closed);
        }
    }

    private void Update() {
        // Position is copied every frame, even while idle, so the panel follows the toggle
        // wherever the layout moves it.
        rectTransform.position = toggleRectTransform.position; //parent layout misbehaves unless they are siblings, so align with the toggle manually
        if (animating) {
            float scaledTransitionSpeed = Time.deltaTime * transitionSpeed;
            switch (currentAnimation) {
                case DropdownAnimation.ClosedToOpen:
                    this.rectTransform.sizeDelta = new Vector2(this.rectTransform.sizeDelta.x, this.rectTransform.sizeDelta.y + scaledTransitionSpeed);
                    // An overshoot is clamped to maxY, and the open state is recorded only when
                    // the animation ends.
                    if (this.rectTransform.sizeDelta.y > this.maxY) {
                        this.rectTransform.sizeDelta = new Vector2(this.rectTransform.sizeDelta.x, this.maxY);
                        this.animating = false;
                        this.currentState = DropdownState.open;
                    }
                    break;
                case DropdownAnimation.OpenToClosed:
                    this.rectTransform.sizeDelta = new Vector2(this.rectTransform.sizeDelta.x, this.rectTransform.sizeDelta.y - scaledTransitionSpeed);
                    if (this.rectTransform.sizeDelta.y < this.minY) {
                        this.rectTransform.sizeDelta = new Vector2(this.rectTransform.sizeDelta.x, this.minY);
                        this.animating = false;
                        // Deactivating the panel stops its Update until the toggle opens it again.
                        this.gameObject.SetActive(false);
                        this.dropdownToggle.isOn = false;
                        this.currentState = DropdownState.closed;
                    }
                    break;
            }
        } else {
            // When idle with a pending target, the direction is chosen from the current state and
            // playback starts on the next frame.
            if (this.currentState != this.targetState) {
                switch (this.currentState) {
                    case DropdownState.closed:
                        this.currentAnimation = DropdownAnimation.ClosedToOpen;
                        break;
                    case DropdownState.open:
                        this.currentAnimation = DropdownAnimation.OpenToClosed;
                        break;
                    default:
                        break;
                }
                this.animating = true;
            }
        }
    }

    /// <summary>
    /// Only the target is recorded here. A running animation is reversed in place from its current
    /// height; otherwise, Update starts one on its next idle frame.
    /// </summary>
    private void SetAnimationState(DropdownState toState) {
        if (this.targetState != toState) {
            this.targetState = toState;
            if (this.animating) {
                switch (currentAnimation) {
                    case DropdownAnimation.ClosedToOpen:
                        if (this.targetState == DropdownState.closed) {
                            this.currentAnimation = DropdownAnimation.OpenToClosed;
                        }
                        break;
                    case DropdownAnimation.OpenToClosed:
                        if (this.targetState == DropdownState.open) {
                            this.currentAnimation = DropdownAnimation.ClosedToOpen;
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
