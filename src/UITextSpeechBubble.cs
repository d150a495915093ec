/*
 * Shows a closable text bubble that grows from zero to full scale when opened and shrinks and
 * deactivates when closed. Init must supply the desk screen before OpenWithText, which opens at
 * once or waits for the screen's dialogue-open event. Update then steps the scale each frame
 * according to the current animation state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UITextSpeechBubble : MonoBehaviour
{
    public Button closeButton;

    public TMP_Text text;

    private AnimationState animationState = AnimationState.None;

    /// <summary>
    /// Seconds for a full scale change between 0 and 1. Each frame moves the scale by deltaTime /
    /// 0.25, so at 60 fps that is about 0.067 per frame and 15 frames in all.
    /// </summary>
    private float animationTime = 0.25f;

    private RectTransform rectTransform;

    private UIDeskScreen uiDeskScreenScript;

    public enum AnimationState
    {
        None,
        Opening,
        Closing
    }

    public void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        closeButton.onClick.AddListener(Close);
    }

    public void Init(UIDeskScreen uiDeskScreenScript)
    {
        this.uiDeskScreenScript = uiDeskScreenScript;
    }

    /// <summary>
    /// Both paths use uiDeskScreenScript, including the listener removal in Open, so Init has to be
    /// called first.
    /// </summary>
    public void OpenWithText(string text, bool waitForOpen = true)
    {
        this.text.text = text;

        if (waitForOpen)
            this.uiDeskScreenScript.onDialogueOpen.AddListener(Open);
        else
            Open();
    }

    private void Open()
    {
        gameObject.SetActive(true);
        this.animationState = AnimationState.Opening;
        rectTransform.localScale = new Vector3(0.0f, 0.0f, 1.0f);

        // Removing the listener makes a deferred open fire only once. On the direct path no
        // listener is registered and the call removes nothing.
        this.uiDeskScreenScript.onDialogueOpen.RemoveListener(Open);
    }

    /// <summary>
    /// Only starts the shrink; the object stays active until Update brings the scale to 0. Closing
    /// during an open shrinks from the current scale.
    /// </summary>
    public void Close()
    {
        this.animationState = AnimationState.Closing;
    }

    private void Update()
    {
        switch (animationState)
        {
            case AnimationState.Opening:

                float newScale = rectTransform.localScale.x;
                newScale += Time.deltaTime / animationTime;

                // Clamped so an overshooting frame lands exactly on full size and the animation
                // stops.
                if (newScale >= 1.0f)
                {
                    newScale = 1.0f;
                    animationState = AnimationState.None;
                }

                rectTransform.localScale = new Vector3(newScale, newScale, 1.0f);
                break;
            case AnimationState.Closing:

                float newScale2 = rectTransform.localScale.x;
                newScale2 -= Time.deltaTime / animationTime;

                // At zero the bubble is hidden and the state returns to None, so Update does
                // nothing until the next Open.
                if (newScale2 <= 0.0f)
                {
                    newScale2 = 0.0f;
                    animationState = AnimationState.None;
                    gameObject.SetActive(false);
                }

                rectTransform.localScale = new Vector3(newScale2, newScale2, 1.0f);
                break;
        }
    }
}
