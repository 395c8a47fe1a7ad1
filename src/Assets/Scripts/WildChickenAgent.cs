/*
 * Simulates a field of wild birds that roam, rest, eat, flee from the player and can be caught and
 * released. WildChickenPopulation spawns agents around meadow or tall-grass homes and answers
 * their ground queries: Surface, Clear, PathClear and AwayFromHouse. It also respawns caught or
 * destroyed birds on timers, stored as absolute times and saved as remaining seconds. Each
 * WildChickenAgent does nothing in Update until Initialize sets its population, which both Spawn
 * and Release call. Its Update then runs, in priority order, a scripted hop flight, a panic check,
 * grain following, fleeing, resting and walking, and LateUpdate overlays procedural wing flaps.
 * ChickenAnimation drives an animator from ground speed, but Initialize disables it on wild
 * agents.
 */
using System.Collections.Generic;
using UnityEngine;
using Meltatix;

namespace Meltatix
{
/// <summary>Shy wild land bird.</summary>
public sealed class WildChickenAgent : MonoBehaviour
{
    /// <summary>
    /// Wing bones found by name in Initialize; LateUpdate skips all flapping if either one is
    /// missing.
    /// </summary>
    Transform leftWing, rightWing;
    /// <summary>
    /// flapWeight (0 to 1) blends the procedural wing angle over the animated pose, flapPhase keeps
    /// birds out of step, and nextDodge limits how often a running bird picks a new flee target.
    /// </summary>
    float flapWeight, flapPhase, nextDodge;
    /// <summary>
    /// Spawn sets fierce for forest populations.
    /// </summary>
    public bool fierce, deliveryRewardClaimed;
    /// <summary>
    /// encounterRolled allows one panic-flight roll per approach and is cleared once the player is
    /// more than 5.5 units away.
    /// </summary>
    bool airborne, encounterRolled;
    /// <summary>
    /// flightClock is the time into the current hop; nextFlight is the earliest time of the next
    /// panic roll.
    /// </summary>
    float flightClock, nextFlight;
    Vector3 flightStart, flightEnd;
    /// <summary>
    /// A hop lasts 0.85 s and peaks 0.85 units above the straight line between start and end.
    /// </summary>
    const float FlightDuration = 0.85f, FlightHeight = 0.85f;
    WildChickenPopulation population;
    /// <summary>
    /// home is the centre of the roaming disk; target is the current walk destination.
    /// </summary>
    Vector3 home, target;
    public float walkSpeed = 0.65f, runSpeed = 1.65f;
    /// <summary>
    /// Ground speed at which each clip plays at animator speed 1; Update divides the measured speed
    /// by these.
    /// </summary>
    public float walkCycleSpeed = 0.125f, runCycleSpeed = 0.453f;
    public float alertRadius = 3.2f;
    [Header("Chase challenge")]
    [Range(1f, 1.35f)] public float chaseSpeedMultiplier = 1.13f;
    /// <summary>
    /// Added to the population's escapeFlightChance, with the sum capped at 0.65.
    /// </summary>
    [Range(0f, .2f)] public float extraHopChance = .08f;
    Animator animator;
    /// <summary>
    /// timer counts down the current walk or rest, eatAfter gates the eating pose, fleeAfter
    /// rate-limits starting to flee, personality scales move speed, and restPace scales the idle
    /// animation speed.
    /// </summary>
    float timer, eatAfter, fleeAfter, personality, currentSpeed, restPace;
    bool moving, running, caught;
    /// <summary>
    /// The last state crossfaded, so that Play ignores a repeat instead of restarting the clip.
    /// </summary>
    string state;
    /// <summary>
    /// Per-bird generator seeded from a fresh Guid, so that birds spawned together draw different
    /// numbers.
    /// </summary>
    System.Random random;
    /// <summary>
    /// While this time lies ahead, the bird ignores the player and grain and refuses further yield
    /// requests.
    /// </summary>
    float truckYieldUntil;
    float grainUntil;
    Vector3 grainTarget;
    public WildChickenPopulation Owner => population;
    /// <summary>True only while this bird is running toward a target and not caught.</summary>
    public bool IsFleeing => running && moving && !caught;
    public bool IsAirborne => airborne;
    /// <summary>
    /// Changes only the animation, not the caught flag or movement; the speed reset is needed
    /// because walking sets animator.speed from measured movement.
    /// </summary>
    public void SetStruggling(bool value)
    {
        if (animator)
        {
            animator.speed = 1f;
            Play(value ? "WingFlap" : "Idle");
        }
    }
    public bool IsCaught => caught;
    /// <summary>
    /// While true, the bird walks to grainTarget and ignores the player.
    /// </summary>
    public bool Distracted => Time.time < grainUntil;

