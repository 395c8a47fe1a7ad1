// Stand-in for Unity's Time, Screen, Application, Cursor and Debug: fixed 1/60 s frames, a 1600x900 screen, logs to standard error.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        internal static double timeD, unscaledD, fixedTimeD;
        internal static bool inFixed;
        static float delta, unscaledDelta;
        internal const float Step = 1f / 60f;

        public static float deltaTime => inFixed ? fixedDeltaTime : delta;
        public static float unscaledDeltaTime => unscaledDelta;
        public static float time => (float)(inFixed ? fixedTimeD : timeD);
        public static float unscaledTime => (float)unscaledD;
        public static float realtimeSinceStartup => (float)unscaledD;
        public static double realtimeSinceStartupAsDouble => unscaledD;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void Advance()
        {
            frameCount++;
            unscaledDelta = Step;
            // Each frame here lasts exactly 1/60 s times timeScale, whereas Unity measures the
            // real time between frames.
            delta = Step * timeScale;
            timeD += 1.0 / 60.0 * timeScale;
            unscaledD += 1.0 / 60.0;
        }

        internal static void ResetState()
        {
            timeD = unscaledD = fixedTimeD = 0; inFixed = false; delta = unscaledDelta = 0f;
            frameCount = 0; timeScale = 1f; fixedDeltaTime = 0.02f;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed values in this stub; Unity reports the current window or display size.
        /// </summary>
        public static int width => 1600;
        public static int height => 900;
    }

    public static class Application
    {
        static string dataPath;
        /// <summary>
        /// Both are always true here, whereas Unity's isFocused turns false when the player loses
        /// focus.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static string persistentDataPath { get => dataPath ??= DefaultPath(); internal set => dataPath = value; }
        public static void OpenURL(string url) => Engine.OpenUrl(url);
        public static void Quit() => Engine.Quit();
        public static bool CanStreamedLevelBeLoaded(string levelName) => SceneManagement.SceneManager.Index(levelName) >= 0;

        internal static string DefaultPath()
        {
            var env = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
            return !string.IsNullOrEmpty(env) ? env : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Meltatix", "Cluckheaven");
        }
    }

    public enum CursorLockMode { None = 0, Locked = 1 }
    public enum CursorMode { Auto = 0 }

    public static class Cursor
    {
        internal static Texture2D m_Texture;
        internal static Vector2 m_Hotspot;
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { m_Texture = texture; m_Hotspot = hotspot; }
        internal static void ResetState() { lockState = CursorLockMode.None; visible = true; m_Texture = null; m_Hotspot = default; }
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + (message ?? "Null"));
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + (message ?? "Null"));
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }
}
