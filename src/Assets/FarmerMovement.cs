/*
 * Moves the farmer through a CharacterController with WASD relative to the camera's horizontal
 * facing, with Shift to run, gravity and a fall-respawn fallback. Update reads input (zeroed while
 * a HUD modal is open), eases horizontal velocity toward the target speed, turns the body toward
 * the input direction, applies gravity and moves. It then derives the actual ground speed from the
 * position change to drive the animator. Respawn restores the pose recorded in Awake and clears
 * both velocities.
 */
using Meltatix;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Meltatix
{
    [RequireComponent(typeof(CharacterController))]
    public sealed class FarmerMovement : MonoBehaviour
    {
        public Transform movementCamera;
        public Animator animator;
        [Min(0.1f)] public float walkSpeed = 2.4f;
        [Min(0.1f)] public float runSpeed = 4.8f;
        public float acceleration = 15f;
        public float turnSpeed = 720f;
        public float gravity = -24f;
        public float respawnDrop = 12f;

        /// <summary>
        /// Measured from the real displacement after collisions, so it falls below the requested
        /// speed when the farmer is blocked.
        /// </summary>
        public float ActualSpeed { get; private set; } = 0f;
        public Vector2 LastInput { get; private set; } = Vector2.zero;
        public int LastKeyboardId { get; private set; } = -1;
        public CollisionFlags LastCollision { get; private set; } = CollisionFlags.None;
        static readonly int Speed = Animator.StringToHash("Speed");
        static readonly int WalkCadence = Animator.StringToHash("WalkCadence");
        static readonly int RunCadence = Animator.StringToHash("RunCadence");

        CharacterController controller;
        Vector3 horizontalVelocity;
        float verticalVelocity;
        Vector3 spawnPosition;
        Quaternion spawnRotation;

        void Awake()
        {
            controller = GetComponent<CharacterController>();
            // Zero so that small per-frame moves are never discarded by the controller.
            controller.minMoveDistance = 0f;
            // The spawn pose is wherever the farmer starts in the scene, and Respawn returns here.
            spawnPosition = transform.position;
            spawnRotation = transform.rotation;
            if (!animator) animator = GetComponentInChildren<Animator>();
            if (!movementCamera && Camera.main) movementCamera = Camera.main.transform;
            if (animator) animator.applyRootMotion = false;
        }

        void Update()
        {
            float delta = Time.deltaTime;
            if (delta <= 0f) return;

            var keyboard = Keyboard.current;
            var input = Vector2.zero;
            bool shift = false;
            if (keyboard != null && !MeltatixHUD.Modal)
            {
                input.x = (keyboard.dKey.isPressed ? 1f : 0f) - (keyboard.aKey.isPressed ? 1f : 0f);
                input.y = (keyboard.wKey.isPressed ? 1f : 0f) - (keyboard.sKey.isPressed ? 1f : 0f);
                shift = keyboard.leftShiftKey.isPressed || keyboard.rightShiftKey.isPressed;
            }

            // Diagonal input such as (1,1) is cut to length 1, so diagonal movement is no faster
            // than straight movement.
            input = Vector2.ClampMagnitude(input, 1f);
            LastInput = input;
            LastKeyboardId = keyboard != null ? keyboard.deviceId : -1;
            Vector3 forward = movementCamera
                ? Vector3.ProjectOnPlane(movementCamera.forward, Vector3.up).normalized
                : Vector3.forward;
            // A camera looking straight down projects to almost nothing on the ground plane, so
            // world forward is used instead.
            if (forward.sqrMagnitude < 0.01f) forward = Vector3.forward;
            Vector3 right = Vector3.Cross(Vector3.up, forward);
            Vector3 desiredDirection = forward * input.y + right * input.x;
            Vector3 targetHorizontal = desiredDirection * (shift ? runSpeed : walkSpeed);
            // acceleration is a change in speed per second. At 15, going from rest to a run speed
            // of 4.8 takes 0.32 s.
            horizontalVelocity = Vector3.MoveTowards(horizontalVelocity, targetHorizontal, acceleration * delta);

            if (desiredDirection.sqrMagnitude > 0.001f)
            {
                transform.rotation = Quaternion.RotateTowards(
                    transform.rotation, Quaternion.LookRotation(desiredDirection), turnSpeed * delta);
            }

            // Grounded downward speed resets to -2 rather than 0, so the controller keeps pressing
            // into the ground and stays grounded. Fall speed is capped at -40.
            if (controller.isGrounded && verticalVelocity < 0f) verticalVelocity = -2f;
            verticalVelocity = Mathf.Max(verticalVelocity + gravity * delta, -40f);

            Vector3 before = transform.position;
            LastCollision = controller.Move((horizontalVelocity + Vector3.up * verticalVelocity) * delta);
            ActualSpeed = Vector3.ProjectOnPlane(transform.position - before, Vector3.up).magnitude / delta;

            if (animator)
            {
                animator.SetFloat(Speed, ActualSpeed, 0.06f, delta);
                // Cadences scale with speed relative to 1.5 and 3.2 and stay within 0.15–2.5. At
                // walk speed 2.4 the walk cadence is 1.6.
                animator.SetFloat(WalkCadence, Mathf.Clamp(ActualSpeed / 1.5f, 0.15f, 2.5f));
                animator.SetFloat(RunCadence, Mathf.Clamp(ActualSpeed / 3.2f, 0.15f, 2.5f));
            }

            // Failure fallback: if the farmer drops far below the spawn,
            // restore the controlled spawn rather than letting the farmer fall.
            if (transform.position.y < spawnPosition.y - respawnDrop)
                Respawn();
        }

        public void Respawn()
        {
            // The controller is disabled around the teleport because an enabled
            // CharacterController can override a direct change to the transform.
            controller.enabled = false;
            transform.SetPositionAndRotation(spawnPosition, spawnRotation);
            controller.enabled = true;
            horizontalVelocity = Vector3.zero;
            verticalVelocity = 0f;
            if (animator) animator.SetFloat(Speed, 0f);
        }

        void OnDisable()
        {
            horizontalVelocity = Vector3.zero;
            verticalVelocity = 0f;
        }
    }
}
