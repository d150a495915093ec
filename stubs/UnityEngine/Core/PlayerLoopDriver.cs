// Part of the Unity stand-in (Unity is not on this machine): the frame loop that Unity's player runs.
// The program's start drives it, one call a frame:
//
//     PlayerLoopDriver.SceneBuilder = sceneName => { /* create that scene's GameObjects */ };
//     SceneManager.LoadScene("MainMenu");                 // builds the first scene at once
//     while (!Application.quitRequested)
//         PlayerLoopDriver.RunFrame(frameSeconds);        // e.g. the measured length of the last frame
//
// RunFrame(deltaSeconds) does, in Unity's order:
//  1. advances Time (frameCount, unscaledDeltaTime/unscaledTime by deltaSeconds, deltaTime/time by
//     deltaSeconds * Time.timeScale);
//  2. carries out a scene load asked for before (SceneManager.LoadScene during a frame, LoadSceneAsync);
//  3. calls Start on every active, enabled MonoBehaviour that has not had it;
//  4. calls Update; 5. resumes the coroutines whose wait is over; 6. calls LateUpdate;
//  with the destroys asked for during each of these phases carried out at its end (Object.Destroy).
// SceneBuilder is the hook that builds a scene's objects (scenes are not files here): SceneManager calls
// it with the scene's name after destroying every object not kept by DontDestroyOnLoad. Awake and
// OnEnable of the objects it creates run when it returns, as when Unity has loaded a scene, so the hook
// can set up fields and references first.
using System;

namespace UnityEngine
{
    public static class PlayerLoopDriver
    {
        /// <summary>Builds the GameObjects of the scene with the given name.</summary>
        public static Action<string> SceneBuilder;

        /// <summary>True while RunFrame runs: Object.Destroy then waits for the end of the phase.</summary>
        internal static bool inFrame { get; private set; }

        /// <summary>Runs one frame of the given real length in seconds.</summary>
        public static void RunFrame(float deltaSeconds)
        {
            if (inFrame)
                throw new InvalidOperationException("RunFrame was called from inside a frame.");
            inFrame = true;
            try
            {
                Time.Advance(deltaSeconds);
                SceneManagement.SceneManager.RunPendingLoad();
                GameObjectLifecycle.FlushDestroys();
                GameObjectLifecycle.RunStarts();
                GameObjectLifecycle.FlushDestroys();
                GameObjectLifecycle.RunUpdates("Update");
                GameObjectLifecycle.FlushDestroys();
                Coroutine.ResumeAll();
                GameObjectLifecycle.FlushDestroys();
                GameObjectLifecycle.RunUpdates("LateUpdate");
                GameObjectLifecycle.FlushDestroys();
            }
            finally
            {
                inFrame = false;
            }
        }
    }
}
