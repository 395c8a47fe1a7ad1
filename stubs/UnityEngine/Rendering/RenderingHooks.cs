// Stand-in engine hook for the rendering and animation areas: clears their static state when the engine is reset.
namespace UnityEngine
{
    internal static partial class EngineHooks
    {
        static partial void ResetRendering()
        {
            Camera.ClearAll(); Shader.ClearAll(); RenderSettings.ClearAll(); Animator.ResetAll();
            // Gizmos.matrix resets to zeros here; Unity's starts as identity.
            Gizmos.color = new Color(1f, 1f, 1f, 1f); Gizmos.matrix = default;
        }
    }
}
