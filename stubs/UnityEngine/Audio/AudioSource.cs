// Stand-in for Unity's UnityEngine.AudioClip, AudioSource and AudioRolloffMode (Unity is not on
// this machine): nothing is heard. A source keeps its settings and its play state: it is playing
// from Play until Stop, and a clip of known length that does not loop ends after that many
// seconds of real time, as audio plays on regardless of the game's time scale.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        AudioClip() { }

        /// <summary>A clip of lengthSamples samples per channel at frequency samples a second, as an audio asset brings it.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };

        /// <summary>The clip's length in seconds; 0 when it is not known.</summary>
        public float length { get; private set; }
    }

    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2,
    }

    public class AudioSource : Behaviour
    {
        float sourceVolume = 1f;
        // The play state is not part of a copy (Instantiate), as in Unity.
        [NonSerialized]
        bool playing;
        [NonSerialized]
        long playStart;

        public AudioClip clip { get; set; }

        public float volume
        {
            get => sourceVolume;
            set => sourceVolume = Mathf.Clamp01(value);
        }

        public bool loop { get; set; }

        public bool mute { get; set; }

        public bool playOnAwake { get; set; } = true;

        public float spatialBlend { get; set; }

        public AudioRolloffMode rolloffMode { get; set; }

        public float minDistance { get; set; } = 1f;

        public float maxDistance { get; set; } = 500f;

        public float spread { get; set; }

        public float dopplerLevel { get; set; } = 1f;

        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying
        {
            get
            {
                if (playing && !loop && clip != null && clip.length > 0f
                    && (Stopwatch.GetTimestamp() - playStart) / (double)Stopwatch.Frequency >= clip.length)
                    playing = false;
                return playing;
            }
        }

        /// <summary>Starts the clip from its beginning; without a clip nothing plays.</summary>
        public void Play()
        {
            playing = clip != null;
            playStart = Stopwatch.GetTimestamp();
        }

        public void Stop()
        {
            playing = false;
        }
    }
}
