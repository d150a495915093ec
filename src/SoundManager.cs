/*
 * Keeps one persistent SoundManager that builds the game's sound groups and mixer controllers from
 * named paths in audioMixer. It advances their fades each frame and chooses music by season. Awake
 * must run before any SoundGroup is used, since each group parents its channels under this
 * instance. Music plays through a one-channel group, so a new track is refused while one is
 * playing unless interrupt is set.
 */
using UnityEngine;
using UnityEngine.Audio;
using static SoundManager;

public class SoundManager : MonoBehaviour
{
    public AudioMixer audioMixer;
    public static SoundManager instance = null;
    public static float distanceCutoff = 15;

    public SoundGroup<SFXName> sfxSoundGroup;
    public SoundGroup<MusicName> musicSoundGroup;
    public SoundGroup<AmbientName> ambientSoundGroup;

    public MixerGroupController allSFXMixerGroup;
    public MixerGroupController spatialSFXMixerGroup;

    void Awake()
    {
        // The first instance survives scene loads. Any later copy destroys its GameObject and
        // returns before building groups.
        if (instance == null)
        {
            DontDestroyOnLoad(this);
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this.gameObject);
            return;
        }



        // FindMatchingGroups(...)[0] throws if nothing matches, so each of these group paths must
        // exist in audioMixer.
        allSFXMixerGroup = new MixerGroupController("AllSFX",
            audioMixer.FindMatchingGroups("ControlAllSFX/UserAllSFX")[0],
            audioMixer.FindMatchingGroups("BaseAllSFX/ControlAllSFX")[0]
            );
        // The SFX controller has no control group, so muting it writes its Volume parameter
        // directly. SFX get 25 channels, ambient 3 and music 1.
        sfxSoundGroup = new SoundGroup<SFXName>("Audio/SFX", 25,
            new MixerGroupController("GlobalSFX",
            audioMixer.FindMatchingGroups("BaseGlobalSFX/GlobalSFX")[0],
            null
            ),
            SFXName.Undefined);

        spatialSFXMixerGroup = new MixerGroupController("SpatialSFX",
            audioMixer.FindMatchingGroups("BaseSpatialSFX/SpatialSFX")[0]
            );

        ambientSoundGroup = new SoundGroup<AmbientName>("Audio/Ambient", 3,
            new MixerGroupController("Ambient",
            audioMixer.FindMatchingGroups("ControlAmbient/DynamicAmbient")[0],
            audioMixer.FindMatchingGroups("BaseAmbient/ControlAmbient")[0]
            ),
            AmbientName.Undefined);

        musicSoundGroup = new SoundGroup<MusicName>("Audio/Music", 1,
            new MixerGroupController("Music",
            audioMixer.FindMatchingGroups("ControlMusic/UserMusic")[0],
            audioMixer.FindMatchingGroups("BaseMusic/ControlMusic")[0]
            ),
            MusicName.Undefined);
    }

    bool playedTransitionalMusic;

    void Start()
    {
        // PlayGameMusic reads 0 as meaning that no music has been started yet.
        musicTimestamp = 0;
    }

    float musicTimestamp;

    public void PlayGameMusic()
    {
        // Seasonal tracks start only in the first 80% of a season and only when the music channel
        // is silent. They repeat after 400 seconds, or at once when musicLoopFlag is set.
        if (WorldTime.GetSeasonProgress(GameManager.instance.GetWorldTime()) < 0.8f && !musicSoundGroup.IsPlaying())
        {
            if (musicTimestamp == 0 || Time.time - musicTimestamp > 400 || musicLoopFlag)
            {
                // Season indexes 0 to 3 map to Spring, Summer, Autumn and Winter; any other index
                // plays nothing.
                uint currentSeason = WorldTime.GetSeasonOfYearIndex(GameManager.instance.GetWorldTime());

                if (currentSeason == 0u)
                    PlayMusic(MusicName.Spring, false);
                else if (currentSeason == 1u)
                    PlayMusic(MusicName.Summer, false);
                else if (currentSeason == 2u)
                    PlayMusic(MusicName.Autumn, false);
                else if (currentSeason == 3u)
                    PlayMusic(MusicName.Winter, false);
            }
        }
    }

    public void PlaySeasonalMusic(SeasonName currentSeason)
    {
        // Plays the transition track once for the given season; ResetSeasonalMusic allows the next
        // one.
        if (!playedTransitionalMusic)
        {
            if (!musicSoundGroup.IsPlaying() || musicLoopFlag)
            {
                playedTransitionalMusic = true;

                if (currentSeason == SeasonName.Spring)
                    PlayMusic(MusicName.SpringToSummer, false);
                else if (currentSeason == SeasonName.Summer)
                    PlayMusic(MusicName.SummerToAutumn, false);
                else if (currentSeason == SeasonName.Autumn)
                    PlayMusic(MusicName.AutumnToWinter, false);
                else if (currentSeason == SeasonName.Winter)
                    PlayMusic(MusicName.WinterToSpring, false);
            }
        }
    }

    public void ResetSeasonalMusic()
    {
        playedTransitionalMusic = false;
    }

    public void PlayMusic(MusicName newMusic, bool loop, float customVolume = 1, bool interrupt = false)
    {
        // The timestamp is taken before PlayClip, so it moves even when the busy channel refuses
        // the track.
        musicTimestamp = Time.time;
        // interrupt maps to blockedByIsPlaying = false, which restarts the single music channel.
        musicSoundGroup.PlayClip(newMusic, null, 0.0001f, -1, !interrupt, true, false, 0, loop, customVolume);
    }

    public AudioClip GetSFXClip(SFXName sfxName, AudioClip currentClip = null)
    {
        return sfxSoundGroup.SelectRandomClip(sfxName, currentClip);
    }

    // Update is called once per frame
    public void Update()
    {
        // While loading, no fades advance and no music is chosen.
        if (!LoadingManager.instance.IsLoading())
        {
            sfxSoundGroup.OnUpdate();
            musicSoundGroup.OnUpdate();
            ambientSoundGroup.OnUpdate();

            spatialSFXMixerGroup.OnUpdate();
            allSFXMixerGroup.OnUpdate();
            if (musicLoopFlag)
            {
                // With the loop flag set, a new seasonal track starts as soon as the previous one
                // ends, within the 80% season limit.
                PlayGameMusic();
            }
        }
    }


    bool musicLoopFlag;

    public void SetMusicLoopFlag(bool val)
    {
        musicLoopFlag = val;
    }

    public bool GetLoopMusicFlag()
    {
        return musicLoopFlag;
    }
}
