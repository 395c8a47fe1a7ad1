/*
 * Places two backdrop transforms from inspector values: a cloud layer moved vertically and scaled
 * flat, and a village set on a circle around this object's origin. Enabling or editing only marks
 * the layout dirty, and the next Update applies it, in edit mode too. In play mode Update also
 * spins the sail transform about its local Z axis.
 */
using UnityEngine;

namespace Meltatix
{
    /// <summary>PC-first composition controls for the layered procedural backdrop.</summary>
    [ExecuteAlways]
    public class BackgroundVista : MonoBehaviour
    {
        [Header("Cloud sea beneath the islands")] public float cloudHeight = -35f;
        [Range(0.5f, 2f)] public float cloudSpread = 1f;

        [Header("Distant windmill village")] [Range(70f, 240f)] public float distance = 135f;
        [Range(-180f, 180f)] public float direction = 35f;
        public float villageHeight = -4f;
        [Range(.5f, 2f)] public float villageScale = 1f;

        [Header("Gentle windmill motion")] [Range(0f, 30f)] public float sailSpeed = 9f;

        public Transform cloudLayer, skyVillage, windmillSails;
        /// <summary>
        /// Starts true so the first Update after load lays everything out.
        /// </summary>
        private bool dirty = true;

        private void OnEnable() => dirty = true;
        private void OnValidate() => dirty = true;

        private void Update()
        {
            if (dirty) { dirty = false; Apply(); }
            if (Application.isPlaying && windmillSails)
                windmillSails.Rotate(0, 0, sailSpeed * Time.deltaTime, Space.Self);
        }

        public void Apply()
        {
            if (cloudLayer)
            {
                cloudLayer.localPosition = new Vector3(0, cloudHeight, 0);
                cloudLayer.localScale = new Vector3(cloudSpread, 1, cloudSpread);
            }

            if (skyVillage)
            {
                // Direction is a bearing from local +Z toward +X: for example, 90 degrees at
                // distance 135 places the village at (135, height, 0). The matching yaw turns the
                // village's forward axis outward along that same bearing.
                var bearing = direction * Mathf.Deg2Rad;
                skyVillage.localPosition = new Vector3(
                    Mathf.Sin(bearing) * distance, villageHeight, Mathf.Cos(bearing) * distance);
                skyVillage.localRotation = Quaternion.Euler(0, direction, 0);
                skyVillage.localScale = Vector3.one * villageScale;
            }
        }
    }
}
