// Stand-in for UnityEngine.SceneManagement: scenes are registered by name as builders
// (StandIn.AddScene) in place of scene assets; no part of the game.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal sealed class Data
        {
            public string name;
            public bool loaded = true;
        }

        internal readonly Data data;
        internal Scene(Data data) { this.data = data; }

        public string name => data?.name;
        public bool isLoaded => data != null && data.loaded;
        public bool IsValid() => data != null && data.loaded;
    }

    public static class SceneManager
    {
        /// <summary>Only additive loads are stood in for; the load is done when this returns.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => StandIn.LoadScene(sceneName);
        public static AsyncOperation UnloadSceneAsync(Scene scene) => StandIn.UnloadScene(scene.data);

        public static Scene GetSceneByName(string name) =>
            new Scene(StandIn.scenes.LastOrDefault(s => s.name == name && s.loaded));

        public static Scene GetActiveScene() => new Scene(StandIn.active);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid()) return false;
            StandIn.active = scene.data;
            return true;
        }
    }
}
