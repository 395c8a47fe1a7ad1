// Stand-in for Unity's AnimationClip: a clip of a given length; sampling records the object and time sampled.
namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        [System.NonSerialized] internal GameObject sampledObject;
        [System.NonSerialized] internal float sampledTime;
        internal float clipLength;

        public float length => clipLength;

        public void SampleAnimation(GameObject go, float time) { sampledObject = go; sampledTime = time; }
    }
}
