using UnityEngine;

namespace Meltatix
{
    /// <summary>
    /// Fade-only obstruction relief: no mesh copies, shadow rebakes or collider
    /// array BVHs. The only per-frame work is cheap segment-versus-AABB testing
    /// against a few authored proxies.
    /// </summary>
    [DefaultExecutionOrder(1000)]
    [RequireComponent(typeof(Camera))]
    public class CameraObstructionFade : MonoBehaviour
    {
        /// <summary>
        /// Opacity that blocking targets fade toward.
        /// </summary>
        [Range(.1f, .8f)] public float obstructedOpacity = .25f;

        [Header("Smooth visibility transitions")]
        [Tooltip("Seconds to become see-through when blocking the farmer.")]
        [Range(0f, 1f)] public float fadeOutTime = .18f;
        [Tooltip("Seconds to return to solid once the view is clear.")]
        [Range(0f, 1f)] public float fadeInTime = .35f;
        [Range(0f, 2f)] public float visibilityPadding = .45f;
        public FarmerFollowCamera follow;
        private Camera view;

        private void Awake()
        {
            view = GetComponent<Camera>();
            if (!follow) follow = GetComponent<FarmerFollowCamera>();
        }

        /// <summary>
        /// Use several independent body probes instead of only the collider
        /// pivot. With a high third-person camera, a low/standing open square
        /// can still have the clear central line while readable parts remain
        /// hidden, or vice versa.
        /// </summary>
        public bool BlocksFarmer(CameraFadeTarget item)
        {
            if (!follow || !follow.target) return false;
            // The low/grounded and centre/standing probes catch the body's
            // height. The lateral pair uses the camera's own right axis.
            var feet = follow.target.position + Vector3.up * .15f;
            var centre = follow.target.position + follow.focusOffset;
            var standing = centre + Vector3.up * .8f;
            var lateral = transform.right * .4f;
            // A valid target has a conservative bounding proof before the five
            // segment/box tests. Empty forecourts fail this cheap gate.
            var gatePadding = Mathf.Max((centre - feet).magnitude, .8f) + lateral.magnitude + visibilityPadding;
            if (!item.MightBlock(transform.position, centre, gatePadding)) return false;
            return item.Intersects(transform.position, feet, visibilityPadding) ||
                   item.Intersects(transform.position, centre, visibilityPadding) ||
                   item.Intersects(transform.position, standing, visibilityPadding) ||
                   item.Intersects(transform.position, centre + lateral, visibilityPadding) ||
                   item.Intersects(transform.position, centre - lateral, visibilityPadding);
        }

        /// <summary>
        /// The execution order of 1000 runs this after the follow camera's LateUpdate, so the tests
        /// use this frame's camera position.
        /// </summary>
        private void LateUpdate()
        {
            var ready = view && view.enabled && follow && follow.enabled && follow.target;
            foreach (var item in CameraFadeTarget.Active)
            {
                if (!item) continue;
                // Without a working camera and target, every target is shown solid.
                if (!ready) { item.Restore(); continue; }
                var blocked = BlocksFarmer(item);
                item.Fade(blocked, obstructedOpacity,
                    blocked ? fadeOutTime : fadeInTime, Time.unscaledDeltaTime);
            }
        }

        private void OnDisable()
        {
            foreach (var item in CameraFadeTarget.Active) if (item) item.Restore();
        }
    }
}
