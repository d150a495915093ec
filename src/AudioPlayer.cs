/*
 * Plays sound effects for one game object through a small pool of child audio channels, which
 * PlaySFX hands out in turn. A channel either plays once or keeps regenerating. For a regenerating
 * channel, Update counts down its timer at game speed and replays the clip when the timer runs out
 * and the channel is idle. Channel volume falls off with planar distance from the main camera, and
 * is refreshed every frame when spatial is set. The object deactivates itself once no channel is
 * playing or regenerating, and PlaySFX reactivates it.
 */
using UnityEngine;

/// <summary>
/// Handle playing sound on single game object.
/// </summary>
public class AudioPlayer : MonoBehaviour
{
    public AudioSource[] sfxChannels;
    public bool spatial;

    private Camera mainCamera;
    private float[] timer;
    private bool[] isGenerating;
    private SFXData[] sfxData;
    private int channelCounter;

    private void Awake()
    {
        mainCamera = Camera.main;
        // Any array assigned before Awake is replaced, so the pool always has five channels; the
        // timer, generating-flag and data arrays are sized to match.
        sfxChannels = new AudioSource[5];

        sfxData = new SFXData[sfxChannels.Length];
        timer = new float[sfxChannels.Length];
        isGenerating = new bool[sfxChannels.Length];

        for (int i = 0; i < sfxChannels.Length; i++)
        {
            GameObject go = new GameObject("SFX_Channel_" + i)
            {
                transform =
                {
                    parent = gameObject.transform,
                    localPosition = new Vector3(0, 0, 0)
                }
            };
            AudioSource audioSource = go.AddComponent<AudioSource>();

            // Spatial blend 0 makes each source fully 2D, so distance attenuation comes from
            // UpdateSpatialVolume rather than from the rolloff settings.
            audioSource.spatialBlend = 0;
            audioSource.rolloffMode = AudioRolloffMode.Logarithmic;
            audioSource.minDistance = 1f;
            audioSource.maxDistance = 500;
            audioSource.spread = 0f;
            audioSource.dopplerLevel = 1f;

            // Volume stays at zero until UpdateSpatialVolume first runs in Start.
            audioSource.volume = 0;
            audioSource.playOnAwake = false;
            sfxChannels[i] = audioSource;
            isGenerating[i] = false;
            timer[i] = 0;
            go.gameObject.SetActive(false);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        for (int i = 0; i < sfxChannels.Length; i++)
        {
            // Mixer groups are assigned in Start rather than Awake, so SoundManager.instance must
            // exist by then.
            sfxChannels[i].outputAudioMixerGroup = SoundManager.instance.spatialSFXMixerGroup.GetMixerGroup();
        }
        UpdateSpatialVolume();
    }

    // Update is called once per frame
    void Update()
    {
        if (spatial)
        {
            UpdateSpatialVolume();
        }
        
        for (int i = 0; i < sfxChannels.Length; i++)
        {
            if (isGenerating[i])
            {
                if (timer[i] > 0)
                {
                    // Scaling by the speed multiplier makes the wait follow game time: a 2 second
                    // timer at multiplier 2 runs out after 1 real second.
                    timer[i] -= Time.deltaTime * GameManager.instance.GetGameSpeedMultiplierBySpeedLvl();
                }
                else if (!sfxChannels[i].isPlaying)
                {
                    // A replay waits until the previous clip has finished, and the next wait is
                    // drawn again each time. The timer restarts even when the mixer group is
                    // muted, so generation continues silently.
                    AudioClip clip = SoundManager.instance.GetSFXClip(sfxData[i].clipName, null);
                    sfxChannels[i].clip = clip;
                    if (!SoundManager.instance.spatialSFXMixerGroup.IsMuted())
                    {
                        sfxChannels[i].Play();
                    }
                    timer[i] = sfxData[i].GetRandomizedTimer();
                }
            }
        }
        // Deactivating stops Update from running, so an idle player does no per-frame work until
        // the next PlaySFX.
        if (!IsPlaying())
        {
            gameObject.SetActive(false);
        }
    }

    private bool IsPlaying()
    {
        bool result = false;
        for (int i = 0; i < sfxChannels.Length; i++)
        {
            // True if any channel is either sounding or still scheduled to regenerate.
            result |= sfxChannels[i].isPlaying || isGenerating[i];
        }
        return result;
    }

    /// <summary>
    /// Update volume according to distance from main camera
    /// </summary>
    private void UpdateSpatialVolume()
    {
        // Without a camera, the distance is measured from the world origin.
        Vector3 position = transform.position;
        if (mainCamera != null)
        {
            position = transform.position - mainCamera.transform.position;
        }

        // Only the XY distance counts. Volume falls linearly to zero at 15 units: at a distance of
        // 6 it is 1 - 6/15 = 0.6, and at 15 or more it is 0.
        position.z = 0;
        float dist = position.magnitude;
        float volumeToUpdate = Mathf.Clamp01(1 - (dist / 15f));
        
        if (SoundManager.instance != null)
        {
            for (int i = 0; i < sfxChannels.Length; i++)
            {
                sfxChannels[i].volume = volumeToUpdate;
            }
        }
    }

    public void PlaySFX(SFXData sfxData)
    {
        gameObject.SetActive(true);
        // Channels are used round robin, so the sixth call reuses channel 0 and overwrites its
        // data, timer and clip even if it is still playing.
        this.sfxData[channelCounter] = sfxData;
        
        // A zero maxRangeTimer marks a one-shot sound; any other value starts periodic
        // regeneration with a randomized first delay.
        if (sfxData.maxRangeTimer == 0)
        {
            isGenerating[channelCounter] = false;
        }
        else
        {
            timer[channelCounter] = sfxData.GetRandomizedTimer();
            isGenerating[channelCounter] = true;
        }
        
        AudioClip clip = SoundManager.instance.GetSFXClip(sfxData.clipName, null);
        sfxChannels[channelCounter].gameObject.SetActive(true);
        sfxChannels[channelCounter].clip = clip;
        sfxChannels[channelCounter].loop = sfxData.loop;
        // When the spatial mixer group is muted, the clip is assigned but not started, while the
        // generation state set above still applies.
        if (!SoundManager.instance.spatialSFXMixerGroup.IsMuted())
        {
            sfxChannels[channelCounter].Play();
        }
        
        channelCounter++;
        if (channelCounter >= sfxChannels.Length)
        {
            channelCounter = 0;
        }

        if (spatial)
        {
            UpdateSpatialVolume();
        }
    }

    /// <summary>
    /// Stop generating only cyclical sfx.
    /// </summary>
    public void StopGenerating()
    {
        for (int i = 0; i < sfxChannels.Length; i++)
        {
            isGenerating[i] = false;
            timer[i] = 0;
            // Only looping sources are stopped explicitly; every channel object is deactivated
            // either way.
            if (sfxChannels[i].loop)
            {
                sfxChannels[i].Stop();
            }
            sfxChannels[i].gameObject.SetActive(false);
        }

        if (!IsPlaying())
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Unlike StopGenerating, this leaves the generating flags and timers unchanged and does not
    /// deactivate the player object.
    /// </summary>
    public void StopPlaying()
    {
        for (int i = 0; i < sfxChannels.Length; i++)
        {
            sfxChannels[i].Stop();
            sfxChannels[i].gameObject.SetActive(false);
        }
    }
}
