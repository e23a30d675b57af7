/*
 * Sets Unity's background loading priority to High, then loads the named scene with
 * SceneManager.LoadScene, replacing the current scenes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PuzzleBlock {
    public static class LoadSceneManager {
        public static void LoadLevelAsyn(string sceneName) {
            Application.backgroundLoadingPriority = ThreadPriority.High;
            SceneManager.LoadScene(sceneName);
        }
    }

}
