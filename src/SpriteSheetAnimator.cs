/*
 * Plays frame-by-frame sprite animations on a SpriteRenderer, picking a named clip from a
 * dictionary and advancing its frames in Update. SetAnimationClips installs the dictionary, and
 * SetState switches clips, shows frame 0 and decides whether playing is needed. The component's
 * enabled flag follows playAnimation, so Update runs only while a clip with more than one frame is
 * playing. Frame changes go through SetFrame, which also raises OnSpriteChange with the new frame
 * index, and a non-looping clip raises OnAnimationEnded when it reaches its end.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[CreateAssetMenu(fileName = "SpritesheetAnimation", menuName = "Objects/SpritesheetAnimation")]
public class SpritesheetAnimation : ScriptableObject
{
    public Sprite[] keyFrames;
    public bool loopAnimation = true;
    /// <summary>
    /// Base playback rate; Update divides it into a per-frame duration after scaling it by
    /// animationSpeedControl.
    /// </summary>
    public int framesPerSecond = 4;

    /// <summary>
    /// Sprite sets of an animated light source (lamp, candle): off, lighting up, burning and going
    /// out.
    /// </summary>
    public const int IDLE = 0;
    public const int STARTING = 1;
    public const int LOOP = 2;
    public const int STOPING_FAST = 3;
}

public class OnSpriteChanged : UnityEvent<int>
{
}

public class SpritesheetAnimator : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    private Dictionary<string, SpritesheetAnimation> animationClips;
    public UnityEvent OnAnimationEnded;
    public float animationSpeedControl = 1f;
    
    private bool playAnimation;
    
    private float frameTimeCounter;
    private int currentKeyFrame;
    private string currentState;
    
    private SpritesheetAnimation currentAnimation;

    public OnSpriteChanged OnSpriteChange;

    private void Awake()
    {
        OnSpriteChange = new OnSpriteChanged();
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            // If it doesn't have a SpriteRenderer component, add one
            spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
        }
    }

    void Start()
    {
        // Keeps Update off until SetState or ToggleAnimation starts playback.
        enabled = playAnimation;
    }

    public string GetCurrentState()
    {
        return currentState;
    }

    public Dictionary<string, SpritesheetAnimation> GetAnimationClips()
    {
        return animationClips;
    }
    public bool IsAnimating()
    {
        return playAnimation;
    }

    #region Setters/Setups

    public void SetAnimationSpeedControl(float value)
    {
        animationSpeedControl = value;
    }
    
    public void SetAnimationClips(Dictionary<string, SpritesheetAnimation> animationClips, int orderInLayer)
    {
        this.animationClips = animationClips;
        spriteRenderer.sortingOrder = orderInLayer;
        
        if (animationClips == null)
        {
            this.gameObject.SetActive(false);
        }
        else
        {
            this.gameObject.SetActive(true);
        }

        // SetState ignores a request for the state already current, so it first switches to "" and
        // then back, which reloads the clip from the new dictionary.
        if (currentState != null)
        {
            string temp = currentState;
            SetState("");
            SetState(temp);
        }
    }

    /// <summary>
    /// Allow to remplace a current animation from a state with another animation.
    /// </summary>
    /// <param name="state"></param>
    /// <param name="clip"></param>
    public void SetAnimation(string state, SpritesheetAnimation clip)
    {
        if(animationClips != null && animationClips.ContainsKey(state))
        {
            animationClips[state] = clip;
        }
    }

    public void ToggleAnimation(bool val)
    {
        playAnimation = val;
        if (!val)
        {
            // Only stopping clears the accumulated time; resuming keeps the current frame and the
            // current counter.
            frameTimeCounter = 0;
        }
        enabled = playAnimation;
    }

    public void SetFrame(int frame)
    {
        // Out-of-range frames and calls made before any clip is active are ignored; the counter is
        // zeroed so the new frame gets its full duration.
        if (currentAnimation == null || frame >= currentAnimation.keyFrames.Length)
            return;

        frameTimeCounter = 0f;
        currentKeyFrame = frame;
        spriteRenderer.sprite = currentAnimation.keyFrames[currentKeyFrame];
        OnSpriteChange.Invoke(currentKeyFrame);
    }

    public void SetStateWithFrameAndCounter(string newState, int frame, float timeCounter)
    {
        // SetFrame zeroes the counter, so the restored counter must be assigned after it.
        SetState(newState);
        SetFrame(frame);
        frameTimeCounter = timeCounter;
    }

    public int GetCurrentKeyFrame()
    {
        return currentKeyFrame;
    }

    public float GetCurrentFrameTimeCounter()
    {
        return frameTimeCounter;
    }

    public void SetState(string newState)
    {
        // Returns before touching currentState, so a state requested while inactive or before
        // clips are set is not remembered.
        if (!gameObject.activeInHierarchy || animationClips == null)
            return;
        
        if (currentState != newState)
        {
            currentState = newState;
            // TryGetValue sets currentAnimation to null when the key is missing, which is the case
            // the else branch handles by hiding the sprite.
            if (animationClips.TryGetValue(newState, out currentAnimation))
            {
                spriteRenderer.sprite = currentAnimation.keyFrames[0];
                OnSpriteChange.Invoke(0);
                currentKeyFrame = 0;
                // A single-frame clip just shows its sprite; there is nothing to advance, so
                // Update stays off.
                if (currentAnimation.keyFrames.Length == 1)
                {
                    playAnimation = false;
                }
                else
                {
                    playAnimation = true;
                }

                frameTimeCounter = 0;
            }
            else
            {
                playAnimation = false;
                spriteRenderer.sprite = null;
            }
        } 

        //Activate behaviour only when there's animation
        enabled = playAnimation;

    }
    #endregion
    #region Animator Methods

    void Update()
    {
        if (playAnimation)
        {
            // For example, 4 fps at speed 1 gives 0.25 s per frame.
            var secondsPerFrame = 1.0f / (currentAnimation.framesPerSecond * animationSpeedControl);
            frameTimeCounter += Time.deltaTime * GameManager.instance.GetGameSpeedMultiplierBySpeedLvl();
            if(frameTimeCounter > secondsPerFrame)
            {
                // Catches up when more than one frame's worth of time has passed: a counter of 0.6
                // s at 0.25 s per frame skips 2 frames.
                int framesToSkip = (int)(frameTimeCounter / secondsPerFrame);
                int newFrame = currentKeyFrame + framesToSkip;
                if (newFrame >= currentAnimation.keyFrames.Length)
                {
                    if (!currentAnimation.loopAnimation)
                    {
                        //Stay at last key frame but stop updating
                        newFrame = currentAnimation.keyFrames.Length - 1;
                        playAnimation = false;
                        OnAnimationEnded.Invoke();

                        enabled = playAnimation;
                        
                        return; // Return -> DONT UPDATE SPRITE
                    }
                    else
                    {
                        // Wraps looping clips: frame 3 plus 2 skipped frames in a 4-frame clip
                        // gives frame 5, which wraps to 1.
                        newFrame %= currentAnimation.keyFrames.Length;
                    }
                }
                
                SetFrame(newFrame);
                frameTimeCounter %= secondsPerFrame;
            }
        }
    }

    public void RandomizeFrame()
    {
        if (currentAnimation != null)
        {
            // The integer overload of Range excludes its maximum, so the result is a valid index
            // from 0 to Length-1.
            int randomFrame = UnityEngine.Random.Range(0, currentAnimation.keyFrames.Length);
            SetFrame(randomFrame);
        }
    }

    public float GetAnimationLength()
    {
        if (currentAnimation == null)
            return 0f;

        // Length at the base rate only: 8 frames at 4 fps gives 2 seconds, and neither
        // animationSpeedControl nor the game speed is applied.
        return (currentAnimation.keyFrames.Length / (float)currentAnimation.framesPerSecond);
    }
    #endregion
}
