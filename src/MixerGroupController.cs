/*
 * Wraps one audio mixer group and drives its exposed mixer parameters, named by the prefix plus
 * "Volume", "ControlVolume" or "Pitch", with -80 dB treated as silence and 0 dB as full. Volume
 * can be set directly in decibels or on a 0–1 normalized scale that curves toward silence. It can
 * also be faded by calling FadeIn, FadeOut or SetTargetVolume and then calling OnUpdate every
 * frame. When a control group is given, muting uses its ControlVolume parameter, so the user's
 * Volume setting stays untouched.
 */
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Handles volume and control for  the sub channels based on the MiServerGroup
/// </summary>
public class MixerGroupController
{
    string mixerGroupPrefix;
    AudioMixerGroup mixerGroup;
    AudioMixerGroup controlGroup;

    float baseVolume;

    bool isMuted;

    public MixerGroupController(string mixerGroupPrefix, AudioMixerGroup mixerGroup, AudioMixerGroup controlGroup = null)
    {
        this.mixerGroup = mixerGroup;
        this.mixerGroupPrefix = mixerGroupPrefix;
        this.controlGroup = controlGroup;
        // Captures the mixer's current decibel level so that unmuting without a control group can
        // restore it.
        baseVolume = GetVolumeAbsolute();
    }

    public string GetNamePrefix()
    {
        return mixerGroupPrefix;
    }

    public void ToggleMuted(bool val)
    {
        isMuted = val;

        if (controlGroup == null)
        {
            if (val)
                mixerGroup.audioMixer.SetFloat(mixerGroupPrefix + "Volume", -80f);
            else
                mixerGroup.audioMixer.SetFloat(mixerGroupPrefix + "Volume", baseVolume);
        }
        else
        {
            if (val)
                controlGroup.audioMixer.SetFloat(mixerGroupPrefix + "ControlVolume", -80f);
            else
                controlGroup.audioMixer.SetFloat(mixerGroupPrefix + "ControlVolume", 0f);
        }
    }

    public bool IsMuted()
    {
        return isMuted;
    }

    public void SetVolumeNormalized(float newVolume)
    {
        // The square root shapes the curve: 0.25 gives (1 - 0.5) * -80 = -40 dB, 1 gives 0 dB and
        // 0 gives -80 dB. The result is also kept as the level that unmuting restores.
        baseVolume = (1 - Mathf.Sqrt(newVolume)) * -80;
        mixerGroup.audioMixer.SetFloat(mixerGroupPrefix + "Volume", baseVolume);
    }

    public void SetAllSFXVolumeAbsolute(float newVolume)
    {
        baseVolume = newVolume;
        mixerGroup.audioMixer.SetFloat(mixerGroupPrefix + "Volume", baseVolume);
    }

    public float GetVolumeNormalized()
    {
        float volume = GetVolumeAbsolute();
        // Inverse of SetVolumeNormalized: -40 dB gives (1 - 0.5)^2 = 0.25.
        return Mathf.Pow((1f - (volume / -80f)), 2);
    }

    public float GetVolumeAbsolute()
    {
        float volume = 0;
        mixerGroup.audioMixer.GetFloat(mixerGroupPrefix + "Volume", out volume);
        return volume;
    }

    public void SetPitch(float pitch)
    {
        mixerGroup.audioMixer.SetFloat(mixerGroupPrefix + "Pitch", pitch);
    }

    public AudioMixerGroup GetMixerGroup()
    {
        return mixerGroup;
    }

    float transitionTimeInSeconds;
    float transitionVelocity;

    bool transitioning;
    float targetVolume;

    public void SetTargetVolume(float targetVolume)
    {
        transitioning = true;
        this.targetVolume = targetVolume;
    }

    public void FadeOut(float transitionTimeInSeconds)
    {
        this.transitionTimeInSeconds = transitionTimeInSeconds;
        SetTargetVolume(0f);
    }


    public void FadeIn(float transitionTimeInSeconds)
    {
        this.transitionTimeInSeconds = transitionTimeInSeconds;
        SetTargetVolume(1f);
    }

    public void OnUpdate()
    {
        if (transitioning)
        {
            float current = GetVolumeNormalized();
            // SmoothDamp works on the normalized value, so fades follow the square curve.
            // transitionVelocity carries over between frames and between transitions.
            float newValue = Mathf.SmoothDamp(current, targetVolume, ref transitionVelocity, transitionTimeInSeconds);

            // Snapping near the ends lets a fade finish, since SmoothDamp only approaches its
            // target.
            if (current < targetVolume && newValue > 0.95f)
            {
                newValue = 1f;
            }
            else if (current > targetVolume && newValue < 0.05f)
            {
                newValue = 0f;
            }

            // A frame that changes nothing ends the transition, so OnUpdate stops touching the
            // mixer until a new target is set.
            if (current != newValue)
            {
                SetVolumeNormalized(newValue);
            }
            else
            {
                transitioning = false;
            }
        }
    }
}
