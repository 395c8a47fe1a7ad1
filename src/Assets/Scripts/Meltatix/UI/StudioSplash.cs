/*
 * Shows a splash while the next scene loads in the background, then fades the splash out over the
 * newly activated scene and destroys itself. It survives the scene load so it can finish that
 * fade-out.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Meltatix
{
    /// <summary>Studio opener that preloads the next scene and crossfades into it.</summary>
    public sealed class StudioSplash : MonoBehaviour
    {
        [Min(1f)] public float duration = 3f;
        [Range(.1f, 1f)] public float fadeDuration = .55f;
        public string nextScene = "HomeScreen";
        public CanvasGroup canvasGroup, brandingGroup;

        private IEnumerator Start()
        {
            if (!canvasGroup || !brandingGroup) { Debug.LogError("Assign the splash Canvas groups."); yield break; }
            if (!Application.CanStreamedLevelBeLoaded(nextScene)) { Debug.LogError("Missing splash destination: " + nextScene); yield break; }
            DontDestroyOnLoad(gameObject); canvasGroup.alpha = 1; brandingGroup.alpha = 0;
            AsyncOperation load = SceneManager.LoadSceneAsync(nextScene); load.allowSceneActivation = false;
            float elapsed = 0;
            // Unity holds progress at 0.9 while activation is off, so this loop waits for both the
            // minimum duration and a ready load; unscaled time keeps it running when timeScale is
            // zero.
            while (elapsed < duration || load.progress < .9f) { elapsed += Time.unscaledDeltaTime; brandingGroup.alpha = Mathf.SmoothStep(0, 1, elapsed / fadeDuration); yield return null; }
            load.allowSceneActivation = true;
            while (!load.isDone) yield return null; yield return null;
            elapsed = 0;
            // With fadeDuration at 0.55, alpha reaches 0.5 after 0.275 seconds.
            while (elapsed < fadeDuration) { elapsed += Time.unscaledDeltaTime; canvasGroup.alpha = 1 - Mathf.SmoothStep(0, 1, elapsed / fadeDuration); yield return null; }
            Destroy(gameObject);
        }
    }
}
