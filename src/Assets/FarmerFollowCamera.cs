/*
 * Third-person follow camera that orbits a target with the mouse, smooths the focus point and
 * moves in when geometry blocks the view. Each LateUpdate first settles mouse capture through
 * UpdateMouseCapture, which tracks HUD modals, Escape, Tab and window focus. It then rotates
 * offset by the mouse delta, but only while the cursor is captured. The focus trails the target
 * with SmoothDamp. SafeDistance sphere-casts along both the focus lag and the offset, so the
 * camera stops short of walls, snapping in at once and easing back out. Snap resets all smoothing
 * and runs at start and whenever the target ends up more than 30 units from the smoothed focus.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Meltatix
{
    [RequireComponent(typeof(Camera))]
    public sealed class FarmerFollowCamera : MonoBehaviour
    {
        public Transform target;
        /// <summary>
        /// offset holds both the orbit direction and the full distance. Orbiting rotates it but
        /// keeps its length, and cameraDistance is the possibly shortened length actually used.
        /// </summary>
        public Vector3 offset = new Vector3(0f, 10f, -10f);
        public Vector3 focusOffset = new Vector3(0f, 1.1f, 0f);
        public float smoothTime = 0.16f;

        [Min(0f)] public float mouseSensitivity = 0.15f;
        /// <summary>
        /// Pitch limits are in degrees. A maxPitch below minPitch is treated as equal to minPitch.
        /// </summary>
        [Range(5f, 80f)] public float minPitch = 15f;
        [Range(5f, 85f)] public float maxPitch = 75f;

        [Header("Camera collision")]
        public LayerMask obstacleLayers = ~0;
        [Min(0.05f)] public float collisionRadius = 0.3f;
        [Min(0f)] public float wallPadding = 0.08f;
        [Min(0.01f)] public float returnSmoothTime = 0.25f;
        /// <summary>
        /// cameraDistance is the current collision-limited distance along offset, and
        /// distanceVelocity is its SmoothDamp velocity.
        /// </summary>
        float cameraDistance;
        float distanceVelocity;
        Camera viewCamera;
        Vector3 velocity;
        /// <summary>
        /// Smoothed focus point that lags the target. velocity is its SmoothDamp velocity.
        /// </summary>
        Vector3 followedFocus;
        /// <summary>
        /// orbiting is true while the cursor is locked for looking. cursorReleased is the player's
        /// choice to free the mouse.
        /// </summary>
        bool orbiting;
        bool cursorReleased;
        // Dialogs toggle UnityEngine.Cursor; detect the transition so closing a
        // dialog restores whatever mouse state the player had before it opened.
        bool wasModal;
        // The released state captured when a modal opens.
        bool cursorReleasedBeforeMenu;

        void OnEnable() { wasModal = false; orbiting = false; }
        void Start() => Snap();

        /// <summary>
        /// Places the camera at once with no lag: the focus jumps to the target, the distance is
        /// recomputed from scratch and both velocities are zeroed.
        /// </summary>
        public void Snap()
        {
            if (!target) return;
            followedFocus = target.position + focusOffset;
            viewCamera = GetComponent<Camera>();
            cameraDistance = SafeDistance(followedFocus, offset.normalized, offset.magnitude);
            distanceVelocity = 0f;
            PlaceCamera(followedFocus);
            velocity = Vector3.zero;
        }

        void LateUpdate()
        {
            if (!target) return;
            var mouse = Mouse.current;
            bool releaseToggle = Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame;
            bool tabToggle = Keyboard.current != null && Keyboard.current.tabKey.wasPressedThisFrame;
            bool modal = MeltatixHUD.Modal;
            bool startedCapture = UpdateMouseCapture(Application.isFocused, modal, releaseToggle, tabToggle, mouse != null);
            if (orbiting && mouse != null && !startedCapture)
            {
                var look = mouse.delta.ReadValue() * mouseSensitivity;
                float distance = Mathf.Max(offset.magnitude, 0.1f);
                // Yaw and pitch are recovered from the current offset every frame: yaw from its
                // horizontal direction, pitch from the asin of its height over its length.
                // Example: offset (0,10,-10) gives yaw 0 and pitch 45, and rebuilding from those
                // angles with length 14.14 gives (0,10,-10) back.
                float yaw = Mathf.Atan2(-offset.x, -offset.z) * Mathf.Rad2Deg + look.x;
                float pitch = Mathf.Asin(Mathf.Clamp(offset.y / distance, -1f, 1f)) * Mathf.Rad2Deg;
                // A positive mouse y lowers the pitch, which brings the camera down.
                pitch = Mathf.Clamp(pitch - look.y, minPitch, Mathf.Max(minPitch, maxPitch));
                offset = Quaternion.Euler(pitch, yaw, 0f) * Vector3.back * distance;
            }

            var focus = target.position + focusOffset;
            // 900 is 30 squared, so a focus jump of more than 30 units snaps the camera instead of
            // sweeping it through the world.
            if ((focus - followedFocus).sqrMagnitude > 900f) { Snap(); return; }
            followedFocus = Vector3.SmoothDamp(followedFocus, focus, ref velocity, smoothTime);
            // The cast runs from the true focus back toward the lagging one and stops at the first
            // obstacle. This keeps the orbit origin on the target's side of any wall between the
            // two.
            Vector3 direction = followedFocus - focus;
            Vector3 safeFocus = focus;
            if (direction.sqrMagnitude > 0.000001f)
                safeFocus += direction.normalized * SafeDistance(focus, direction.normalized, direction.magnitude);
            float desired = SafeDistance(safeFocus, offset.normalized, offset.magnitude);
            // An obstruction pulls the camera in instantly and resets the velocity. Clearing one
            // eases the camera back out over returnSmoothTime, capped at desired so the easing
            // never passes a new obstacle.
            if (desired < cameraDistance)
            {
                cameraDistance = desired;
                distanceVelocity = 0f;
            }
            else
                cameraDistance = Mathf.Min(desired, Mathf.SmoothDamp(
                    cameraDistance, desired, ref distanceVelocity, returnSmoothTime));
            PlaceCamera(safeFocus);
        }

        /// <summary>
        /// Radius of a sphere around the camera position that encloses the near-clip rectangle. For
        /// a 60° FOV, 16:9 aspect and near plane 0.3, the half height is about 0.173, the half
        /// width about 0.308 and the radius about 0.46. Orthographic cameras use just the near
        /// distance. The result never drops below collisionRadius.
        /// </summary>
        float ProbeRadius()
        {
            if (!viewCamera) viewCamera = GetComponent<Camera>();
            float halfHeight = viewCamera.orthographic
                ? 0f
                : viewCamera.nearClipPlane * Mathf.Tan(
                    viewCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfWidth = halfHeight * viewCamera.aspect;
            float radius = Mathf.Sqrt(
                halfHeight * halfHeight + halfWidth * halfWidth +
                viewCamera.nearClipPlane * viewCamera.nearClipPlane);
            return Mathf.Max(collisionRadius, radius);
        }

        /// <summary>
        /// Returns how far along direction the probe sphere can travel before a hit, minus
        /// wallPadding and never below zero. Zero or tiny distances return 0 without casting.
        /// </summary>
        float SafeDistance(Vector3 origin, Vector3 direction, float distance)
        {
            if (distance <= 0.00001f) return 0f;
            float safe = distance;
            // Sweep the same near-plane footprint used by the renderer.
            var hits = Physics.SphereCastAll(
                origin, ProbeRadius(), direction, distance, obstacleLayers,
                QueryTriggerInteraction.Ignore);
            foreach (var hit in hits)
            {
                if (!hit.collider) continue;
                // Hits on the target, on this camera, or on their children are ignored. So are
                // fade-target colliders while an enabled CameraObstructionFade sits on this
                // camera, which leaves those objects between camera and target instead of
                // shortening the distance.
                if (target && (hit.transform == target || hit.transform.IsChildOf(target))) continue;
                if (hit.transform == transform || hit.transform.IsChildOf(transform)) continue;
                var fade = GetComponent<CameraObstructionFade>();
                var fadeTarget = hit.collider.GetComponentInParent<CameraFadeTarget>();
                if (fade && fade.enabled && fadeTarget && fadeTarget.isActiveAndEnabled)
                    continue;
                safe = Mathf.Min(safe, Mathf.Max(0f, hit.distance - wallPadding));
            }
            return safe;
        }

        void PlaceCamera(Vector3 focus)
        {
            // The position uses offset's direction with cameraDistance rather than offset's
            // length, so the collision shortening applies. Rotation is skipped for a zero offset,
            // which has no direction to look along.
            transform.position = focus + offset.normalized * cameraDistance;
            if (offset.sqrMagnitude > 0.000001f)
                transform.rotation = Quaternion.LookRotation(-offset, Vector3.up);
        }

        void ReleaseCursor()
        {
            orbiting = false;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        // Modals force the cursor visible with CursorLockMode.None. (LateUpdate
        // would otherwise relock the mouse while a modal is active.) Returns true
        // only on the frame capture starts, so that frame skips the orbit.

        bool UpdateMouseCapture(bool focused, bool modal, bool escape,
                                bool toggle, bool hasMouse)
        {
            // Escape and Tab are read only when no modal is open and none closed this frame. In
            // the closing frame, the restored pre-modal value wins instead.
            bool restoring = wasModal && !modal;
            if (modal && !wasModal)
                cursorReleasedBeforeMenu = cursorReleased;
            if (restoring)
                cursorReleased = cursorReleasedBeforeMenu;
            if (!modal && !restoring)
            {
                if (escape) cursorReleased = true;
                else if (toggle) cursorReleased = !cursorReleased;
                else if (orbiting && Cursor.lockState != CursorLockMode.Locked)
                    cursorReleased = true;
            }

            wasModal = modal;
            // Example: focused window, mouse present, no modal, not released and not yet orbiting
            // makes both capture and startedCapture true, so this frame locks the cursor and skips
            // the look input.
            bool capture = focused && hasMouse && !modal && !cursorReleased;
            bool startedCapture = capture && !orbiting;
            if (!capture)
            {
                // The release runs only when the cursor is not already free and visible, so a free
                // cursor is not rewritten every frame.
                if (orbiting || Cursor.lockState != CursorLockMode.None ||
                    !Cursor.visible)
                    ReleaseCursor();
                return false;
            }

            orbiting = true;
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            return startedCapture;
        }

        void OnApplicationFocus(bool focused)
        {
            if (focused) return;
            // Both flags are set, so neither refocusing the window nor closing a modal recaptures
            // the mouse. After that, only Tab captures it again.
            cursorReleased = true;
            cursorReleasedBeforeMenu = true;
            ReleaseCursor();
        }

        void OnDisable() => ReleaseCursor();
    }
}
