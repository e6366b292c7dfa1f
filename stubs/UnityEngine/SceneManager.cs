// Stand-in for Unity's SceneManager and Scene: the one scene is built by code the host registers; loading it
// again destroys every scene object at the start of the next frame and runs the builder anew.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex => 0;
        public string path => "Assets/Scenes/Forge.unity";
    }

    public static class SceneManager
    {
        static Action builder;
        internal static bool reloadRequested;
        static readonly List<AsyncOperation> operations = new List<AsyncOperation>();

        // Stand-in only: stores the builder and loads the scene now (Awake/OnEnable wait until it returns).
        public static void RegisterScene(Action build)
        {
            builder = build;
            PlayerLoop.Load(builder);
        }

        public static Scene GetActiveScene() => new Scene();
        public static void LoadScene(int sceneBuildIndex) => reloadRequested = true;
        public static void LoadScene(string sceneName) => reloadRequested = true;

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            reloadRequested = true;
            var op = new AsyncOperation();
            operations.Add(op);
            return op;
        }

        internal static void Reload()
        {
            reloadRequested = false;
            PlayerLoop.DestroyScene();
            PlayerLoop.Load(builder);
            foreach (var op in operations) op.isDone = true;
            operations.Clear();
        }

        internal static void Reset() { builder = null; reloadRequested = false; operations.Clear(); }
    }
}
