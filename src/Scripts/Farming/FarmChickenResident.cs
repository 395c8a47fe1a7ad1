/*
 * Moves a bird that lives in a pen. Settle disables its WildChickenAgent, places it and starts a
 * rest. Update then alternates between resting with an idle or eating animation and walking toward
 * points from the home's RoamPoint. While walking it steers with Separation and rejects steps that
 * leave InMeadow or crowd others. Settle, Detach and OnDestroy keep the enclosure's resident list
 * in step with Home.
 */
using UnityEngine;

namespace Meltatix
{
    [RequireComponent(typeof(WildChickenAgent))]
    public sealed class FarmChickenResident : MonoBehaviour
    {
        Animator animator;
        WildChickenAgent bird;
        Vector3 target;
        float timer, pace;
        bool walking;
        public ChickenEnclosure Home { get; private set; }
        /// <summary>
        /// True only while this component is enabled, has a home and that home's gate is fully
        /// open.
        /// </summary>
        public bool Available { get { return enabled && Home && Home.IsOpen; } }
        public void Settle(ChickenEnclosure home, Vector3 position)
        {
            if (Home) Home.Remove(this);
            Home = home;
            bird = GetComponent<WildChickenAgent>();
            bird.enabled = false;
            animator = GetComponentInChildren<Animator>();
            transform.position = position;
            // pace is a per-bird multiplier that scales both walking speed and animation speed.
            pace = Random.Range(.85f, 1.15f);
            enabled = true;
            Rest();
        }
        public void Detach() { if (Home) Home.Remove(this); Home = null; enabled = false; }
        void Rest()
        {
            walking = false;
            timer = Random.Range(1.5f, 6.5f);
            // There is a 30% chance of eating, and a random start time keeps birds out of sync.
            if (animator) { animator.speed = pace; animator.CrossFade(Random.value < .3f ? "Eating" : "Idle", .15f, 0, Random.value); }
        }
        void Update()
        {
            if (!Home) { enabled = false; return; }
            timer -= Time.deltaTime;
            if (!walking)
            {
                // Rest continues until the timer runs out, or earlier if neighbours push with a
                // squared magnitude of at least 0.02.
                if (timer > 0f && Home.Separation(this).sqrMagnitude < .02f) return;
                target = Home.RoamPoint(this);
                walking = true;
                // A walk is capped at 10 s, after which the bird rests even if it has not arrived.
                timer = 10f;
                if (animator) animator.CrossFade("Walk", .15f, 0, Random.value);
            }
            Vector3 to = target - transform.position; to.y = 0f;
            if (to.magnitude < .1f || timer <= 0f) { Rest(); return; }
            Vector3 direction = (to.normalized + Home.Separation(this) * 2.2f).normalized;
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(direction), 200f * Time.deltaTime);
            // Speed falls to zero when the target is behind, so the bird turns in place at 200°/s
            // before moving.
            float speed = bird.walkSpeed * pace * Mathf.Clamp01(Vector3.Dot(transform.forward, to.normalized));
            // The step is clamped to the remaining distance so the bird never overshoots.
            Vector3 next = transform.position + direction * Mathf.Min(speed * Time.deltaTime, to.magnitude);
            // A blocked step picks a new target, restarts the 10 s cap and skips movement for this
            // frame.
            if (!Home.InMeadow(next) || !Home.ClearOfResidents(next, this)) { target = Home.RoamPoint(this); timer = 10f; return; }
            transform.position = next;
            if (animator) animator.speed = speed / Mathf.Max(.01f, bird.walkCycleSpeed);
        }
        void OnDestroy() { if (Home) Home.Remove(this); }
    }
}
