/*
 * Runs a scene change behind a full-screen UI Toolkit veil. Load refuses to overlap transitions
 * and creates a persistent host. Run pauses time, fades the veil in, starts the async load, waits
 * for it to finish and for the save system to stop loading, then fades out and destroys the host.
 * OnDestroy is the shared cleanup: it restores the captured time scale, clears Busy and frees the
 * PanelSettings created at runtime.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

namespace Meltatix
{
    // Unhurried screen fade with an optional replacement load. Failure removes
    // itself and restores time without replacing an existing farm save.
    public sealed class FarmSceneTransition : MonoBehaviour
    {
        PanelSettings panel;
        VisualElement veil;
        Label caption;
        float originalTimeScale;
        bool ownsPause;

        /// <summary>
        /// True from a successful Load until the host is destroyed; any second Load in that window
        /// is refused.
        /// </summary>
        public static bool Busy { get; private set; }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatic() => Busy = false;

        public static bool Load(string scene, System.Action failed = null)
        {
            // Returns false with no side effects, so the caller must handle its own failure path.
            if (Busy || !Application.CanStreamedLevelBeLoaded(scene)) return false;
            Busy = true;
            var go = new GameObject("Scene transition — soft fade");
            // Persists the host so the coroutine survives the scene it is replacing.
            DontDestroyOnLoad(go);
            go.AddComponent<FarmSceneTransition>().StartCoroutine(go.GetComponent<FarmSceneTransition>().Run(scene, failed));
            return true;
        }

        IEnumerator Run(string scene, System.Action failed)
        {
            originalTimeScale = Time.timeScale;
            ownsPause = true;
            // Freezes gameplay; Fade uses unscaled time so the veil still animates.
            Time.timeScale = 0f;
            panel = ScriptableObject.CreateInstance<PanelSettings>();
            panel.scaleMode = PanelScaleMode.ScaleWithScreenSize;
            panel.referenceResolution = new Vector2Int(1600, 900);
            panel.themeStyleSheet = Resources.Load<ThemeStyleSheet>("MeltatixTheme");
            var document = gameObject.AddComponent<UIDocument>();
            document.panelSettings = panel;
            // This sorting order is above the home menu's 500, so the veil covers it.
            document.sortingOrder = 10000;
            veil = document.rootVisualElement;
            veil.style.position = Position.Absolute;
            veil.style.left = veil.style.right = veil.style.top = veil.style.bottom = 0;
            veil.style.backgroundColor = new Color(0.075f, 0.1f, 0.08f);
            veil.style.alignItems = Align.Center;
            veil.style.justifyContent = Justify.Center;
            veil.style.opacity = 0f;
            caption = new Label("Opening your little haven…");
            caption.style.fontSize = 28f;
            caption.style.color = new Color(1f, .92f, .74f);
            var font = Resources.Load<Font>("Kalam-Regular");
            if (font) caption.style.unityFontDefinition = FontDefinition.FromFont(font);
            veil.Add(caption);
            yield return Fade(0f, 1f, 0.6f);

            AsyncOperation load = null;
            // Treats a thrown exception and a null operation the same way, as a failed load.
            try { load = SceneManager.LoadSceneAsync(scene); }
            catch (System.Exception e) { Debug.LogException(e); }
            if (load == null)
            {
                // Calls the callback while the veil is still opaque, before it fades and OnDestroy
                // restores time.
                failed?.Invoke();
                yield return Fade(1f, 0f, 0.3f);
                Destroy(gameObject);
                yield break;
            }
            while (!load.isDone) yield return null;
            yield return null; // let FarmSaveSystem enqueue its deferred restore
            yield return null;
            // Waits at most eight real seconds for the save system, then lifts the veil
            // regardless.
            var deadline = Time.realtimeSinceStartup + 8f;
            while (FarmSaveSystem.Loading && Time.realtimeSinceStartup < deadline) yield return null;
            caption.style.display = DisplayStyle.None;
            yield return Fade(1f, 0f, 0.85f);
            Destroy(gameObject);
        }

        IEnumerator Fade(float from, float to, float seconds)
        {
            var elapsed = 0f;
            while (elapsed < seconds)
            {
                elapsed += Time.unscaledDeltaTime;
                // SmoothStep clamps its input, so an elapsed/seconds value past 1 on the last
                // frame still maps to the end value.
                veil.style.opacity = Mathf.Lerp(from, to, Mathf.SmoothStep(0f, 1f, elapsed / seconds));
                yield return null;
            }
            veil.style.opacity = to;
        }

        void OnDestroy()
        {
            // ownsPause is set only after Run has captured the time scale, so a host that never
            // paused leaves time alone.
            if (ownsPause) Time.timeScale = originalTimeScale;
            Busy = false;
            if (panel) Destroy(panel);
        }
    }
}
