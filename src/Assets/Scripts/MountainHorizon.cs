/*
 * Pushes horizon mountain settings into global shader properties, so every shader reading them
 * draws the same silhouettes. Apply runs on enable and on each inspector edit. Disabling zeroes
 * the settings vector, whose first component Apply sets to 1.
 */
using UnityEngine;

namespace Meltatix
{
    /// <summary>
    /// Very large, 360-degree layered mountain silhouettes.
    /// </summary>
    [ExecuteAlways]
    public class MountainHorizon : MonoBehaviour
    {
        [Header("360-degree layered mountain silhouettes")]
        [Range(-.6f, .3f)] public float horizonHeight = -.12f;
        [Range(.03f, .5f)] public float mountainHeight = .22f;
        // A full-radius cyclorama may rotate independently. Keep it at zero by
        // default; changing sky orientation must not dislocate terrain.
        [Range(0f, 360f)] public float rotation = 0f;
        /// <summary>
        /// Sent as a float in the shape vector, together with haze and lowerFade.
        /// </summary>
        public int seed = 17;

        [Header("Atmospheric colours — far to near")]
        public Color distantColour = new Color(.49f, .67f, .77f, 1f);
        public Color middleColour = new Color(.39f, .57f, .69f, 1f);
        public Color nearColour = new Color(.31f, .48f, .6f, 1f);
        [Range(0f, 1f)] public float haze = .3f;
        [Tooltip("How far below the horizon the mountains dissolve back into the sky.")]
        [Range(.2f, 1f)] public float lowerFade = .75f;

        private void OnEnable() { Apply(); }
        private void OnValidate() { Apply(); }

        public void Apply()
        {
            // Rotation is passed in radians.
            Shader.SetGlobalVector("_MountainSettings", new Vector4(1f, horizonHeight, mountainHeight, rotation * Mathf.Deg2Rad));
            Shader.SetGlobalVector("_MountainShape", new Vector4(seed, haze, lowerFade, 0));
            // Colours are converted to linear space before being sent.
            Shader.SetGlobalColor("_MountainFar", distantColour.linear);
            Shader.SetGlobalColor("_MountainMiddle", middleColour.linear);
            Shader.SetGlobalColor("_MountainNear", nearColour.linear);
        }

        private void OnDisable()
        {
            // Only the settings vector is cleared; shape and colour globals keep their last
            // values.
            Shader.SetGlobalVector("_MountainSettings", Vector4.zero);
        }
    }
}
