/*
 * Shows a speech from the king or queen as a four-step animation run from Update: the portrait
 * slides up from below and the bubble scales open, and on Close the bubble shrinks and the
 * portrait slides back down. Open picks the portrait, stores the text and page, and resumes or
 * restarts the animation depending on where the portrait is. The page and its text are switched in
 * on the next Update.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class KingSpeechBubble : MonoBehaviour
{
    public Button closeButton;
    public TMP_Text speechBubbleText;
    public RectTransform speechBubble;
    public RectTransform royalPortraitAnimatedTransform;

    public Image royalPortraitImage;

    public Button requestFamilyButton;
    public RectTransform requestFamilyWrapper;

    public List<GameObject> kingspeechPages;

    public Sprite royalPortraitKing;
    public Sprite royalPortraitQueen;

    public enum AnimationState { None, HeadGoesUp, SpeechBubbleOpening, SpeechBubbleClosing, HeadGoesDown }

    private string textToDisplay;
    private int pageToDisplay;
    /// <summary>
    /// Starts equal to pageToDisplay, with both at 0, so no page is toggled before the first Open;
    /// Open sets it to -1 to force a switch.
    /// </summary>
    private int activePage;

    private AnimationState animationState = AnimationState.None;
    private float headMovementAnimationTime = 0.2f;
    private float speechBubbleAnimationTime = 0.15f;
    /// <summary>
    /// SmoothDamp velocities carry across frames, and the up and down steps share the head
    /// velocity, so a reversal keeps the current motion.
    /// </summary>
    private float headMovementVelocity;
    private float speechBubbleAnimationVelocity;

    private PlayerGoalsGroup groupThatSpawnsFamilyOnStart;

    public void Awake()
    {
        closeButton.onClick.AddListener(delegate { Close(); });
        // Listeners run in the order they were added, so the bubble starts closing before the
        // family is spawned.
        requestFamilyButton.onClick.AddListener(delegate { Close(); });
        requestFamilyButton.onClick.AddListener(delegate { OnRequestFamilyButtonClick(); });
        // Starts with the portrait one full height below its rest position and the bubble at zero
        // scale, so both are hidden.
        royalPortraitAnimatedTransform.localPosition = new Vector3(0f, -royalPortraitAnimatedTransform.sizeDelta.y, 0f);
        speechBubble.localScale = new Vector3(0f, 0f, 0f);
    }

    /// <summary>
    /// While the head is still rising the bubble never opened, so it goes straight back down;
    /// during closing or going down the call is ignored.
    /// </summary>
    public void Close()
    {
        var s = animationState;
        if (s == AnimationState.HeadGoesUp)
        {
            animationState = AnimationState.HeadGoesDown;
        }
        else if (s == AnimationState.SpeechBubbleOpening || s == AnimationState.None)
        {
            animationState = AnimationState.SpeechBubbleClosing;
        }
    }

    public void Open(string text, int onPage = 0, PlayerGoalsGroup groupThatSpawnsFamilyOnStart = null)
    {
        royalPortraitImage.sprite = GameManager.instance.selectedRoyaltyType == RoyaltyType.King ? royalPortraitKing : royalPortraitQueen;
        pageToDisplay = onPage;
        textToDisplay = text;

        this.groupThatSpawnsFamilyOnStart = groupThatSpawnsFamilyOnStart;

        speechBubbleText.text = "";
        if (activePage >= 0 && activePage < kingspeechPages.Count)
        {
            kingspeechPages[activePage].SetActive(false);
        }

        activePage = -1;

        // When a family-spawning group is given, the request button replaces the close button, and
        // that button closes the bubble as well.
        closeButton.gameObject.SetActive(groupThatSpawnsFamilyOnStart == null);
        requestFamilyWrapper.gameObject.SetActive(groupThatSpawnsFamilyOnStart != null);

        // A portrait already at rest skips the head step and reopens only the bubble from zero
        // scale. A portrait going down turns back up from where it is. Otherwise it restarts from
        // fully hidden.
        if (royalPortraitAnimatedTransform.localPosition.y == 0f)
        {
            speechBubble.localScale = new Vector3(0f, 0f, 1f);
            animationState = AnimationState.SpeechBubbleOpening;
        }
        else if (animationState == AnimationState.HeadGoesDown)
        {
            animationState = AnimationState.HeadGoesUp;
        }
        else
        {
            royalPortraitAnimatedTransform.localPosition = new Vector3(0f, -royalPortraitAnimatedTransform.sizeDelta.y, 0f);
            animationState = AnimationState.HeadGoesUp;
        }
    }

    public void OnRequestFamilyButtonClick()
    {
        if (groupThatSpawnsFamilyOnStart != null)
        {
            groupThatSpawnsFamilyOnStart.SpawnFamilyOnStart();
        }
    }

    public void Update()
    {
        if (activePage != pageToDisplay)
        {
            kingspeechPages[pageToDisplay].SetActive(true);
            activePage = pageToDisplay;
            speechBubbleText.text = textToDisplay;
        }

        var s = animationState;
        if (s == AnimationState.HeadGoesUp)
        {
            // Snaps to rest once within 5 units, since SmoothDamp only approaches its target.
            float pos = Mathf.SmoothDamp(royalPortraitAnimatedTransform.localPosition.y, 0f, ref headMovementVelocity, headMovementAnimationTime);
            if(pos > -5f)
            {
                pos = 0f;
                animationState = AnimationState.SpeechBubbleOpening;
            }
            royalPortraitAnimatedTransform.localPosition = new Vector3(0f, pos, 0f);
        }
        else if (s == AnimationState.SpeechBubbleOpening)
        {
            // The scale is uniform, so x alone tracks progress; 0.95 here and 0.05 below are the
            // snap points.
            float size = Mathf.SmoothDamp(speechBubble.localScale.x, 1f, ref speechBubbleAnimationVelocity, speechBubbleAnimationTime);
            if (size >= 0.95f)
            {
                size = 1f;
                animationState = AnimationState.None;
            }
            speechBubble.localScale = new Vector3(size, size, 1f);
        }
        else if (s == AnimationState.SpeechBubbleClosing)
        {
            float size = Mathf.SmoothDamp(speechBubble.localScale.x, 0f, ref speechBubbleAnimationVelocity, speechBubbleAnimationTime);
            if (size <= 0.05f)
            {
                size = 0f;
                animationState = AnimationState.HeadGoesDown;
            }
            speechBubble.localScale = new Vector3(size, size, 1f);
        }
        else if (s == AnimationState.HeadGoesDown)
        {
            // The target is one portrait height below rest, matching the hidden position set in
            // Awake.
            float pos = Mathf.SmoothDamp(royalPortraitAnimatedTransform.localPosition.y, - royalPortraitAnimatedTransform.sizeDelta.y, ref headMovementVelocity, headMovementAnimationTime);
            if (pos < - royalPortraitAnimatedTransform.sizeDelta.y + 5f)
            {
                pos = -royalPortraitAnimatedTransform.sizeDelta.y;
                animationState = AnimationState.None;
            }
            royalPortraitAnimatedTransform.localPosition = new Vector3(0f, pos, 0f);
        }
    }
}
