/*
 * Keeps ducks and fish moving within a pond. PondHabitat holds a grid of allowed cells and tests
 * whether a point or a straight route stays inside them. Each seeded PondSwimmer alternates
 * between pausing and swimming to a random swim point the habitat approves, and it checks every
 * step against the grid. Each frame it also pins its height to the water and animates its parts.
 * Ducks send ripples to the water component while they move.
 */
using System;
using UnityEngine;

namespace Meltatix
{
    public class PondHabitat : MonoBehaviour
    {
        public float waterHeight;
        public Vector3 gridOrigin;
        public int width, height;
        public float cellSize = .4f;
        public bool[] safeCells;
        public Vector3[] swimPoints;
        public PondWaterInteraction water;
        [Range(.2f, 2f)] public float duckSpeed = .65f;
        [Range(.2f, 3f)] public float fishSpeed = 1f;
        public bool ripples = true;
        /// <summary>
        /// Rounds to the nearest cell and reads the row-major array at z * width + x; any point off
        /// the grid returns false. With origin x 0 and cellSize 0.4, x = 0.5 gives 1.25, which
        /// rounds to cell 1.
        /// </summary>
        public bool Safe(Vector3 p)
        { int x = Mathf.RoundToInt((p.x - gridOrigin.x) / cellSize), z = Mathf.RoundToInt((p.z - gridOrigin.z) / cellSize); return x >= 0 && x < width && z >= 0 && z < height && safeCells[z * width + x]; }
        /// <summary>
        /// Samples the segment every half cell, endpoints included. A 1 m route with cellSize 0.4
        /// gives s = 5 and six samples. When a equals b, s is 0 and Max keeps the divisor at 1, so
        /// only a is tested.
        /// </summary>
        public bool ClearRoute(Vector3 a, Vector3 b)
        { int s = Mathf.CeilToInt(Vector3.Distance(a, b) / (cellSize * .5f)); for (int i = 0; i <= s; i++) if (!Safe(Vector3.Lerp(a, b, i / (float)Mathf.Max(1, s)))) return false; return true; }
    }

    public class PondSwimmer : MonoBehaviour
    {
        public PondHabitat habitat;
        public bool isDuck;
        public int seed;
        public float depth = .18f;
        public Transform visual, head, tail, leftWing, rightWing;
        System.Random rng;
        Vector3 destination;
        float phase, pause, nextRipple, speedVariation, clock;
        bool moving;
        Quaternion headRest, tailRest, leftRest, rightRest;

        void Start()
        {
            Initialize();
        }

        /// <summary>
        /// Rest rotations are captured here, so the parts must be in their rest pose when this
        /// runs. The same seed gives the same sequence of choices.
        /// </summary>
        public void Initialize()
        {
            rng = new System.Random(seed);
            phase = Range(0f, 6.28f);
            clock = 0f;
            pause = Range(0f, 4f);
            speedVariation = Range(.7f, 1.25f);
            moving = false;
            if (head) headRest = head.localRotation;
            if (tail) tailRest = tail.localRotation;
            if (leftWing) leftRest = leftWing.localRotation;
            if (rightWing) rightRest = rightWing.localRotation;
        }

        float Range(float a, float b) => Mathf.Lerp(a, b, (float)rng.NextDouble());
        void Update() { Tick(Time.deltaTime, true); }

        public void Tick(float dt, bool emitRipples)
        {
            if (!habitat || habitat.swimPoints == null || habitat.swimPoints.Length == 0) return;
            // Covers Tick being called before Start.
            if (rng == null) Initialize();
            clock += dt; pause -= dt;
            if (!moving && pause <= 0f)
            {
                // Tries up to 35 random swim points that are 1.2 to 5 m away horizontally and have
                // a clear route. If none fits, the swimmer waits 0.5–1.5 s before trying again.
                for (int attempt = 0; attempt < 35; attempt++)
                {
                    Vector3 p = habitat.swimPoints[rng.Next(habitat.swimPoints.Length)];
                    float d = Vector2.Distance(new Vector2(p.x, p.z), new Vector2(transform.position.x, transform.position.z));
                    if (d > 1.2f && d < 5f && habitat.ClearRoute(transform.position, p)) { destination = p; moving = true; break; }
                }
                if (!moving) pause = Range(.5f, 1.5f);
            }
            if (moving)
            {
                Vector3 pos = transform.position, target = new Vector3(destination.x, pos.y, destination.z), dir = target - pos;
                if (dir.magnitude < .08f) { moving = false; pause = Range(isDuck ? 1f : .2f, isDuck ? 4f : 1.3f); speedVariation = Range(.7f, 1.25f); }
                else
                {
                    Quaternion want = Quaternion.LookRotation(dir.normalized);
                    // The factor 1 - exp(-4dt) keeps the turn rate independent of frame rate.
                    transform.rotation = Quaternion.Slerp(transform.rotation, want, 1f - Mathf.Exp(-dt * 4f));
                    float turnAlignment = Mathf.Clamp01(Vector3.Dot(transform.forward, dir.normalized));
                    // Speed drops to a quarter while the swimmer faces away from or across its
                    // target, and reaches full speed once it is aligned. MoveTowards never
                    // overshoots the target.
                    Vector3 next = Vector3.MoveTowards(pos, target, (isDuck ? habitat.duckSpeed : habitat.fishSpeed) * speedVariation * dt * Mathf.Lerp(.25f, 1f, turnAlignment));
                    // A step that would leave the grid ends the trip with a short pause instead of
                    // moving.
                    if (habitat.Safe(next)) transform.position = next; else { moving = false; pause = .2f; }
                }
            }
            Vector3 p2 = transform.position; p2.y = habitat.waterHeight - (isDuck ? 0f : depth); transform.position = p2;
            float s = clock * (isDuck ? 2.5f : 5f) + phase;
            if (visual)
            {
                visual.localPosition = Vector3.up * (Mathf.Sin(s) * (isDuck ? .035f : .025f));
                visual.localRotation = Quaternion.Euler(isDuck ? Mathf.Sin(s) * 2f : Mathf.Sin(s * .6f) * 3f, 0f, isDuck ? Mathf.Sin(s * .7f) * 3f : 0f);
            }
            if (tail) tail.localRotation = tailRest * Quaternion.Euler(0, Mathf.Sin(s * (moving ? 2 : 1)) * (isDuck ? 9 : 24), 0);
            if (head)
            {
                // Raising a clipped sine to the 6th power gives brief, occasional head dips of up
                // to 35° while idle. The wings below use the 16th power, which gives rarer flicks.
                float dip = !moving ? Mathf.Pow(Mathf.Max(0f, Mathf.Sin(clock * 1.5f + phase)), 6) * 35f : Mathf.Sin(s) * 3f;
                head.localRotation = headRest * Quaternion.Euler(dip, Mathf.Sin(clock * .8f + phase) * (!moving ? 18 : 5), 0);
            }
            float wing = !moving ? Mathf.Pow(Mathf.Max(0f, Mathf.Sin(clock * .8f + phase)), 16f) * 14f : Mathf.Sin(s) * 2f;
            if (leftWing) leftWing.localRotation = leftRest * Quaternion.Euler(0, 0, wing);
            if (rightWing) rightWing.localRotation = rightRest * Quaternion.Euler(0, 0, -wing);
            if (isDuck && moving && emitRipples && habitat.ripples && habitat.water && clock > nextRipple) { nextRipple = clock + .75f; habitat.water.AddRipple(transform.position - transform.forward * .35f, .18f); }
        }
    }
}
