/*
 * Animates a dialogue's viewport by scaling it from zero up to a fitted size on open and back down
 * on close, and fits that size so the dialogue stays within 95% of the screen height. Dialogues
 * call Render to show and open it and SetAnimationState(Closed) to close it. Update recomputes the
 * fitted scale and advances the animation every frame. At the end of a close it hides the object
 * if isCached is set and destroys it otherwise. onDialogueOpen fires each time an opening reaches
 * its target.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIDeskScreen : MonoBehaviour
{
    public RectTransform viewportRectTransform;

    public float transitionSpeed = 0.25f;
    public UnityEvent onDialogueOpen;

    public bool isOverMainMenu;


    UIDeskScreenAnimationState targetState;
    UIDeskScreenAnimation currentAnimation;
    private bool animating = false;
    public bool sortingOrderBonus = false;

    private float currentScale;
    private float targetScale = 1f;

    public bool isCached;

    /// <summary>
    /// Read once here: a dialogue over the main menu gets its own override-sorting Canvas on the UI
    /// layer at order 5, or 6 with sortingOrderBonus, plus a GraphicRaycaster so its controls
    /// receive clicks on that canvas.
    /// </summary>
    public void Awake()
    {
        if (isOverMainMenu)
        {
            var canvas = gameObject.AddComponent<Canvas>();
            canvas.overrideSorting = true;
            canvas.sortingLayerName = "UI";
            canvas.sortingOrder = 5 + (sortingOrderBonus ? 1 : 0);
            gameObject.AddComponent<GraphicRaycaster>();
        }

    }

    /// <summary>
    /// Starts from zero scale so the opening grows from nothing; cached dialogues move to the last
    /// sibling so they draw above siblings opened earlier.
    /// </summary>
    public void Render()
    {
        gameObject.SetActive(true);

        viewportRectTransform.localScale = new Vector3(0, 0, 0);

        if (isCached)
        {
            transform.SetAsLastSibling();
        }

        SetAnimationState(UIDeskScreenAnimationState.Open);
    }

    private void Update()
    {


        // Worked example: a Screen.height of 1000 gives a 950 limit. A sizeDelta.y of 800 at UI
        // scale 1.5 is 1200, so diff is 250 and targetScale is 1 - 250/1200 ≈ 0.79, which scales
        // the dialogue down to exactly 950.
        float screenHeight = 0.95f * Screen.height;
        float dialogueHeight = viewportRectTransform.sizeDelta.y * UIManager.instance.GetUIScale();
        if (dialogueHeight > screenHeight)
        {
            var diff = dialogueHeight - screenHeight;
            targetScale = 1f - (diff / dialogueHeight);
        }
        else
        {
            targetScale = 1f;
        }

        if (animating)
        {
            // Scale moves 1/transitionSpeed per second: with 0.25, a 1/60 s frame adds about
            // 0.067, so opening to full size takes about a quarter of a second.
            var change = Time.deltaTime / transitionSpeed;
            switch (currentAnimation)
            {
                case UIDeskScreenAnimation.ClosedToOpen:
                    currentScale += change;
                    if (currentScale >= targetScale)
                    {
                        currentScale = targetScale;
                        animating = false;
                        onDialogueOpen.Invoke();
                    }
                    viewportRectTransform.localScale = new Vector3(currentScale, currentScale, currentScale);
                    break;
                case UIDeskScreenAnimation.OpenToClosed:
                    currentScale -= change;
                    // At zero scale a cached dialogue is only deactivated, which keeps the content
                    // it built, while any other dialogue is destroyed.
                    if (currentScale <= 0f)
                    {
                        if (isCached)
                        {
                            gameObject.SetActive(false);
                        }
                        else
                        {
                            Destroy(gameObject);
                        }
                    }
                    viewportRectTransform.localScale = new Vector3(currentScale, currentScale, currentScale);
                    break;
                default:
                    break;
            }
        }
        else
        {
            // When no animation runs, the scale follows targetScale directly, so a resize or UI
            // scale change refits the dialogue on the next frame.
            currentScale = targetScale;
            viewportRectTransform.localScale = new Vector3(currentScale, currentScale, currentScale);
        }

    }


    public void SetTargetSize(Vector2 targetSize)
    {
        viewportRectTransform.sizeDelta = targetSize;
    }

    /// <summary>
    /// Asking for the current state again is ignored, so a second Closed call neither restarts the
    /// animation nor replays the sound.
    /// </summary>
    public void SetAnimationState(UIDeskScreenAnimationState toState)
    {
        if (targetState != toState)
        {
            targetState = toState;
            animating = true;
            switch (targetState)
            {
                case UIDeskScreenAnimationState.Open:
                    currentAnimation = UIDeskScreenAnimation.ClosedToOpen;
                    SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.UI_ScrollClose, null, 0.0001f);
                    break;
                case UIDeskScreenAnimationState.Closed:
                    currentAnimation = UIDeskScreenAnimation.OpenToClosed;
                    SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.UI_ScrollOpen, null, 0.0001f);
                    break;
                default:
                    break;
            }
        }
    }
}
