// Stand-in for Unity's SceneManager: the host's build list of scene builders, LoadScene at the end of the frame, LoadSceneAsync over frames.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0 }

    public struct Scene
    {
        internal string m_Name;
        internal int m_Index;
        public string name => m_Name ?? "";
    }

    public static class SceneManager
    {
        internal static readonly List<(string name, Action build)> scenes = new();
        static readonly List<int> loads = new();
        static readonly List<AsyncOperation> ops = new();
        static Scene active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName)
        {
            int i = Index(sceneName);
            if (i < 0) { Missing(sceneName); return; }
            // Outside a frame the scene loads at once, whereas Unity always defers LoadScene to
            // the next frame.
            if (Engine.inFrame) loads.Add(i); else LoadNow(i);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            int i = Index(sceneName);
            if (i < 0) { Missing(sceneName); return null; }
            var op = new AsyncOperation { m_Scene = i };
            ops.Add(op);
            return op;
        }

        static void Missing(string n) => Debug.LogError("Scene '" + n + "' couldn't be loaded because it has not been added to the build settings.");

        internal static int Index(string name) => scenes.FindIndex(s => s.name == name);

        internal static void EndOfFrame()
        {
            if (loads.Count > 0) { var l = loads.ToArray(); loads.Clear(); foreach (var i in l) LoadNow(i); }
            // Async progress rises a fixed 0.3 at each end of frame, capped at 0.9 (0.3, 0.6,
            // 0.9), rather than tracking real loading work.
            foreach (var op in ops.ToArray())
            {
                if (op == ops[0] && op.m_Progress >= 0.9f && op.allowSceneActivation)
                {
                    ops.Remove(op);
                    LoadNow(op.m_Scene);
                    op.m_Progress = 1f; op.isDone = true;
                }
                else op.m_Progress = Math.Min(0.9f, op.m_Progress + 0.3f);
            }
        }

        // Unloads every object not kept by DontDestroyOnLoad, builds the scene, wakes its objects, then fires sceneLoaded.
        internal static void LoadNow(int i, bool unload = true)
        {
            if (unload) Engine.UnloadScene();
            active = new Scene { m_Name = scenes[i].name, m_Index = i };
            Engine.suspend++;
            try { scenes[i].build(); }
            finally { Engine.suspend--; }
            Engine.ActivateAll();
            if (sceneLoaded == null) return;
            foreach (UnityAction<Scene, LoadSceneMode> h in sceneLoaded.GetInvocationList())
                try { h(active, LoadSceneMode.Single); } catch (Exception e) { Debug.LogException(e); }
        }

        internal static void ResetState() { sceneLoaded = null; scenes.Clear(); loads.Clear(); ops.Clear(); active = default; }
    }
}