    /// <summary>
    /// Refuses a bird that is caught, airborne, uninitialised or yielding, and any point more than
    /// 8 units away (64 is 8 squared). The point is snapped to ground and needs a walkable clear
    /// path. The duration is clamped to 1–15 s, so a request for 30 gives 15.
    /// </summary>
    public bool OfferGrain(Vector3 point, float duration)
    {
        if (caught || airborne || !population || random == null || Time.time < truckYieldUntil || (point - transform.position).sqrMagnitude > 64f) return false;
        if (!population.Surface(point, out point) || !population.PathClear(transform.position, point, this)) return false;
        grainTarget = point;
        grainUntil = Time.time + Mathf.Clamp(duration, 1f, 15f);
        target = point;
        moving = true;
        running = false;
        // A long timer keeps the walk from timing out; Update resets it to 2 each frame while the
        // bird is distracted.
        timer = 15f;
        Play("Walk");
        return true;
    }

    /// <summary>Moves sideways out of the van's lane to a clear spot.</summary>
    public bool YieldToTruck(Vector3 truck, Vector3 forward, float halfWidth)
    {
        // Returns false without changing any state when the bird can't yield or all 12 candidates
        // fail.
        if (caught || airborne || !population || random == null || Time.time < truckYieldUntil) return false;
        // side is horizontal and perpendicular to the van's heading; preferred is the side the
        // bird is already on, tried first six times before the other side.
        Vector3 side = Vector3.Cross(Vector3.up, forward).normalized;
        float preferred = Vector3.Dot(transform.position - truck, side) >= 0f ? 1f : -1f;
        for (int i = 0; i < 12; i++)
        {
            float choice = i < 6 ? preferred : -preferred;
            // Yield beyond the van's hard body. A bird may pass under the chassis, but must never remain
            // in, or come to rest within, the driven collision envelope.
            Vector3 candidate = transform.position + side * choice * R(2.5f, 4.5f) + forward * R(-1f, 1f);
            // The candidate must lie at least halfWidth + 1.2 from the lane centreline, measured
            // along side; with halfWidth 1 that is 2.2 units.
            if (Mathf.Abs(Vector3.Dot(candidate - truck, side)) < halfWidth + 1.2f) continue;
            if (!population.Surface(candidate, out candidate) || !population.Clear(candidate, this) || !population.PathClear(transform.position, candidate, this)) continue;
            // Dropping the grain stops Update from steering the bird back into the lane, and the 3
            // s yield window suppresses the panic, grain and flee logic.
            grainUntil = 0f;
            truckYieldUntil = Time.time + 3f;
            target = candidate;
            timer = 5f;
            moving = true;
            running = false;
            currentSpeed = 0f;
            transform.rotation = Quaternion.LookRotation((candidate - transform.position).normalized);
            // 35% of yields try a hop; a hop needs 12 samples along the arc, each lifted 0.35
            // above it, to touch no collider except the bird and the ground, or the bird walks
            // instead.
            bool airborneYield = R(0f, 1f) < .35f;
            bool airPathClear = airborneYield;
            if (airborneYield)
                for (int s = 1; s <= 12 && airPathClear; s++)
                {
                    float f = s / 12f;
                    Vector3 sample = Vector3.Lerp(transform.position, candidate, f) + Vector3.up * (Mathf.Sin(f * Mathf.PI) * FlightHeight + .35f);
                    foreach (Collider hit in Physics.OverlapSphere(sample, .3f, ~0, QueryTriggerInteraction.Ignore))
                        if (!hit.transform.IsChildOf(transform) && hit.transform != population.ground && !hit.transform.IsChildOf(population.ground)) { airPathClear = false; break; }
                }
            if (airborneYield && airPathClear)
            {
                flightStart = transform.position;
                flightEnd = candidate;
                flightClock = 0f;
                airborne = true;
                moving = false;
                animator.speed = 1.2f;
                Play("WingFlap");
                ChickenAudio.Jump(transform.position);
            }
            else Play("Walk");
            return true;
        }
        return false;
    }
    /// <summary>
    /// Asks every population in the scene, so the first that accepts owns the bird, which need not
    /// be the one that caught it.
    /// </summary>
    public bool TryReleaseNear(Vector3 point, float playerHeight)
    {
        foreach (var population in FindObjectsByType<WildChickenPopulation>())
            if (population.Release(this, point, playerHeight)) return true;
        return false;
    }
    /// <summary>
    /// Returns a uniform value between a and b, seeding the generator on demand in case it is
    /// called before Initialize.
    /// </summary>
    float R(float a, float b) { if (random == null) random = new System.Random(System.Guid.NewGuid().GetHashCode()); return Mathf.Lerp(a, b, (float)random.NextDouble()); }
    /// <summary>
    /// Resets all behaviour state, so it serves both fresh spawns and released birds; it needs an
    /// Animator in the children.
    /// </summary>
    public void Initialize(WildChickenPopulation owner, Vector3 centre)
    {
        grainUntil = 0f;
        // Gives a one-second grace before fleeing and two seconds before the first panic flight.
        caught = false; enabled = true; state = null; moving = false; running = false; currentSpeed = 0f; fleeAfter = Time.time + 1f;
        population = owner; home = centre; airborne = false; encounterRolled = false; nextFlight = Time.time + 2f; random = new System.Random(System.Guid.NewGuid().GetHashCode());
        personality = R(.85f, 1.15f); restPace = R(.84f, 1.13f);
        animator = GetComponentInChildren<Animator>();
        animator.applyRootMotion = false;
        foreach (Transform t in animator.GetComponentsInChildren<Transform>())
        {
            if (t.name == "Wing.L") leftWing = t;
            else if (t.name == "Wing.R") rightWing = t;
        }
        flapWeight = 0f; flapPhase = R(0f, Mathf.PI * 2f); nextDodge = Time.time + R(1.4f, 2.4f);
        // The agent drives CrossFade and animator.speed itself, so ChickenAnimation would fight
        // it.
        foreach (ChickenAnimation pose in GetComponentsInChildren<ChickenAnimation>()) pose.enabled = false;
        // Pause sets a timer and the next statement overrides it with 0.2–7 s. A roll below 0.58
        // starts a walk, one above 0.86 clears eatAfter and rests with a 35% eating chance, and
        // the rest keep that first rest.
        eatAfter = Time.time + R(2f, 16f); Pause(false); timer = R(.2f, 7f);
        float first = R(0f, 1f);
        if (first < .58f) Choose(false); else if (first > .86f) { eatAfter = 0f; Pause(true); }
    }
    /// <summary>
    /// Crossfades over 0.12 s into a random point of the clip, so birds entering the same state
    /// don't move in sync.
    /// </summary>
    void Play(string s)
    {
        if (state == s) return;
        state = s; animator.CrossFade(s, .12f, 0, R(0f, 1f));
    }
    void Pause(bool allowEat)
    {
        moving = false; running = false; currentSpeed = 0f;
        // Eating needs allowEat, eatAfter reached and a 35% roll; an eat lasts 2.1–4.8 s and
        // blocks the next one for a further 9–24 s.
        bool eat = allowEat && Time.time >= eatAfter && R(0f, 1f) < .35f;
        timer = eat ? R(2.1f, 4.8f) : R(1.3f, 7.5f);
        if (eat) eatAfter = Time.time + timer + R(9f, 24f);
        animator.speed = restPace * R(.92f, 1.08f);
        Play(eat ? "Eating" : "Idle");
    }
    /// <summary>
    /// Picks a target in the roamRadius disk around home; taking the square root of a uniform draw
    /// spreads the targets evenly by area. A flee always runs, and a wander runs 12% of the time.
    /// </summary>
    void Choose(bool flee)
    {
        running = flee || R(0f, 1f) < .12f;
        for (int attempt = 0; attempt < 18; attempt++)
        {
            float angle = R(0f, Mathf.PI * 2f), radius = Mathf.Sqrt(R(0f, 1f)) * population.roamRadius;
            Vector3 candidate = home + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * radius;
            // Skips targets closer than about 0.71 units (0.5 squared distance).
            if ((candidate - transform.position).sqrMagnitude < .5f) continue;
            // When fleeing, rejects points nearer the player than the bird is now.
            if (flee && population.player && (candidate - population.player.position).sqrMagnitude < (transform.position - population.player.position).sqrMagnitude) continue;
            // Also rejects points near a house, unless fleeing or home itself is near one; Surface
            // writes the snapped point into target.
            if (population.PathClear(transform.position, candidate, this) && (flee || population.AwayFromHouse(candidate) || !population.AwayFromHouse(home)) && population.Surface(candidate, out target) && population.Clear(target, this))
            {
                moving = true; timer = R(4f, 11f); Play(running ? "Run" : "Walk"); return;
            }
        }
        // After 18 failures the bird rests only 0.4–1.6 s before trying again.
        Pause(false); timer = R(.4f, 1.6f);
    }
    /// <summary>
    /// One roll per approach: the cooldown starts even when the roll fails.
    /// </summary>
    public bool TryPanicFlight(Vector3 farmer)
    {
        if (Distracted || caught || airborne || !population || encounterRolled || Time.time < nextFlight) return false;
        encounterRolled = true;
        nextFlight = Time.time + population.escapeFlightCooldown;
        // With the defaults the chance is 0.35 + 0.08 = 0.43.
        if (R(0f, 1f) >= Mathf.Min(.65f, population.escapeFlightChance + extraHopChance)) return false;
        Vector3 away = transform.position - farmer; away.y = 0f;
        // Falls back to the bird's facing when the player stands on it.
        if (away.sqrMagnitude < .01f) away = transform.forward;
        away.Normalize();
        for (int attempt = 0; attempt < 12; attempt++)
        {
            // Aims within ±65° of straight away, 3.2–5 units out.
            Vector3 direction = Quaternion.Euler(0f, R(-65f, 65f), 0f) * away;
            Vector3 candidate = transform.position + direction * R(3.2f, 5f);
            if (!population.Surface(candidate, out candidate) || !population.Clear(candidate, this) || !population.PathClear(transform.position, candidate, this)) continue;
            bool airPathClear = true;
            // The arc must be free of obstacles; the ground path was checked in the previous step.
            for (int s = 1; s <= 12; s++)
            {
                float f = s / 12f;
                Vector3 sample = Vector3.Lerp(transform.position, candidate, f) + Vector3.up * (Mathf.Sin(f * Mathf.PI) * FlightHeight + .35f);
                foreach (Collider hit in Physics.OverlapSphere(sample, .3f, ~0, QueryTriggerInteraction.Ignore))
                    if (!hit.transform.IsChildOf(transform) && hit.transform != population.ground && !hit.transform.IsChildOf(population.ground)) { airPathClear = false; break; }
                if (!airPathClear) break;
            }
            if (!airPathClear) continue;
            flightStart = transform.position;
            flightEnd = candidate;
            flightClock = 0f;
            airborne = true;
            moving = false;
            transform.rotation = Quaternion.LookRotation(direction);
            animator.speed = 1.5f;
            Play("WingFlap");
            ChickenFeatherPuff.Emit(transform.position + Vector3.up * .45f);
            ChickenAudio.Jump(transform.position);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Order matters: an active hop blocks everything else, then a panic flight, then grain, then
    /// fleeing, resting and walking.
    /// </summary>
    void Update()
    {
        if (!population || caught) return;
        if (airborne)
        {
            flightClock += Time.deltaTime;
            float f = Mathf.Clamp01(flightClock / FlightDuration);
            // Linear ground motion plus a sine lift, reaching the peak FlightHeight at f = 0.5.
            transform.position = Vector3.Lerp(flightStart, flightEnd, f) + Vector3.up * Mathf.Sin(f * Mathf.PI) * FlightHeight;
            // The landing spot becomes the new home, and the bird runs from there.
            if (f >= 1f) { airborne = false; home = flightEnd; Choose(true); }
            return;
        }
        if (population.player && Time.time >= truckYieldUntil)
        {
            float farmerDistance = Vector3.Distance(population.player.position, transform.position);
            // Hysteresis: the roll re-arms only beyond 5.5 units and fires inside 2.15.
            if (farmerDistance > 5.5f) encounterRolled = false;
            if (farmerDistance < 2.15f && TryPanicFlight(population.player.position)) return;
        }
        if (Distracted && Time.time >= truckYieldUntil)
        {
            target = grainTarget;
            running = false;
            // Within 0.4 units horizontally (0.16 is 0.4 squared), the bird stands eating until
            // grainUntil passes; return skips wandering.
            if (Vector3.ProjectOnPlane(target - transform.position, Vector3.up).sqrMagnitude < .16f)
            {
                moving = false;
                animator.speed = restPace;
                Play("Eating");
                return;
            }
            // Otherwise it keeps walking; timer 2 stops the walk from expiring on the way.
            moving = true;
            timer = 2f;
            Play("Walk");
        }
        timer -= Time.deltaTime;
        // The player counts as near only while the bird is not distracted or yielding.
        bool nearPlayer = !Distracted && Time.time >= truckYieldUntil && population.player && (population.player.position - transform.position).sqrMagnitude < alertRadius * alertRadius;
        // Starts fleeing if not already running, at most once per 1.2–2.8 s.
        if (nearPlayer && !running && Time.time > fleeAfter) { fleeAfter = Time.time + R(1.2f, 2.8f); Choose(true); }
        // While already fleeing, re-picks a target every 1.4–2.4 s so the run zig-zags.
        if (nearPlayer && moving && running && Time.time >= nextDodge) { nextDodge = Time.time + R(1.4f, 2.4f); Choose(true); }
        // When a rest ends, 22% rest again (possibly eating) and the rest wander.
        if (!moving)
        {
            if (timer <= 0f)
            {
                if (R(0f, 1f) < .22f) Pause(true);
                else Choose(false);
            }
            return;
        }
        Vector3 toward = target - transform.position; toward.y = 0f;
        // Arrival within 0.15 units or an expired walk ends the move; a bird near the player keeps
        // fleeing.
        if (toward.magnitude < .15f || timer <= 0f)
        {
            if (nearPlayer) Choose(true); else Pause(true);
            return;
        }
        // Turns at up to 300° per second.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(toward), 300f * Time.deltaTime);
        // Speed scales with facing: zero while turned more than 90° off the target, full when
        // aligned.
        float aim = Mathf.Clamp01(Vector3.Dot(transform.forward, toward.normalized));
        // For example a forest run: 2.65 × personality 1.0 × aim 1 × 1.13 ≈ 3.0 units/s.
        float desired = (running ? runSpeed : walkSpeed) * personality * aim * (nearPlayer ? chaseSpeedMultiplier : 1f);
        // Accelerates at 3 units/s² running and 1.5 walking.
        currentSpeed = Mathf.MoveTowards(currentSpeed, desired, (running ? 3f : 1.5f) * Time.deltaTime);
        // The step is capped at the remaining distance, so the bird doesn't overshoot.
        Vector3 next = transform.position + toward.normalized * Mathf.Min(toward.magnitude, currentSpeed * Time.deltaTime);
        // Stops for 0.4–1.5 s if the step leaves walkable ground, changes height by more than 0.25
        // or runs into something.
        if (!population.Surface(next, out Vector3 snapped) || Mathf.Abs(snapped.y - transform.position.y) > .25f || !population.Clear(snapped, this))
        {
            Pause(false); timer = R(.4f, 1.5f); return;
        }
        // Horizontal speed actually achieved; the Max guards against a zero deltaTime.
        float measured = Vector3.ProjectOnPlane(snapped - transform.position, Vector3.up).magnitude / Mathf.Max(Time.deltaTime, 1e-5f);
        transform.position = snapped;
        // Matches footfalls to ground speed: walking at 0.65 gives 0.65 / 0.125 = 5.2.
        animator.speed = measured / Mathf.Max(.01f, running ? runCycleSpeed : walkCycleSpeed);
    }

    /// <summary>
    /// Runs after animation, so these wing rotations override the animated pose for this frame.
    /// </summary>
    void LateUpdate()
    {
        if (caught || !leftWing || !rightWing) return;
        // Panic flaps come in bursts: the sine gate is open for a little over half of each cycle
        // of about 1.65 s (2π / 3.8).
        bool panic = !Distracted && IsFleeing && population && population.player
            && Time.time >= truckYieldUntil
            && (population.player.position - transform.position).sqrMagnitude < alertRadius * alertRadius
            && Mathf.Sin(Time.time * 3.8f + flapPhase) > -.15f;
        // flapWeight moves at 9 per second, so it reaches full strength in about 0.11 s.
        flapWeight = Mathf.MoveTowards(flapWeight, airborne || panic ? 1f : 0f, Time.deltaTime * 9f);
        if (flapWeight <= 0f) return;
        // Airborne flaps are faster and wider: 58° at 34 rad/s, against 38° at 28.
        float angle = Mathf.Sin(Time.time * (airborne ? 34f : 28f) + flapPhase) * (airborne ? 58f : 38f);
        leftWing.localRotation = Quaternion.Slerp(leftWing.localRotation, Quaternion.Euler(0f, 0f, angle), flapWeight);
        rightWing.localRotation = Quaternion.Slerp(rightWing.localRotation, Quaternion.Euler(0f, 0f, -angle), flapWeight);
    }

    /// <summary>
    /// Calling again does nothing. The population drops the bird and schedules a replacement, and
    /// disabling stops Update and LateUpdate.
    /// </summary>
    public void MarkCaught()
    {
        if (caught) return;
        caught = true; flapWeight = 0f;
        population?.Caught(this);
        if (animator) { animator.speed = 1f; Play("Idle"); }
        enabled = false;
    }
}

/// <summary>Maintains a bounded field of separately behaving wild birds.</summary>
public sealed class WildChickenPopulation : MonoBehaviour
{
    public GameObject chickenPrefab;
    public Transform ground, player;
    public Transform[] meadows;
    public Transform[] tallGrassAreas;
    /// <summary>
    /// Probability that a spawn's home is a random tall-grass area instead of its meadow.
    /// </summary>
    [Range(0f,1f)] public float tallGrassPreference = .65f;
    [Range(0f,1f)] public float escapeFlightChance = .35f;
    public float escapeFlightCooldown = 12f;
    public bool forestPopulation;
    /// <summary>
    /// Per-population cap; spawning also stops once all populations together hold GlobalWildCap.
    /// </summary>
    public int maxWild = 40;
    public float respawnSeconds = 180f;
    /// <summary>
    /// Surface rejects ground less than 0.2 above waterLevel.
    /// </summary>
    public float roamRadius = 3.2f, waterLevel = -17.08f;
    readonly List<WildChickenAgent> birds = new List<WildChickenAgent>();
    /// <summary>
    /// Absolute times at which a replacement bird may spawn.
    /// </summary>
    readonly List<float> replacements = new List<float>();
    public const int GlobalWildCap = 50;
    Collider[] terrain;
    /// <summary>
    /// Clear doubles this buffer whenever a query fills it.
    /// </summary>
    Collider[] overlapBuffer = new Collider[32];
    /// <summary>
    /// Cached on the first AwayFromHouse call, so later houses aren't seen.
    /// </summary>
    Bounds[] houseBounds;
    ChickenEnclosure[] enclosures;
    /// <summary>
    /// The enclosure list is re-found at most every 2 s.
    /// </summary>
    float penScanAt = -1f;
    /// <summary>
    /// Falls back from a tall-grass pick to the first meadow clear of houses, and finally to the
    /// given point.
    /// </summary>
    public Vector3 PreferredHome(Vector3 fallback)
    {
        Vector3 preferred = fallback;
        if (tallGrassAreas != null && tallGrassAreas.Length > 0 && Random.value < tallGrassPreference)
        {
            Transform grass = tallGrassAreas[Random.Range(0, tallGrassAreas.Length)];
            if (grass) preferred = grass.position;
        }
        if (AwayFromHouse(preferred)) return preferred;
        foreach (Transform meadow in meadows)
            if (meadow && AwayFromHouse(meadow.position)) return meadow.position;
        return fallback;
    }
    /// <summary>
    /// Sums every population in the scene, searching the scene on each read.
    /// </summary>
    public static int GlobalWildCount { get { int count = 0; foreach (var population in FindObjectsByType<WildChickenPopulation>()) count += population.WildCount; return count; } }
    /// <summary>
    /// Measures horizontal distance by moving the point to each box's centre height; anything
    /// within 3 units (9 is 3 squared) counts as at the house.
    /// </summary>
    public bool AwayFromHouse(Vector3 point)
    {
        if (houseBounds == null)
        {
            var found = new List<Bounds>();
            foreach (var renderer in FindObjectsByType<MeshRenderer>())
                if (renderer.name.StartsWith("Farm_House")) found.Add(renderer.bounds);
            houseBounds = found.ToArray();
        }
        foreach (Bounds bounds in houseBounds)
        {
            var flat = point;
            flat.y = bounds.center.y;
            if ((bounds.ClosestPoint(flat) - flat).sqrMagnitude < 9f) return false;
        }
        return true;
    }
    /// <summary>
    /// Needs ground set before play; it resets the enclosure cache.
    /// </summary>
    void Awake() { terrain = ground.GetComponentsInChildren<Collider>(); enclosures = null; penScanAt = -1f; }
    void Start()
    {
        // Save/menu flows establish loaded state, including a valid zero-wild profile, before play begins.
        if (FarmSaveSystem.Loading) return;
        // Each failed spawn is queued to retry 5 s later.
        for (int i = 0; i < maxWild; i++) if (!Spawn(i)) replacements.Add(Time.time+5f);
    }
    public IReadOnlyList<WildChickenAgent> SaveBirds => birds;
    /// <summary>
    /// Converts absolute times to remaining seconds: due at 100 with the clock at 40 gives 60, and
    /// overdue gives 0.
    /// </summary>
    public float[] SaveTimers()
    {
        return replacements.ConvertAll(time => Mathf.Max(0f, time - Time.time)).ToArray();
    }
    /// <summary>
    /// The inverse of SaveTimers; null leaves no pending replacements.
    /// </summary>
    public void RestoreTimers(float[] timers)
    {
        replacements.Clear();
        if (timers != null) foreach (float remaining in timers) replacements.Add(Time.time + Mathf.Max(0f, remaining));
    }
    /// <summary>
    /// Adding the same bird twice has no effect.
    /// </summary>
    public void RegisterRestored(WildChickenAgent bird)
    {
        if (!birds.Contains(bird)) birds.Add(bird);
    }
    void Update()
    {
        // Destroyed birds compare equal to null; each is dropped and replaced after
        // respawnSeconds.
        for (int i = birds.Count - 1; i >= 0; i--) if (!birds[i]) { birds.RemoveAt(i); replacements.Add(Time.time + respawnSeconds); }
        // The reverse loop keeps RemoveAt safe; spawns happen only below maxWild, at a random
        // meadow.
        for (int i = replacements.Count - 1; i >= 0; i--)
            if (Time.time >= replacements[i] && birds.Count < maxWild)
            {
                if (Spawn(Random.Range(0, meadows.Length))) replacements.RemoveAt(i);
                else replacements[i] = Time.time + 5f; // Occupied surface: retry rather than thinning the wild pool.
            }
    }
    /// <summary>
    /// Points within 0.5 of an enclosure are refused. Otherwise a ray cast down from 20 units above
    /// finds the nearest ground hit, accepted only if it is no steeper than about 32° (normal y
    /// &gt; 0.85) and above water. position holds the hit even when the result is false.
    /// </summary>
    public bool Surface(Vector3 p, out Vector3 position)
    {
        position = p;
        if (enclosures == null || Time.time >= penScanAt)
        {
            enclosures = FindObjectsByType<ChickenEnclosure>();
            penScanAt = Time.time + 2f;
        }
        foreach (var enclosure in enclosures)
            if (enclosure && enclosure.ContainsXZ(p, .5f)) return false;
        float best = float.MaxValue; bool found = false;
        foreach (var collider in terrain)
        {
            if (collider.Raycast(new Ray(p + Vector3.up * 20f, Vector3.down), out RaycastHit hit, 50f) && hit.distance < best)
            {
                best = hit.distance; position = hit.point;
                found = hit.normal.y > .85f && hit.point.y > waterLevel + .2f;
            }
        }
        return found;
    }
    /// <summary>
    /// Tests a 0.42 sphere centred 0.45 above the point, where any collider other than the ground
    /// or self blocks it; a registered bird within about 0.89 units (0.8 squared) blocks it too.
    /// </summary>
    public bool Clear(Vector3 p, WildChickenAgent self = null)
    {
        int count;
        // A full buffer may mean hits were cut off, so the buffer grows and the query runs again.
        while ((count = Physics.OverlapSphereNonAlloc(p + Vector3.up * .45f, .42f, overlapBuffer, ~0, QueryTriggerInteraction.Ignore)) == overlapBuffer.Length)
            System.Array.Resize(ref overlapBuffer, overlapBuffer.Length * 2);
        for (int i = 0; i < count; i++)
        {
            var other = overlapBuffer[i];
            if (!other.transform.IsChildOf(ground) && other.transform != ground && (!self || !other.transform.IsChildOf(self.transform))) return false;
        }
        foreach (var bird in birds) if (bird && bird != self && (bird.transform.position - p).sqrMagnitude < .8f) return false;
        return true;
    }
    /// <summary>
    /// Samples every 0.45 units or less, skipping the start and including the end; equal points
    /// give zero samples and count as clear.
    /// </summary>
    public bool PathClear(Vector3 from, Vector3 to, WildChickenAgent self)
    {
        int samples = Mathf.CeilToInt(Vector3.Distance(from, to) / .45f);
        for (int i = 1; i <= samples; i++)
        {
            if (!Surface(Vector3.Lerp(from, to, i / (float)samples), out Vector3 point) || !Clear(point, self)) return false;
        }
        return true;
    }
    /// <summary>
    /// Tries up to 60 random points in the disk; forest settings are applied before Initialize.
    /// </summary>
    bool Spawn(int zone)
    {
        if (!chickenPrefab || meadows.Length == 0 || GlobalWildCount >= GlobalWildCap) return false;
        Vector3 centre = PreferredHome(meadows[zone % meadows.Length].position);
        for (int attempt = 0; attempt < 60; attempt++)
        {
            Vector2 circle = Random.insideUnitCircle * roamRadius;
            if (!Surface(centre + new Vector3(circle.x, 0, circle.y), out Vector3 start) || !Clear(start)) continue;
            var chicken = Instantiate(chickenPrefab, start, Quaternion.Euler(0f, Random.Range(0, 360), 0f), transform);
            chicken.name = forestPopulation ? "Forest Wild Chicken" : "Wild Chicken";
            chicken.SetActive(true);
            var bird = chicken.GetComponent<WildChickenAgent>();
            bird.fierce = forestPopulation;
            bird.alertRadius = forestPopulation ? 4.2f : 3.2f;
            bird.runSpeed = forestPopulation ? 2.65f : 2.1f;
            bird.Initialize(this, centre);
            birds.Add(bird);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Only a bird still in the list schedules a replacement, so repeat calls don't add extras.
    /// </summary>
    public void Caught(WildChickenAgent chicken) { if (birds.Remove(chicken)) replacements.Add(Time.time + respawnSeconds); }
    public int WildCount => birds.Count;
    public int PendingReplacements => replacements.Count;

    /// <summary>Restores a caught chicken at a player-selected grounded local point.</summary>
    public bool Release(WildChickenAgent chicken, Vector3 point, float playerHeight)
    {
        if (!chicken || !chicken.IsCaught || !Surface(point, out Vector3 surface) || Mathf.Abs(surface.y - playerHeight) > 1f || !Clear(surface, chicken)) return false;
        // The bird is back in the wild, so its previous owner drops its most recently added
        // pending replacement.
        if (chicken.Owner) chicken.Owner.CancelReplacement();
        chicken.transform.position = surface;
        chicken.Initialize(this, surface);
        birds.Add(chicken);
        return true;
    }
    void CancelReplacement() { if (replacements.Count > 0) replacements.RemoveAt(replacements.Count - 1); }
}

/// <summary>Drives a chicken animator's speed parameter and occasional idle actions.</summary>
[RequireComponent(typeof(Animator))]
public sealed class ChickenAnimation : MonoBehaviour
{
    private static readonly int Speed = Animator.StringToHash("Speed");
    private static readonly string[] Actions = { "Eating", "LookAround", "WingFlap" };
    public bool ambientActions = true;
    public Vector2 idlePause = new Vector2(3f, 7f);
    private Animator animator;
    private Vector3 previousPosition;
    private float nextAction;

    private void OnEnable()
    {
        animator = GetComponent<Animator>();
        animator.applyRootMotion = false;
        previousPosition = transform.position;
        Schedule();
    }

    /// <summary>
    /// Waits between max(1, x) and max(x, y) seconds, so the default (3, 7) gives 3–7 s.
    /// </summary>
    private void Schedule() => nextAction = Time.time + Random.Range(Mathf.Max(1f, idlePause.x), Mathf.Max(idlePause.x, idlePause.y));

    private void Update()
    {
        // Horizontal speed from frame movement, zero when time is paused.
        float groundSpeed = Time.deltaTime > 0f ? Vector3.ProjectOnPlane(transform.position - previousPosition, Vector3.up).magnitude / Time.deltaTime : 0f;
        previousPosition = transform.position;
        // Damped over 0.12 s so the blend doesn't jitter.
        animator.SetFloat(Speed, groundSpeed, .12f, Time.deltaTime);

        // Keep individual wild birds out of perfectly synchronized idling while resting.
        if (!ambientActions || groundSpeed > .05f || animator.IsInTransition(0) || !animator.GetCurrentAnimatorStateInfo(0).IsName("Idle")) { Schedule(); return; }
        // This is reached only after an uninterrupted idle, since any movement or other state
        // reschedules.
        if (Time.time >= nextAction)
        {
            PlayAction(Actions[Random.Range(0, Actions.Length)]);
            Schedule();
        }
    }

    public void Eat() => PlayAction("Eating");
    public void LookAround() => PlayAction("LookAround");
    public void FlapWings() => PlayAction("WingFlap");

    private void PlayAction(string action)
    {
        // Clears every action trigger first, so an earlier unconsumed one can't fire later.
        foreach (string trigger in Actions) animator.ResetTrigger(trigger);
        animator.SetTrigger(action);
    }
}
}
