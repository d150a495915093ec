/*
 * Shows a speech bubble with an icon, animated through a SpritesheetAnimator. SetupSpeechBubble
 * must run first: it builds opening, looping idle and closing clips from the bubble sprites,
 * registers them under the SpeechBubbleAnimState names, hooks OnAnimationEnd and hides the bubble.
 * Open plays the opening clip with the icon hidden. When a clip ends, OnAnimationEnd either
 * reveals the icon and loops the idle or, after Close, deactivates the bubble. OpenForATime adds a
 * game-time countdown that calls Close when it runs out.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpeechBubble : MonoBehaviour {
    public SpritesheetAnimator animator;
    public SpriteRenderer iconRenderer;
    public Sprite speechBubble1;
    public Sprite speechBubble2;
    public Sprite speechBubble3;
    public Sprite speechBubble4A;
    public Sprite speechBubble4B;

    /// <summary>
    /// True from Open until Close; OnAnimationEnd reads it to decide whether a finished clip leads
    /// to idle or to hiding the bubble.
    /// </summary>
    private bool open;

    private float timer;
    private float timerMax;
    private bool countTime;

    public void SetupSpeechBubble() {
        Dictionary<string, SpritesheetAnimation> animDictionary = new Dictionary<string, SpritesheetAnimation>();

        //Opening
        iconRenderer.sortingOrder = 18;
        SpritesheetAnimation openingAnimation = (SpritesheetAnimation)ScriptableObject.CreateInstance(typeof(SpritesheetAnimation));
        openingAnimation.loopAnimation = false;
        openingAnimation.framesPerSecond = 12;
        openingAnimation.keyFrames =  new Sprite[] { speechBubble1, speechBubble2, speechBubble3, speechBubble4A };
        //Closing
        SpritesheetAnimation closingAnimation = (SpritesheetAnimation)ScriptableObject.CreateInstance(typeof(SpritesheetAnimation));
        closingAnimation.loopAnimation = false;
        closingAnimation.framesPerSecond = 12;
        // Closing plays the opening frames in reverse order.
        closingAnimation.keyFrames = new Sprite[] { speechBubble4A, speechBubble3, speechBubble2, speechBubble1 };
        //Open
        SpritesheetAnimation openIdleAnimation = (SpritesheetAnimation)ScriptableObject.CreateInstance(typeof(SpritesheetAnimation));
        openIdleAnimation.loopAnimation = true;
        openIdleAnimation.framesPerSecond = 2;
        // Idle loops between the two fully open frames at 2 frames per second.
        openIdleAnimation.keyFrames = new Sprite[] { speechBubble4A, speechBubble4B };

        animDictionary.Add(SpeechBubbleAnimState.opening.ToString(), openingAnimation);
        animDictionary.Add(SpeechBubbleAnimState.openIdle.ToString(), openIdleAnimation);
        animDictionary.Add(SpeechBubbleAnimState.closing.ToString(), closingAnimation);

        animator.SetAnimationClips(animDictionary, 17); //17 is the default sorting order for all speech bubbles
        animator.OnAnimationEnded.AddListener(OnAnimationEnd);
        gameObject.SetActive(false);
    }
    public void OnAnimationEnd() {
        if (open) {
            iconRenderer.gameObject.SetActive(true);
            animator.SetState(SpeechBubbleAnimState.openIdle.ToString());
        } else {
            gameObject.SetActive(false);
        }
    }
    public void Open(Sprite icon) {
        // The icon stays hidden during the opening clip and appears only when OnAnimationEnd sees
        // that clip finish.
        iconRenderer.gameObject.SetActive(false);
        iconRenderer.sprite = icon;
        open = true;
        gameObject.SetActive(true);
        animator.SetState(SpeechBubbleAnimState.opening.ToString());
    }
    public void Close() {
        open = false;
        iconRenderer.gameObject.SetActive(false);
        animator.SetState(SpeechBubbleAnimState.closing.ToString());
    }

    public void OpenForATime(float time, Sprite icon) {
        // A null icon shows nothing, and an already open bubble with the same icon is left alone,
        // so its running timer is not restarted.
        if (icon == null) {
            return;
        }
        if (open && iconRenderer.sprite == icon) {
            return;
        }
        Open(icon);
        timer = 0f;
        timerMax = time;
        countTime = true;
    }
    private void Update() {
        if (countTime) {
            // Counts with GameManager's game-time delta rather than Time.deltaTime.
            timer += GameManager.instance.GetGameTimeSecondsDelta();
            if(timer >= timerMax) {
                timer = 0f;
                timerMax = 0f;
                countTime = false;
                //Close
                Close();
            }
        }
    }
}
