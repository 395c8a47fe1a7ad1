// Stand-in engine hook for the audio area: advances playing sources each frame and clears audio state on reset.
namespace UnityEngine
{
    internal static partial class EngineHooks
    {
        static partial void AdvanceAudio() => AudioSource.AdvanceAll(Time.unscaledDeltaTime);
        static partial void ResetAudio() { AudioSource.ResetAll(); AudioListener.volume = 1f; }
    }
}
