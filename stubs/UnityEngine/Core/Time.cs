// Stand-in for Unity's UnityEngine.Time (Unity is not on this machine). The clock is advanced by
// PlayerLoopDriver.RunFrame, once a frame, with the frame's real length; deltaTime and time follow
// timeScale, the unscaled values do not. realtimeSinceStartup is the wall clock since the process began.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch sinceStartup = Stopwatch.StartNew();
        static float scale = 1f;

        /// <summary>Scaled seconds since the first frame.</summary>
        public static float time { get; internal set; }

        /// <summary>Scaled length of the current frame in seconds.</summary>
        public static float deltaTime { get; internal set; }

        public static float unscaledTime { get; internal set; }

        public static float unscaledDeltaTime { get; internal set; }

        /// <summary>Number of frames begun so far (0 before the first RunFrame).</summary>
        public static int frameCount { get; internal set; }

        public static float realtimeSinceStartup => (float)sinceStartup.Elapsed.TotalSeconds;

        /// <summary>The fixed step length of Unity's default time settings (src scales speeds by it).</summary>
        public static float fixedDeltaTime => 0.02f;

        public static float timeScale
        {
            get => scale;
            set => scale = value < 0f ? 0f : value;
        }

        /// <summary>Starts a new frame of the given real length.</summary>
        internal static void Advance(float unscaledSeconds)
        {
            if (unscaledSeconds < 0f)
                unscaledSeconds = 0f;
            frameCount++;
            unscaledDeltaTime = unscaledSeconds;
            unscaledTime += unscaledSeconds;
            deltaTime = unscaledSeconds * scale;
            time += deltaTime;
        }
    }
}
