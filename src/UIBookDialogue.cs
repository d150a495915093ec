/*
 * Animates a book-style dialog open and closed by sliding, scaling and rotating its viewport.
 * Render shows the object and, when the dialog is closed, sets the start pose (narrow, above the
 * screen, tilted) and requests Open. SetAnimationState sets the direction and plays the matching
 * sound. Update moves animationProggress by deltaTime/animationTime each frame and derives the
 * pose from that value. It fires onDialogueOpen when opening finishes, and when closing finishes
 * it deactivates or destroys the object depending on isCached.
 */
using UnityEngine;
using UnityEngine.Events;

public class UIBookDialogue : MonoBehaviour
{
    [SerializeField] public RectTransform viewportRectTransform;
    [SerializeField] public GameObject UIBookDialogueContent;
    [SerializeField] public bool isCached = true;
    [SerializeField] public UnityEvent onDialogueOpen;
    /// <summary>
    /// The last requested state; SetAnimationState compares against it so that repeated requests do
    /// nothing.
    /// </summary>
    private UIBookAnimationState targetState; 
    private UIBookAnimation currentAnimation;
    private bool animating;
    private float animationProggress;
    private static float startingXscale = 0.1f;
    private static float startingAngle = 40f;
    private static float animationTime = 0.6f;
    
    public void Render()
    {
        if (isCached)
        {
            // A cached dialog is reused, so it is moved to the last sibling to draw above the
            // others.
            transform.SetAsLastSibling();
        }
        gameObject.SetActive(true);

        // Only a closed dialog is reset to the start pose. Calling Render while it is open or
        // opening keeps its current progress, while Render during closing restarts from the start
        // pose.
        if (targetState == UIBookAnimationState.Closed)
        {
            viewportRectTransform.localScale = new Vector3(startingXscale, 1f, 1f);
            // Starts above the visible area: half the screen height plus the viewport's own
            // height.
            viewportRectTransform.anchoredPosition = new Vector2(0,(UnityEngine.Screen.height / 2) + viewportRectTransform.sizeDelta.y);
            viewportRectTransform.eulerAngles = new Vector3(0f,0f,startingAngle);
            animationProggress = 0f;
            SetAnimationState(UIBookAnimationState.Open);
        }
    }

    public bool IsAnimating()
    {
        return animating;
    }
    
    private void Update()
    {
        if (animating)
        {
            // Progress per frame; at 60 fps this is about 0.0167/0.6 ≈ 0.028, so a full open takes
            // about 36 frames.
            float deltaAnimProggress = UnityEngine.Time.deltaTime/(animationTime);   
            switch (currentAnimation)
            {
                case UIBookAnimation.ClosedToOpen:
                    animationProggress += deltaAnimProggress;
                    if (animationProggress >= 1)
                    {
                        animationProggress = 1;
                        animating = false;
                        onDialogueOpen.Invoke();
                    }

                    // At progress 0 the scale is (0.1, 0.8, 0); at progress 1 it is (1, 1, 0.2)
                    // with no offset or tilt.
                    viewportRectTransform.localScale = new Vector3(startingXscale + (animationProggress * (1f - startingXscale)), 0.8f + animationProggress * 0.2f, animationProggress * 0.2f);
                    viewportRectTransform.anchoredPosition = new Vector2(0, (1f - animationProggress) * ((UnityEngine.Screen.height / 2) + viewportRectTransform.sizeDelta.y));
                    viewportRectTransform.eulerAngles = new Vector3(0, 0, (1f - animationProggress) * startingAngle);
                    break;
                
                case UIBookAnimation.OpenToClosed:
                    // Closing runs the same formulas as opening, with the progress moving back
                    // toward 0.
                    animationProggress -= deltaAnimProggress;
                    if (animationProggress <= 0)
                    {
                        animating = false;
                        if (isCached)
                        {
                            gameObject.SetActive(false);
                        }
                        else
                        {
                            // A non-cached dialog is destroyed once it has closed, so Render
                            // cannot reuse it.
                            Destroy(gameObject);                            
                        }
                    }

                    viewportRectTransform.localScale = new Vector3(startingXscale + (animationProggress * (1f - startingXscale)),  0.8f + animationProggress * 0.2f, animationProggress*0.2f);
                    viewportRectTransform.anchoredPosition = new Vector2(0,(1f- animationProggress) * ((UnityEngine.Screen.height / 2) + viewportRectTransform.sizeDelta.y));
                    viewportRectTransform.eulerAngles = new Vector3(0,0,(1f- animationProggress) * startingAngle);
                    break;
                
                default:
                    break;
            }
        }
    }

    public void SetAnimationState(UIBookAnimationState toState)
    {
        if (targetState != toState)
        {
            targetState = toState;
            // Any change of state restarts the animation from the current progress rather than
            // from an endpoint.
            animating = true;
            switch (targetState)
            {
                
                case UIBookAnimationState.Closed:
                    currentAnimation = UIBookAnimation.OpenToClosed;
                    SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.UI_BookClose);
                    break;
                
                case UIBookAnimationState.Open:
                    currentAnimation = UIBookAnimation.ClosedToOpen;
                    SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.UI_BookOpen);
                    break;
                
                default:
                    break;
            }
        }
    }
}
