/*
 * Plays clips for one enum of sound names through a fixed pool of AudioSource channels that all
 * output to the MixerGroupController's group. The constructor creates one child GameObject per
 * channel under the SoundManager instance. It also loads the clips found under libPath/<enum name>
 * in Resources for each enum value except the default. PlayClip picks a channel round-robin or by
 * index, applies its volume either at once or as a target, and plays a random clip. FadeIn,
 * FadeOut and silencing set per-channel targets that OnUpdate eases toward each frame, and
 * OnUpdate also drives the controller's own fade.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;


/// <summary>
/// Main Handler for the audio channels of a specific group.
/// Each Listed instance has a unique Audio Mixer and it's own library of sounds
/// </summary>
/// <typeparam name="T"></typeparam>
public class SoundGroup<T>
{
    public MixerGroupController mixerGroupController;
    Dictionary<T, List<AudioClip>> clips;
    Transform channelParent;
    List<AudioSource> channels;
    bool allMuted;
    Dictionary<T, float> lastPlayedTimestamp;
    List<T> latestPlayedClipName;
    int channelHead;

    bool transitioning;
    List<float> transitionVelocity;
    List<float> targetVolumes;
    float transitionTime;

    public SoundGroup(string libPath, int channelsCount, MixerGroupController mixerGroupController, T defaultEnumValue)
    {
        this.mixerGroupController = mixerGroupController;

        string soundPrefix = mixerGroupController.GetNamePrefix();

        GameObject channelParentGO = new GameObject(soundPrefix + " Channels");
        // SoundManager.instance must already be set, since the channel parent is attached to its
        // GameObject.
        channelParentGO.transform.parent = SoundManager.instance.gameObject.transform;
        channelParent = channelParentGO.transform;

        latestPlayedClipName = new List<T>();
        transitionVelocity = new List<float>();
        targetVolumes = new List<float>();
        channels = new List<AudioSource>();

        for (int i = 0; i < channelsCount; i++)
        {
            latestPlayedClipName.Add(defaultEnumValue);
            transitionVelocity.Add(0);
            targetVolumes.Add(1);

            GameObject sourceGO = new GameObject(soundPrefix + "_Channel_" + i.ToString());
            sourceGO.transform.parent = channelParent;

            AudioSource aSource = sourceGO.AddComponent<AudioSource>();

            aSource.outputAudioMixerGroup = mixerGroupController.GetMixerGroup();
            // Channels start silent; PlayClip or a fade sets each channel's volume before it is
            // heard.
            aSource.volume = 0;
            aSource.spatialBlend = 0;
            aSource.mute = false;

            channels.Add(aSource);
        }

        lastPlayedTimestamp = new Dictionary<T, float>();
        clips = new Dictionary<T, List<AudioClip>>();

        foreach (T key in Enum.GetValues(typeof(T)))
        {
            // The default value gets no timestamp or clip list, so PlayClip with it throws
            // KeyNotFoundException at the timestamp lookup, while SelectRandomClip returns null.
            if (!key.Equals(defaultEnumValue))
            {
                lastPlayedTimestamp.Add(key, -1);
                clips.Add(key, new List<AudioClip>());

                AudioClip[] library;
                string clipPath = libPath + "/" + key.ToString();
                library = Resources.LoadAll<AudioClip>(clipPath);

                if (library != null && library.Length > 0)
                {
                    foreach (var item in library)
                    {
                        clips[key].Add(item);
                    }
                }
            }
        }
    }

    public AudioClip PlayClip(T clipName, AudioClip currentClip = null, float overlapTimer = 0.0001f,
        int specificChannel = -1, bool blockedByIsPlaying = true, bool resetSameClip = true, bool silenceOtherChannels = false, float transitionTimer = 0,
        bool loop = false, float customVolume = 1)
    {
        // Rate limit per sound name: a name played at time 10 with overlapTimer 0.5 is refused
        // until after 10.5. The initial -1 timestamp lets the first call through.
        if (Time.time <= lastPlayedTimestamp[clipName] + overlapTimer)
        {
            return null;
        }

        int channel;
        if (specificChannel != -1)
            channel = specificChannel;
        else
        {
            // Round-robin starts after the last used channel: with channelHead 0 and 25 channels
            // the first pick is 1, and 24 wraps to 0. With one channel the pick is always 0.
            channel = channelHead + 1;
            channel %= channels.Count;
        }

        if (blockedByIsPlaying)
        {
            // A busy channel refuses the play outright; no other channel is tried, and channelHead
            // is left unchanged.
            if (channels[channel].isPlaying)
            {
                return null;
            }
        }

        channelHead = channel;

        if (silenceOtherChannels)
        {
            // All targets drop to 0 first, and the chosen channel's volume is set again below, so
            // only the other channels fade out.
            SetTargetChannelVolumeOnAllChannels(0);
        }

        if (transitionTimer > 0)
        {
            // This shared duration also applies to any other channel still transitioning.
            transitionTime = transitionTimer;

            SetTargetChannelVolumeOnSpecificChannel(channelHead, customVolume);
        }
        else
        {
            OverrideChannelVolume(channelHead, customVolume);
        }


        channels[channelHead].loop = loop;

        // When the same name is still playing on this channel, the current clip is returned
        // without a restart, a timestamp update or a new clip. Volume and loop were already
        // applied above.
        if (!resetSameClip)
        {
            if (channels[channel].isPlaying)
            {
                T lastPlayed = latestPlayedClipName[channel];

                if (lastPlayed.Equals(clipName))
                    return channels[channel].clip;
            }
        }
        // The timestamp is recorded even when no clip exists for this name.
        lastPlayedTimestamp[clipName] = Time.time;

        AudioClip clip = SelectRandomClip(clipName, currentClip);
        channels[channelHead].clip = clip;
        latestPlayedClipName[channelHead] = clipName;

        if (clip != null)
        {
            channels[channelHead].Play();
            return clip;
        }

        return null;
    }

    public void FadeOut(float transitionLengthInSeconds, int channelID = -1)
    {
        transitionTime = transitionLengthInSeconds;

        // A channelID of -1 fades every channel. An index at or past the channel count is ignored,
        // although transitionTime has already been changed.
        if (channelID >= channels.Count)
            return;
        else if (channelID != -1)
            SetTargetChannelVolumeOnSpecificChannel(channelID, 0);
        else
            SetTargetChannelVolumeOnAllChannels(0);

    }


    public void FadeIn(float transitionLengthInSeconds)
    {
        transitionTime = transitionLengthInSeconds;
        // Fades in only the most recently used channel.
        SetTargetChannelVolumeOnSpecificChannel(channelHead, 1);
    }

    void OverrideChannelVolume(int channelID, float volume)
    {
        channels[channelID].volume = volume;
        // Syncing the target keeps OnUpdate from easing the volume back toward an older target.
        targetVolumes[channelID] = volume;
    }

    void SetTargetChannelVolumeOnAllChannels(float targetVolume)
    {
        transitioning = true;
        for (int i = 0; i < targetVolumes.Count; i++)
            targetVolumes[i] = targetVolume;
    }

    void SetTargetChannelVolumeOnSpecificChannel(int channelID, float targetVolume)
    {
        transitioning = true;

        targetVolumes[channelID] = targetVolume;
    }

    public AudioClip SelectRandomClip(T clipName, AudioClip currentClip = null)
    {
        clips.TryGetValue(clipName, out List<AudioClip> clipsList);

        if (clipsList == null || clipsList.Count == 0)
            return null;

        if(clipsList.Count == 1)
            return clipsList[0];

        // Working on a copy keeps the removal of currentClip from shrinking the loaded library.
        // With two clips, one of them current, the other one is always picked.
        List<AudioClip> subList = new List<AudioClip>(clipsList);

        if (currentClip != null)
        {
            subList.Remove(currentClip);
        }
        
        // Random.Range with int bounds excludes the upper bound, so any index in subList can be
        // picked.
        return subList[UnityEngine.Random.Range(0, subList.Count)];
    }

    //Mutes the whole group
    public void ToggleMuteAll(bool val)
    {
        // Sets AudioSource.mute only when the value changes; this is separate from the mixer-level
        // mute in MixerGroupController.
        if(allMuted != val)
        {
            allMuted = val;
            foreach (var item in channels)
                item.mute = val;
        }
    }

    public bool IsPlaying()
    {
        foreach (var item in channels)
            if (item.isPlaying == true)
                return true;
        return false;
    }

    public void StopAll()
    {
        foreach (var item in channels)
        {
            item.Stop();
        }
    }

    public void StopSpecific(int channel)
    {
        channels[channel].Stop();
    }

    public void OnUpdate()
    {
        //Inelegant solution, but just get the transition done.
        if (transitioning)
        {
            bool transitionFinished = false;

            for (int i = 0; i < channels.Count; i++)
            {
                // Each channel keeps its own SmoothDamp velocity between frames, and that velocity
                // is reset to 0 once the channel stops moving.
                float currentVolume = transitionVelocity[i];
                float newValue = Mathf.SmoothDamp(channels[i].volume, targetVolumes[i], ref currentVolume, transitionTime);

                // Snapping near 0 and 1 lets fades finish, since SmoothDamp only approaches its
                // target.
                if (channels[i].volume < targetVolumes[i] && newValue > 0.95f)
                {
                    newValue = 1f;
                }
                else if (channels[i].volume > targetVolumes[i] && newValue < 0.05f)
                {
                    newValue = 0f;
                }

                if (channels[i].volume != newValue)
                {
                    transitionVelocity[i] = currentVolume;
                    channels[i].volume = newValue;
                    // Records that some channel still moved this frame; transitioning is cleared
                    // only after a frame in which no channel changed.
                    transitionFinished = true;
                }
                else
                {
                    transitionVelocity[i] = 0;
                }
            }
            if (!transitionFinished)
                transitioning = false;
        }

        // The controller's fade advances every frame, whether or not the channels are
        // transitioning.
        mixerGroupController.OnUpdate();
    }
}
