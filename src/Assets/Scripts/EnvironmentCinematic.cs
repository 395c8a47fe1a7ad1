/*
 * Runs a camera tour that fades to black, swaps from the player camera to a tour camera, animates
 * it and then fades back. PlayTour validates the setup, saves cursor, camera, listener and
 * paused-behaviour state, and starts the clock. Update then moves through fade-out, tour and, once
 * StopTour sets endingAt, fade-back, with RestoreView swapping the cameras back. SamplePose places
 * the camera using one of three sources in priority order: a dolly path, detail shots, or a closed
 * spline through shots and lookTargets. OnGUI draws the letterbox bars and the black overlay whose
 * alpha is the shared fade value.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Meltatix
{
    public sealed class EnvironmentCinematic : MonoBehaviour
    {
        /// <summary>
        /// One dolly move. The camera slides from start to end while its aim slides from lookStart
        /// to lookEnd, using this shot's lens as field of view.
        /// </summary>
        [Serializable]
        public sealed class DetailShot
        {
            public string title;
            public Transform start;
            public Transform end;
            public Transform lookStart;
            public Transform lookEnd;
            [Range(25f, 70f)] public float lens = 45f;
        }

        /// <summary>
        /// Used only when there is no valid dolly. Each shot gets an equal share of duration, in
        /// array order.
        /// </summary>
        public DetailShot[] detailShots;

        public CinematicDollyPath dollyPath;
        public Camera tourCamera;
        public Camera playerCamera;
        public AudioListener tourListener;
        public Behaviour[] pauseDuringTour;
        /// <summary>
        /// Fallback spline nodes. There must be at least four, and lookTargets must match them one
        /// to one.
        /// </summary>
        public Transform[] shots;
        public Transform[] lookTargets;
        [Min(8f)] public float duration = 45f;
        [Range(20f, 75f)] public float fieldOfView = 42f;
        [Min(0.1f)] public float fadeSeconds = 0.65f;
        public bool loop;
        public bool playOnStart;
        public bool letterbox = true;

        /// <summary>
        /// Enabled flags of pauseDuringTour captured by PlayTour, matched by index, so RestoreView
        /// puts back exactly what was on.
        /// </summary>
        bool[] previousEnabled;
        bool cameraWasEnabled;
        bool listenerWasEnabled;
        AudioListener playerListener;
        CursorLockMode previousLock;
        bool previousCursor;
        float elapsed;
        /// <summary>
        /// Unscaled elapsed time at which the fade-back began. It is -1 while no stop is pending.
        /// </summary>
        float endingAt = -1f;
        /// <summary>
        /// Alpha from 0 to 1 of the full-screen black overlay drawn in OnGUI.
        /// </summary>
        float fade;
        /// <summary>
        /// False during the opening fade-out, while the player camera is still rendering.
        /// </summary>
        bool swapped;
        /// <summary>
        /// Smoothed camera angles and SmoothDampAngle velocities, used only on the dolly path.
        /// </summary>
        float smoothYaw;
        float smoothPitch;
        float yawVelocity;
        float pitchVelocity;

        [Tooltip("Softness of cinematic turns in seconds; player camera is unaffected.")]
        [Range(0.1f, 2f)] public float rotationSmoothTime = 0.8f;

        public bool HasDolly => dollyPath && dollyPath.Valid;
        public bool HasDetailShots => detailShots != null && detailShots.Length > 0;
        public bool IsPlaying { get; private set; }

        void Start()
        {
            // The tour camera must start off so that only the player camera renders until a tour
            // swaps them.
            if (tourCamera) tourCamera.enabled = false;
            if (tourListener) tourListener.enabled = false;
            if (playOnStart) PlayTour();
        }

        void Update()
        {
            var keyboard = Keyboard.current;
            if (keyboard != null && keyboard.cKey.wasPressedThisFrame)
            {
                // C toggles the tour. When playing, it only requests the fade-back, as Escape
                // does.
                if (IsPlaying) StopTour();
                else PlayTour();
            }
            if (!IsPlaying) return;
            if (keyboard != null && keyboard.escapeKey.wasPressedThisFrame) StopTour();

            // Unscaled time keeps the tour running while timeScale is paused or zero.
            float dt = Time.unscaledDeltaTime;
            elapsed += dt;
            if (!swapped)
            {
                // Opening phase: the overlay darkens over fadeSeconds, and the cameras swap only
                // once the screen is fully black, hiding the cut.
                fade = Mathf.Clamp01(elapsed / fadeSeconds);
                if (fade >= 1f)
                {
                    playerCamera.enabled = false;
                    if (playerListener) playerListener.enabled = false;
                    tourCamera.enabled = true;
                    if (tourListener) tourListener.enabled = listenerWasEnabled;
                    swapped = true;
                }
                // No pose is sampled until the swap, so the tour clock (tourElapsed) starts at
                // zero on the first visible frame.
                return;
            }

            var tourElapsed = elapsed - fadeSeconds;
            float t = loop ? Mathf.Repeat(tourElapsed / duration, 1f) : Mathf.Clamp01(tourElapsed / duration);
            SamplePose(t);
            // The fade eases back in from black over the first fadeSeconds of the tour.
            fade = 1f - Mathf.Clamp01(tourElapsed / fadeSeconds);
            if (!HasDolly && HasDetailShots && tourElapsed < duration)
            {
                // Without a dolly, each cut between detail shots dips toward black within 0.35 s
                // either side. For example, with duration 45 and 3 shots the interval is 15; at
                // 14.9 s the nearest boundary is 0.1 s away, so fade is 1 - 0.1/0.35 ≈ 0.71.
                float interval = duration / detailShots.Length;
                float local = Mathf.Repeat(tourElapsed, interval);
                fade = Mathf.Max(fade, 1f - Mathf.Clamp01(Mathf.Min(local, interval - local) / 0.35f));
            }
            // A non-looping tour requests its own fade-back once the full duration has played.
            if (!loop && tourElapsed >= duration && endingAt < 0f) StopTour();
            if (endingAt >= 0f)
            {
                // Fade-back: the screen darkens for fadeSeconds, then the player view is restored
                // (each frame of this stretch) while the overlay clears over a second fadeSeconds.
                float backElapsed = elapsed - endingAt;
                fade = Mathf.Clamp01(backElapsed / fadeSeconds);
                if (backElapsed >= fadeSeconds)
                {
                    RestoreView();
                    fade = 1f - Mathf.Clamp01((backElapsed - fadeSeconds) / fadeSeconds);
                }
                // IsPlaying stays true until the overlay has fully cleared, so OnGUI keeps drawing
                // it until then.
                if (backElapsed >= fadeSeconds * 2f)
                {
                    IsPlaying = false;
                    fade = 0f;
                    endingAt = -1f;
                }
            }
        }

        public void PlayTour()
        {
            // A second call while playing is ignored, and both cameras are required.
            if (IsPlaying || !tourCamera || !playerCamera) return;
            if (HasDolly)
            {
                // The dolly is closed only when the tour loops, so a looping tour wraps smoothly
                // back to its start.
                dollyPath.closed = loop;
                dollyPath.Rebuild();
            }
            else if (!HasDetailShots)
            {
                // The spline fallback needs four or more nodes, a matching look target for each,
                // and no missing transforms. Otherwise the tour does not start.
                if (shots == null || shots.Length < 4 || lookTargets == null || lookTargets.Length != shots.Length) return;
                foreach (var shot in shots) if (!shot) return;
                foreach (var look in lookTargets) if (!look) return;
            }
            // Re-clamped at runtime because the Min attributes constrain only inspector edits. A
            // zero duration or fade would divide by zero in Update.
            duration = Mathf.Max(8f, duration);
            fadeSeconds = Mathf.Max(0.1f, fadeSeconds);
            previousLock = Cursor.lockState;
            previousCursor = Cursor.visible;
            previousEnabled = new bool[pauseDuringTour.Length];
            for (int i = 0; i < pauseDuringTour.Length; i++)
                if (pauseDuringTour[i])
                {
                    previousEnabled[i] = pauseDuringTour[i].enabled;
                    pauseDuringTour[i].enabled = false;
                }
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = false;
            cameraWasEnabled = playerCamera.enabled;
            // The player's listener is disabled during the tour so only one AudioListener is
            // active.
            playerListener = playerCamera.GetComponent<AudioListener>();
            listenerWasEnabled = playerListener && playerListener.enabled;
            IsPlaying = true;
            swapped = false;
            elapsed = fade = 0f;
            endingAt = -1f;
            // The camera is placed at the first pose before seeding the smoothed angles from it,
            // so smoothing starts from that pose and not from a stale rotation.
            SamplePose(0f);
            smoothYaw = tourCamera.transform.eulerAngles.y;
            smoothPitch = tourCamera.transform.eulerAngles.x;
            yawVelocity = pitchVelocity = 0f;
        }

        public void StopTour()
        {
            // Repeated stop requests do not restart a fade-back already in progress.
            if (!IsPlaying || endingAt >= 0f) return;
            endingAt = elapsed;
        }

        void RestoreView()
        {
            if (tourCamera) tourCamera.enabled = false;
            if (tourListener) tourListener.enabled = false;
            if (playerCamera) playerCamera.enabled = cameraWasEnabled;
            if (playerListener) playerListener.enabled = listenerWasEnabled;
            // Null until the first PlayTour, which guards a call from OnDisable before any tour.
            if (previousEnabled != null)
                for (int i = 0; i < pauseDuringTour.Length; i++)
                    if (pauseDuringTour[i]) pauseDuringTour[i].enabled = previousEnabled[i];
            Cursor.lockState = previousLock;
            Cursor.visible = previousCursor;
        }

        void OnDisable()
        {
            // Disabling mid-tour restores the player view at once, skipping the fade-back.
            if (IsPlaying) RestoreView();
            IsPlaying = false;
            fade = 0f;
        }

        /// <summary>
        /// Maps normalized time 0–1 to a camera pose. It is public and also runs before the swap,
        /// in which case the raw rotation is used.
        /// </summary>
        public void SamplePose(float normalizedTime)
        {
            if (HasDolly && tourCamera)
            {
                dollyPath.Evaluate(normalizedTime, out var destPos, out var destRot);
                Quaternion rot = destRot;
                // Rotation is smoothed only while the tour camera is actually visible. Pitch and
                // yaw are damped separately, wrapping at 360, and roll is dropped.
                if (Application.isPlaying && IsPlaying && swapped)
                {
                    Vector3 destEuler = destRot.eulerAngles;
                    // The step is capped at 0.1 s so a frame hitch cannot snap the camera through
                    // a large turn.
                    float dt = Mathf.Min(Time.unscaledDeltaTime, 0.1f);
                    smoothYaw = Mathf.SmoothDampAngle(smoothYaw, destEuler.y, ref yawVelocity, rotationSmoothTime, dollyPath.turnSpeed, dt);
                    smoothPitch = Mathf.SmoothDampAngle(smoothPitch, destEuler.x, ref pitchVelocity, rotationSmoothTime, dollyPath.turnSpeed, dt);
                    rot = Quaternion.Euler(smoothPitch, smoothYaw, 0f);
                }
                tourCamera.transform.SetPositionAndRotation(destPos, rot);
                tourCamera.fieldOfView = dollyPath.lens;
                return;
            }
            if (HasDetailShots && tourCamera)
            {
                // Time is split into equal shots. For example, with 3 shots, t = 0.5 gives scaled
                // 1.5, so shot 1 at the halfway point. t = 1 is clamped to the last shot at its
                // end. SmoothStep eases each move in and out.
                float scaled = Mathf.Clamp01(normalizedTime) * detailShots.Length;
                int index = Mathf.Min(detailShots.Length - 1, Mathf.FloorToInt(scaled));
                float t = Mathf.SmoothStep(0f, 1f, scaled - index);
                var shot = detailShots[index];
                if (!shot.start || !shot.end || !shot.lookStart || !shot.lookEnd) return;
                Vector3 pos = Vector3.Lerp(shot.start.position, shot.end.position, t);
                Vector3 target = Vector3.Lerp(shot.lookStart.position, shot.lookEnd.position, t);
                tourCamera.transform.SetPositionAndRotation(pos, Quaternion.LookRotation(target - pos, Vector3.up));
                tourCamera.fieldOfView = shot.lens;
                return;
            }
            if (!tourCamera || shots == null || shots.Length < 4 || lookTargets == null || lookTargets.Length != shots.Length)
                return;
            // Repeat wraps the time, so exactly 1 maps back to the start of segment 0.
            float scaledTime = Mathf.Repeat(normalizedTime, 1f) * shots.Length;
            int segment = Mathf.FloorToInt(scaledTime);
            float localT = scaledTime - segment;
            Vector3 eye = Curve(shots, segment, localT);
            Vector3 focus = Curve(lookTargets, segment, localT);
            tourCamera.transform.SetPositionAndRotation(eye, Quaternion.LookRotation(focus - eye, Vector3.up));
            tourCamera.fieldOfView = fieldOfView;
        }

        /// <summary>
        /// Uniform Catmull-Rom spline through nodes index and index+1, with t = 0 giving b and t =
        /// 1 giving c. Indices wrap modulo count, so the curve is a closed loop. The previous-node
        /// index adds count first so that index 0 does not produce a negative modulo.
        /// </summary>
        static Vector3 Curve(Transform[] nodes, int index, float t)
        {
            int count = nodes.Length;
            var a = nodes[(index + count - 1) % count].position;
            var b = nodes[index % count].position;
            var c = nodes[(index + 1) % count].position;
            var d = nodes[(index + 2) % count].position;
            return 0.5f * ((2f * b) + (-a + c) * t + (2f * a - 5f * b + 4f * c - d) * t * t +
                           (-a + 3f * b - 3f * c + d) * t * t * t);
        }

        void OnGUI()
        {
            if (!IsPlaying) return;
            var previous = GUI.color;
            if (letterbox)
            {
                GUI.color = Color.black;
                // Each letterbox bar covers 6.5% of the screen height, at the top and the bottom.
                float bar = Screen.height * 0.065f;
                GUI.DrawTexture(new Rect(0, 0, Screen.width, bar), Texture2D.whiteTexture);
                GUI.DrawTexture(new Rect(0, Screen.height - bar, Screen.width, bar), Texture2D.whiteTexture);
            }
            if (fade > 0f)
            {
                GUI.color = new Color(0f, 0f, 0f, fade);
                GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Texture2D.whiteTexture);
            }
            GUI.color = previous;
        }

        void OnDrawGizmosSelected()
        {
            // The dolly path is expected to draw its own gizmos, so none are drawn here.
            if (HasDolly) return;
            if (HasDetailShots)
            {
                Gizmos.color = Color.cyan;
                foreach (var shot in detailShots)
                {
                    if (!shot.start || !shot.end || !shot.lookStart || !shot.lookEnd) continue;
                    Gizmos.DrawLine(shot.start.position, shot.end.position);
                    Gizmos.DrawWireSphere(shot.start.position, 0.2f);
                    Gizmos.DrawLine(shot.start.position, shot.lookStart.position);
                    Gizmos.DrawLine(shot.end.position, shot.lookEnd.position);
                }
                return;
            }
            if (shots == null || shots.Length < 4) return;
            foreach (var shot in shots) if (!shot) return;
            Gizmos.color = new Color(0f, 1f, 1f, 0.8f);
            var start = Curve(shots, 0, 0f);
            const int samples = 160;
            for (int i = 1; i <= samples; i++)
            {
                // Samples run x from 0 to shots.Length. The last sample clamps to the final
                // segment at t = 1, which lands on node 0 and closes the drawn loop.
                float x = (i / (float)samples) * shots.Length;
                int index = Mathf.Min(Mathf.FloorToInt(x), shots.Length - 1);
                var point = Curve(shots, index, x - index);
                Gizmos.DrawLine(start, point);
                start = point;
            }
            foreach (var shot in shots) Gizmos.DrawSphere(shot.position, 0.35f);
        }
    }
}
