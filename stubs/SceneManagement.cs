// Stand-in for the Unity engine's scene manager (UnityEngine.SceneManagement): the host registers
// a builder per scene name (Engine.RegisterScene); loads and unloads take effect at the end of the
// frame, as the engine's do.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Only isDone is kept here, unlike Unity's AsyncOperation, which also offers progress,
    /// priority, allowSceneActivation and a completed event.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    /// <summary>
    /// Only the name is held here, unlike Unity's Scene, which also gives buildIndex, path,
    /// isLoaded and the root objects.
    /// </summary>
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static readonly List<string> loaded = new List<string>();
        private static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pendingLoads = new List<(string, LoadSceneMode, AsyncOperation)>();
        private static readonly List<(string name, AsyncOperation op)> pendingUnloads = new List<(string, AsyncOperation)>();
        private static readonly Dictionary<GameObject, string> sceneOf = new Dictionary<GameObject, string>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static int loadedSceneCount => loaded.Count;
        public static Scene GetActiveScene() => new Scene { name = loaded.FirstOrDefault() };

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneName, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            pendingLoads.Add((sceneName, mode, op));
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene.name);
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            pendingUnloads.Add((sceneName, op));
            return op;
        }

        internal static void ProcessLoads()
        {
            foreach ((string name, AsyncOperation op) in pendingUnloads.ToList())
            {
                pendingUnloads.RemoveAt(0);
                foreach (GameObject root in sceneOf.Where(p => p.Value == name).Select(p => p.Key).ToList()) { Engine.DestroyNow(root); }
                loaded.Remove(name);
                op.isDone = true;
            }
            while (pendingLoads.Count > 0)
            {
                (string name, LoadSceneMode mode, AsyncOperation op) = pendingLoads[0];
                pendingLoads.RemoveAt(0);
                if (mode == LoadSceneMode.Single)
                {
                    foreach (GameObject root in Engine.roots.Where(r => !r.keptOnLoad).ToList()) { Engine.DestroyNow(root); }
                    loaded.Clear();
                }
                var before = new HashSet<GameObject>(Engine.roots);
                loaded.Add(name);
                Engine.Build(name);
                foreach (GameObject root in Engine.roots.Where(r => !before.Contains(r))) { sceneOf[root] = name; }
                foreach (GameObject gone in sceneOf.Keys.Where(g => !g).ToList()) { sceneOf.Remove(gone); }
                op.isDone = true;
                sceneLoaded?.Invoke(new Scene { name = name }, mode);
            }
        }
    }
}
