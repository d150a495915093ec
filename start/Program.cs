// The program's start: does the part of Unity's player that is not the game's own code. It sets the
// scene builder, loads the first scene and runs frames until the game calls Application.Quit() or the
// number of frames given with --frames N has run. Exceptions thrown by the game's messages and
// coroutines are logged by the engine stand-in and the frames go on, as in Unity's player.
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace Start
{
    public static class Program
    {
        /// <summary>Length of one frame in seconds (60 frames a second).</summary>
        public const float FrameSeconds = 1f / 60f;

        public static int Main(string[] args)
        {
            int frames = -1;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--frames" && i + 1 < args.Length && int.TryParse(args[i + 1], out frames) && frames >= 0)
                    i++;
                else
                {
                    Console.Error.WriteLine("Usage: Start [--frames N]");
                    return 2;
                }
            }

            Boot();
            for (int frame = 0; !Application.quitRequested && (frames < 0 || frame < frames); frame++)
                RunFrame();
            return 0;
        }

        /// <summary>Sets the scene builder and loads the first scene, as the player does on launch.</summary>
        public static void Boot()
        {
            PlayerLoopDriver.SceneBuilder = GameScene.Build;
            SceneManager.LoadScene(GameScene.FirstScene);
        }

        /// <summary>One frame: a new input frame, then the engine's frame.</summary>
        public static void RunFrame()
        {
            InputSystem.Update();
            PlayerLoopDriver.RunFrame(FrameSeconds);
        }
    }
}
