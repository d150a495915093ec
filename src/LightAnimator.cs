/*
 * Fades a 2D light in and out in step with a spritesheet animator and adds a small noise-driven
 * flicker. StartLight and StopLight switch sprite sets through SetID. The end of each sprite
 * animation, reported to OnAnimationEnded, moves starting to looping and stopping to idle.
 * Brightness is ramped separately on each minute tick, where activeAlpha climbs to 1 or falls to 0
 * over the length of the start or stop animation. Init must run first, and OnDestroy detaches the
 * tick listener.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.Universal;
[Serializable]
public class LightAnimatorSaveData : ISerializableItem
{
    public bool isAlive;
    public bool isStopping;
    public bool isLooping;
    public float activeAlpha;
}

public class LightAnimator : ISerializable
{
    private Light2D light;

    /// <summary>
    /// Fade durations in scaled seconds; they keep these defaults until SetID copies in the length
    /// of the start or stop animation.
    /// </summary>
    private float stopSeconds = 30;
    private float startSeconds = 30;

    private bool isAlive;
    private bool isStopping;
    private bool isLooping;

    private float activeAlpha;

    private float baseIntensity;

    private float animationValue;
    private float randVal;
    public UnityEvent OnLightStart = new UnityEvent();
    public UnityEvent OnLightStop = new UnityEvent();

    private IAnimatorObject animatorObject;
    private SpritesheetAnimator animator;

    public void Init(Light2D light, IAnimatorObject animatorObject)
    {
        this.light = light;
        this.animatorObject = animatorObject;

        baseIntensity = light.intensity;
        light.intensity = 0;

        // A random noise phase and row make each light sample a different part of the Perlin
        // field.
        animationValue = UnityEngine.Random.Range(0f, 2 * Mathf.PI);
        randVal = UnityEngine.Random.Range(0f, 65535f);

        animator = animatorObject.GetSpritesheetAnimator();
        animator.OnAnimationEnded.AddListener(OnAnimationEnded);

        GameManager.instance.onMinuteTick.AddListener(OnMinuteTick);
    }

    public ISerializableItem Serialize()
    {
        return new LightAnimatorSaveData
        {
            isAlive = isAlive,
            isStopping = isStopping,
            isLooping = isLooping,
            activeAlpha = activeAlpha
        };
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        LightAnimatorSaveData data = (LightAnimatorSaveData)saveData;
        isAlive = data.isAlive;
        isStopping = data.isStopping;
        isLooping = data.isLooping;
        activeAlpha = data.activeAlpha;
        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        yield break;
    }

    public IEnumerator AfterLoadingFinished()
    {
        // Picks the sprite set from the restored flags, then runs one tick with zero arguments so
        // the intensity matches the restored alpha at once.
        light.gameObject.SetActive(isAlive);

        if (isAlive)
        {
            if (isStopping)
            {
                animatorObject.SetSetID(SpritesheetAnimation.STOPING_FAST);
            }
            else if (isLooping)
            {
                animatorObject.SetSetID(SpritesheetAnimation.LOOP);
                animator.RandomizeFrame();
            }
            else
            {
                animatorObject.SetSetID(SpritesheetAnimation.STARTING);
            }
        }
        else
        {
            animatorObject.SetSetID(SpritesheetAnimation.IDLE);
        }

        OnMinuteTick(0, 0);
        yield break;
    }

    private void SetID(int id)
    {
        if (id == SpritesheetAnimation.IDLE)
        {

            animatorObject.SetSetID(SpritesheetAnimation.IDLE);
            isLooping = false;
        }
        else if (id == SpritesheetAnimation.STARTING)
        {
            // The start fade begins its alpha from 0, and each fade's length follows the animation length.
            activeAlpha = 0;

            light.gameObject.SetActive(true);
            isAlive = true;
            isStopping = false;
            animatorObject.SetSetID(SpritesheetAnimation.STARTING);
            startSeconds = animator.GetAnimationLength();
            isLooping = false;
        }
        else if (id == SpritesheetAnimation.LOOP)
        {
            isStopping = false;
            animatorObject.SetSetID(SpritesheetAnimation.LOOP);

            isLooping = true;
        }
        else if (id == SpritesheetAnimation.STOPING_FAST)
        {
            // Clamps so that a stop begun mid-fade counts down from at most 1.
            activeAlpha = Mathf.Clamp01(activeAlpha);

            isStopping = true;
            animatorObject.SetSetID(SpritesheetAnimation.STOPING_FAST);
            stopSeconds = animator.GetAnimationLength();
        }
    }

    /// <summary>
    /// Runs at the end of each sprite animation. After the stop animation the sprite goes idle;
    /// otherwise, while the light is alive, it enters or re-enters the loop set.
    /// </summary>
    private void OnAnimationEnded()
    {
        if (isStopping)
        {
            SetID(SpritesheetAnimation.IDLE);
        }
        else if (isAlive)
        {
            SetID(SpritesheetAnimation.LOOP);
        }
    }

    public void StartLight()
    {
        if (!isAlive)
        {
            SetID(SpritesheetAnimation.STARTING);
            OnLightStart.Invoke();
        }
        // Cancels a stop in progress: the loop set resumes and the alpha climbs again from where
        // the fade left it. A fresh start clears isStopping first, so this branch does not follow
        // it.
        if (isStopping)
        {
            SetID(SpritesheetAnimation.LOOP);
        }
    }

    public void StopLight()
    {
        if (!isStopping)
        {
            SetID(SpritesheetAnimation.STOPING_FAST);
        }
    }

    public void OnDestroy()
    {
        GameManager.instance.onMinuteTick.RemoveListener(OnMinuteTick);
    }

    public void OnMinuteTick(uint minute, uint deltaMinute)
    {
        // Runs only while the game speed level is above zero. Timing comes from the frame's
        // Time.deltaTime scaled by the game speed, not from the minute arguments.
        if (isAlive && GameManager.instance.GetGameSpeedLvl() > 0)
        {
            float deltaTime = Time.deltaTime * GameManager.instance.GetGameSpeedMultiplierBySpeedLvl();

            if (isStopping)
            {
                // Example: with stopSeconds 2 and a scaled delta of 0.5, alpha drops by 0.25 per
                // tick.
                activeAlpha -= deltaTime / stopSeconds;
                if (activeAlpha <= 0)
                {
                    activeAlpha = 0;
                    isAlive = false;
                    light.gameObject.SetActive(false);
                    OnLightStop.Invoke();
                }
            }
            else
            {
                activeAlpha += deltaTime / startSeconds;
                if (activeAlpha >= 1)
                {
                    activeAlpha = 1;
                }
            }

            animationValue += deltaTime;
            float lerp = Mathf.PerlinNoise(animationValue, randVal);
            // Example: baseIntensity 1, alpha 0.5 and noise 0.75 give 0.5 + 0.025 = 0.525.
            // Math.Sign removes the ±0.05 flicker once alpha is 0, and the result never goes below
            // 0.
            light.intensity = Math.Max(0f, baseIntensity * activeAlpha + Math.Sign(activeAlpha) * Mathf.Lerp(-.05f, .05f, lerp));
        }
    }

    public bool IsAlive()
    {
        return isAlive;
    }
}
