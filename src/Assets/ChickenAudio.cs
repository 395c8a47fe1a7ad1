/*
 * Plays chicken sound effects from one persistent object that owns a fixed pool of eight 3D
 * voices. A boot hook creates the object after the first scene load if none exists. Awake loads
 * the clips and builds the voices, and each later scene load stops the voices and drops the cached
 * chickens and listener. Update rescans chickens and the active listener every two seconds. At
 * random intervals it plays an ambient cluck from one chicken that is not caught, airborne or
 * fleeing. The static Catch, Jump, Escape and Puff calls play event sounds through the same pool,
 * and do nothing while no instance exists.
 */
using UnityEngine;

namespace Meltatix
{
    public sealed class ChickenAudio : MonoBehaviour
    {
        [Range(0f, 1f)] public float roamingVolume = 0.12f;
        [Range(0f, 1f)] public float catchVolume = 0.24f;
        [Range(0f, 1f)] public float wingVolume = 0.22f;
        [Range(0f, 1f)] public float puffVolume = 0.16f;
        [Min(1f)] public float audibleDistance = 60f;
        public Vector2 roamingInterval = new Vector2(2.5f, 5f);

        public static ChickenAudio Instance { get; private set; }
        /// <summary>
        /// True only when all four single clips and each of the three cluck clips loaded.
        /// </summary>
        public bool ClipsReady => caught && wing && puff && jump &&
            clucks != null && System.Array.TrueForAll(clucks, c => c);

        /// <summary>
        /// Clears the static reference at subsystem registration, so a stale instance from an
        /// earlier play session cannot make Boot skip creation.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatic() { Instance = null; }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot()
        {
            // The new component's Awake registers itself as Instance.
            if (!Instance) new GameObject("Chicken Audio — SFX").AddComponent<ChickenAudio>();
        }

        readonly System.Random random = new System.Random();
        AudioClip[] clucks;
        AudioClip caught, wing, puff, jump;
        AudioSource[] voices;
        /// <summary>
        /// Starts empty so Update's cluck loop is safe before the first scan.
        /// </summary>
        WildChickenAgent[] birds = new WildChickenAgent[0];
        /// <summary>
        /// -1 means no cluck has played yet; see the clip pick in Update.
        /// </summary>
        int lastClip = -1;
        WildChickenAgent lastBird;
        AudioListener listener;
        /// <summary>
        /// Times in Time.time seconds. scanAt at 0 forces a scan on the first Update.
        /// </summary>
        float scanAt, cluckAt, puffAt;

        float R(float min, float max) => Mathf.Lerp(min, max, (float)random.NextDouble());
        AudioClip Clip(string name) => Resources.Load<AudioClip>("FarmSfx/" + name);

        void Awake()
        {
            // Later duplicates destroy themselves, so the first instance keeps the pool.
            if (Instance && Instance != this) { Destroy(gameObject); return; }
            Instance = this;
            DontDestroyOnLoad(gameObject);
            clucks = new[] { Clip("chicken_roam_0"), Clip("chicken_roam_1"), Clip("chicken_roam_2") };
            caught = Clip("chicken_catch_surprise");
            wing = Clip("chicken_wings");
            puff = Clip("chicken_whoof");
            jump = Clip("chicken_jump_boing");
            // Voices 0–1 serve ambient clucks and 2–7 serve event sounds; see Play.
            voices = new AudioSource[8];
            for (int i = 0; i < voices.Length; i++)
            {
                GameObject g = new GameObject("Chicken voice " + i);
                g.transform.SetParent(transform);
                var source = voices[i] = g.AddComponent<AudioSource>();
                source.playOnAwake = false;
                source.spatialBlend = 1f;
                source.dopplerLevel = 0f;
                source.rolloffMode = AudioRolloffMode.Linear;
                // Full volume within 28 units, then linear falloff to the maxDistance that Play
                // sets.
                source.minDistance = 28f;
            }
            cluckAt = Time.time + R(2f, 5f);
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += Loaded;
        }

        void Loaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
        {
            // Stops sounds left over from the previous scene and drops references to its objects.
            // scanAt at 0 forces a rescan on the next Update.
            foreach (AudioSource source in voices) source.Stop();
            birds = new WildChickenAgent[0];
            listener = null;
            lastBird = null;
            scanAt = 0f;
            cluckAt = Time.time + R(2f, 5f);
        }

