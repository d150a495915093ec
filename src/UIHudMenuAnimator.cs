/*
 * Slides a HUD panel between an open and a closed horizontal position when its toggle changes.
 * OnButtonSwitch records the target state and resets the progress. Update then eases the panel
 * toward that state along a velocity curve over animationLength seconds. SwitchHUD shows or hides
 * the whole menu and leaves it open.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIHudMenuAnimator : MonoBehaviour
{
    public Toggle button;
    public RectTransform rectTransform;
    public RectTransform animatedParent;

    private bool isOpen = true;
    public float animationLength = 2;
    public AnimationCurve animationVelocityCurve;
    public bool isLeft = true;

    /// <summary>
    /// Animation progress from 0 to 1. A value of 0 marks a fresh switch, and the next Update
    /// reseeds it from the panel's current position.
    /// </summary>
    private float lastFrameR = 1;

    private void Awake()
    {
        this.button.onValueChanged.AddListener(this.OnButtonSwitch);
        this.button.SetIsOnWithoutNotify(isOpen);
    }

    public void OnButtonSwitch(bool val)
    {
        this.isOpen = val;
        this.lastFrameR = 0;
    }

    private void Update()
    {
        float open;
        float close;
        if (isLeft)
        {
            open = 20;
            // The closed offset is the parent width minus this element's width minus 5, negated.
            // For example, widths of 400 and 40 give -355.
            close = -1 * (animatedParent.sizeDelta.x - rectTransform.sizeDelta.x - 5);
        }
        else
        {
            open = -10;
            close = animatedParent.sizeDelta.x - rectTransform.sizeDelta.x - 5;
        }
        
        // Measures how far the panel is from open toward closed, and flips the value when opening,
        // so t is always progress toward the target. A t of 1 means the panel has arrived and
        // nothing moves.
        float t = (open - animatedParent.anchoredPosition.x) / (open - close);
        if(isOpen)
        {
            t = 1 - t;
        }

        if (t != 1)
        {
            // Starts the progress from the panel's current position, so reversing mid-slide
            // continues from there instead of jumping to the far end.
            if(lastFrameR == 0)
            {
                lastFrameR = t;
            }
            

            lastFrameR = Mathf.Clamp01(lastFrameR + Time.deltaTime / animationLength);
            float evaluateT = animationVelocityCurve.Evaluate(lastFrameR);
        
        

            if (isOpen)
            {
                animatedParent.anchoredPosition = Vector2.Lerp(new Vector3(close, animatedParent.anchoredPosition.y), new Vector3(open, animatedParent.anchoredPosition.y), evaluateT);
            }
            else
            {
                animatedParent.anchoredPosition = Vector2.Lerp(new Vector3(open, animatedParent.anchoredPosition.y), new Vector3(close, animatedParent.anchoredPosition.y), evaluateT);
            }
        }
    }

    public void SwitchHUD(bool val)
    {
        if (!val)
        {
            // Hiding snaps the panel to its open position, so the menu reappears open.
            animatedParent.anchoredPosition = new Vector3(isLeft ? 20 : -10, animatedParent.anchoredPosition.y);
        }
        else
        {
            // Updates the state and the toggle without firing OnButtonSwitch.
            isOpen = true;
            this.button.SetIsOnWithoutNotify(true);
        }
        this.gameObject.SetActive(val);
    }
}
