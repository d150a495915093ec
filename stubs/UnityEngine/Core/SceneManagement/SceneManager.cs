// Stand-in for Unity's UnityEngine.SceneManagement.SceneManager (Unity is not on this machine). Scenes
// are not files here: loading one destroys every GameObject not kept by DontDestroyOnLoad and then calls
// PlayerLoopDriver.SceneBuilder with the scene's name to create its objects; their Awake and OnEnable
// run once the builder returns.
// LoadScene outside the frame loop loads at once; during a frame it loads at the start of the next frame,
// as in Unity. LoadSceneAsync loads at the start of the next frame; its AsyncOperation is done then.
using System;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static string pendingScene;
        static AsyncOperation pendingOperation;

        public static void LoadScene(string sceneName)
        {
            if (PlayerLoopDriver.inFrame)
            {
                pendingScene = sceneName;
                pendingOperation = null;
            }
            else
                Load(sceneName);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            pendingScene = sceneName;
            pendingOperation = new AsyncOperation();
            return pendingOperation;
        }

        /// <summary>Carries out the load asked for since the last frame (called by PlayerLoopDriver).</summary>
        internal static void RunPendingLoad()
        {
            if (pendingScene == null)
                return;
            string sceneName = pendingScene;
            AsyncOperation operation = pendingOperation;
            pendingScene = null;
            pendingOperation = null;
            Load(sceneName);
            if (operation != null)
                operation.isDone = true;
        }

        static void Load(string sceneName)
        {
            GameObjectLifecycle.DestroySceneObjects();
            if (PlayerLoopDriver.SceneBuilder == null)
            {
                Debug.LogWarning("No PlayerLoopDriver.SceneBuilder is set: scene " + sceneName + " is empty.");
                return;
            }
            GameObjectLifecycle.suspended++;
            try
            {
                PlayerLoopDriver.SceneBuilder(sceneName);
            }
            finally
            {
                GameObjectLifecycle.suspended--;
            }
            foreach (GameObject gameObject in GameObjectLifecycle.AllGameObjects())
                if (gameObject.transform.parent == null)
                    GameObjectLifecycle.Sync(gameObject);
        }
    }
}