        bool Near(Vector3 point)
        {
            // False while no active listener is cached, so nothing plays until a scan finds one.
            // Compares squared distances: with 60 the limit is 3600.
            return listener && listener.isActiveAndEnabled &&
                (listener.transform.position - point).sqrMagnitude < audibleDistance * audibleDistance;
        }

        void Play(AudioClip clip, Vector3 point, float volume, bool ambient = false)
        {
            if (!clip || volume <= 0f || Time.timeScale == 0f || FarmSaveSystem.Loading || !Near(point)) return;
            // Takes the first idle voice in its range. If all are busy, the sound is dropped, not
            // queued.
            for (int i = ambient ? 0 : 2; i < (ambient ? 2 : voices.Length); i++)
            {
                AudioSource source = voices[i];
                if (source.isPlaying) continue;
                source.transform.position = point;
                // Keeps the rolloff range valid: with the defaults it runs from 28 to 60.
                source.maxDistance = Mathf.Max(source.minDistance + 1f, audibleDistance);
                source.clip = clip;
                source.volume = volume;
                source.pitch = R(0.94f, 1.06f);
                // Lower numbers win in Unity, so ambient clucks at 180 yield voices to events at
                // 100.
                source.priority = ambient ? 180 : 100;
                source.Play();
                return;
            }
        }

        void Update()
        {
            // Time.time stops while paused, so both timers simply hold.
            if (Time.timeScale == 0f) return;
            if (Time.time >= scanAt)
            {
                scanAt = Time.time + 2f;
                birds = FindObjectsByType<WildChickenAgent>();
                listener = null;
                foreach (var l in FindObjectsByType<AudioListener>())
                    if (l.isActiveAndEnabled) { listener = l; break; }
            }
            if (Time.time < cluckAt) return;
            // The timer advances even if no bird ends up clucking. The minimum is clamped to at
            // least 1 s and the maximum to at least the minimum; the defaults give 2.5–5 s.
            cluckAt = Time.time + R(Mathf.Max(1f, roamingInterval.x), Mathf.Max(roamingInterval.x, roamingInterval.y));
            if (birds.Length == 0) return;
            // A random start with wraparound visits each bird once in rotated order.
            int start = random.Next(birds.Length);
            for (int n = 0; n < birds.Length; n++)
            {
                WildChickenAgent bird = birds[(start + n) % birds.Length];
                if (!bird || !bird.isActiveAndEnabled || bird.IsCaught || bird.IsAirborne || bird.IsFleeing) continue;
                // Avoids the same bird twice in a row unless it is the only one.
                if (bird == lastBird && birds.Length > 1) continue;
                if (!Near(bird.transform.position)) continue;
                // Picks a clip other than the last one. With 3 clips and lastClip 1, Next(2) gives
                // 0 (kept) or 1 (raised to 2). While lastClip is still -1 the raise always
                // applies, so the first cluck is clip 1 or 2.
                int pick = random.Next(clucks.Length - 1);
                if (pick >= lastClip) pick++;
                pick %= clucks.Length;
                lastClip = pick;
                lastBird = bird;
                Play(clucks[pick], bird.transform.position + Vector3.up * 0.35f, roamingVolume, true);
                return;
            }
        }
        public static void Catch(Vector3 point) { if (Instance) Instance.Play(Instance.caught, point, Instance.catchVolume); }
        public static void Jump(Vector3 point)
        {
            if (!Instance) return;
            Instance.Play(Instance.jump, point, Instance.wingVolume);
            // Uses two voices, one for each clip.
            Instance.Play(Instance.wing, point, Instance.wingVolume * 0.6f);
        }
        public static void Escape(Vector3 point)
        {
            Catch(point);
            if (Instance) Instance.Play(Instance.wing, point, Instance.wingVolume);
        }
        public static void Puff(Vector3 point)
        {
            ChickenAudio a = Instance;
            if (!a || Time.time < a.puffAt) return;
            // Puffs within 0.08 s of the last one are dropped.
            a.puffAt = Time.time + 0.08f;
            a.Play(a.puff, point, a.puffVolume);
        }

        void OnDestroy()
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= Loaded;
            // Clears Instance only if it still points here, so a destroyed duplicate leaves the
            // real one registered.
            if (Instance == this) Instance = null;
        }
    }
}
