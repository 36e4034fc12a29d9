// Stand-in for Unity's SceneManager (Unity is not available here): scenes are built in code through the sceneBuilder hook.
using System;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Action<string> sceneBuilder;
        static Scene active;
        static string pendingLoad;

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName)
        {
            // When StandInPlayer.busy is 0 the scene is rebuilt at once, whereas Unity finishes
            // LoadScene in the next frame.
            if (StandInPlayer.busy > 0) pendingLoad = sceneName;
            else LoadNow(sceneName);
        }

        internal static void FlushPending()
        {
            string name = pendingLoad;
            pendingLoad = null;
            if (name != null) LoadNow(name);
        }

        static void LoadNow(string sceneName)
        {
            SceneRegistry.DestroyAll(true);
            active = new Scene { name = sceneName };
            SceneRegistry.suspended++;
            try
            {
                sceneBuilder?.Invoke(sceneName);
            }
            finally
            {
                SceneRegistry.suspended--;
            }
            foreach (GameObject go in SceneRegistry.Snapshot())
            {
                if (go.transform.parent is null) SceneRegistry.Refresh(go);
            }
        }

        internal static void Reset()
        {
            active = default;
            pendingLoad = null;
        }
    }
}
