// Stand-in engine hook for the animation area: advances animator transitions after LateUpdate.
namespace UnityEngine
{
    internal static partial class EngineHooks
    {
        static partial void AdvanceAnimation() => Animator.AdvanceAll(Time.deltaTime);
    }
}
