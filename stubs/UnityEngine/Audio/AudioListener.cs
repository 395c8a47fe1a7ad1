// Stand-in for Unity's AudioListener: the ears of the scene and the global master volume.
namespace UnityEngine
{
    public sealed class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }
}
