using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SlapContest
{
    public class ArenaLoader : MonoBehaviour
    {
        public enum Mode
        {
            [Tooltip("Arena грузится аддитивно и перезагружается целиком")]
            AdditiveScene,

            [Tooltip("Всё в одной сцене, рестарт только респавнит оппонента")]
            SingleScene,
        }

        [SerializeField] private Mode mode = Mode.SingleScene;
        [SerializeField] private string arenaSceneName = "Arena";
        [SerializeField] private bool loadOnStart = true;

        private Scene arenaScene;

        public ArenaMarkers Markers { get; private set; }
        public bool IsBusy { get; private set; }
        public Mode CurrentMode => mode;

        /// <summary>
        /// Unity runs an IEnumerator Start as a coroutine. In SingleScene mode, or when the arena
        /// is already loaded or a reset is loading it, only the markers are looked up.
        /// </summary>
        private IEnumerator Start()
        {
            if (mode == Mode.AdditiveScene && loadOnStart && !IsBusy && !IsArenaLoaded())
            {
                yield return LoadArena();
            }
            else
            {
                RefreshMarkers();
            }
        }

        public IEnumerator ResetArena()
        {
            // True for the whole reset. Callers can poll it while the coroutine runs.
            IsBusy = true;

            if (mode == Mode.AdditiveScene)
            {
                if (IsArenaLoaded())
                {
                    // UnloadSceneAsync can return null, hence the null check in the wait loop.
                    var unload = SceneManager.UnloadSceneAsync(arenaScene);
                    while (unload != null && !unload.isDone) yield return null;
                    // Frees assets left behind by the unloaded arena before it loads again.
                    yield return Resources.UnloadUnusedAssets();
                }
                yield return LoadArena();
            }
            else
            {
                RefreshMarkers();
            }

            IsBusy = false;
        }

        private IEnumerator LoadArena()
        {
            // Without a scene name, markers are searched in whatever is already loaded.
            if (string.IsNullOrEmpty(arenaSceneName))
            {
                Debug.LogWarning("[ArenaLoader] Имя сцены арены не задано.");
                RefreshMarkers();
                yield break;
            }

            var load = SceneManager.LoadSceneAsync(arenaSceneName, LoadSceneMode.Additive);
            while (load != null && !load.isDone) yield return null;

            arenaScene = SceneManager.GetSceneByName(arenaSceneName);
            // Instantiate without a parent puts objects in the active scene. The opponent spawned
            // after this lands in the arena scene and is unloaded with it.
            if (arenaScene.IsValid()) SceneManager.SetActiveScene(arenaScene);

            RefreshMarkers();
        }

        private bool IsArenaLoaded()
        {
            // An arena loaded before this loader, e.g. opened together with it in the editor, is
            // found by name; otherwise the first check would load a second copy.
            if (!arenaScene.IsValid()) arenaScene = SceneManager.GetSceneByName(arenaSceneName);
            return arenaScene.IsValid() && arenaScene.isLoaded;
        }

        private void RefreshMarkers()
        {
            // Searches all loaded scenes and takes the first match. With several ArenaMarkers,
            // which one is picked is not defined.
            Markers = FindFirstObjectByType<ArenaMarkers>();
            if (Markers == null) Debug.LogWarning("[ArenaLoader] ArenaMarkers не найден — оппонент заспавнится в нуле.");
        }
    }
}
