/*
 * Plays short UI, crate and footstep sounds from a persistent, self-created object. The object has
 * a pool of eight 2D AudioSources that are reused in turn. Static entry points route to the single
 * Instance and do nothing when it is absent. After each scene load it finds the farmer. LateUpdate
 * then adds up the farmer's horizontal travel and plays a footstep each time that travel passes a
 * stride length that depends on speed. It picks grass or wood clips from the collider underfoot
 * and avoids repeating the previous clip.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Meltatix
{
    // Short interface and footstep sounds for the single-player loop.
    [DefaultExecutionOrder(500)]
    public sealed class FarmSfx : MonoBehaviour
    {
        [Range(0f, 1f)] public float uiVolume = 0.35f;
        [Range(0f, 1f)] public float footstepVolume = 0.28f;
        [Range(0f, 1f)] public float crateVolume = 0.4f;

        public static FarmSfx Instance { get; private set; }

        AudioClip click;
        AudioClip confirm;
        AudioClip error;
        AudioClip crate;
        AudioClip[] grass;
        AudioClip[] wood;
        AudioSource[] voices;
        int voice;
        float nextUi;
        float travel;
        Vector3 previous;
        FarmerMovement farmer;
        CharacterController controller;
        int lastGrass = -1;
        int lastWood = -1;
        System.Random random = new System.Random();

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatic() => Instance = null;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Boot()
        {
            if (!Instance) new GameObject("Farm Audio — SFX").AddComponent<FarmSfx>();
        }

        AudioClip Clip(string name) => Resources.Load<AudioClip>("FarmSfx/" + name);

        void Awake()
        {
            if (Instance && Instance != this) { Destroy(gameObject); return; }
            Instance = this;
            DontDestroyOnLoad(gameObject);
            // Applies the saved master volume at startup, before any menu sets it.
            AudioListener.volume = PlayerPrefs.GetFloat("Cluckheaven.Volume", 1f);

            click = Clip("click_001");
            confirm = Clip("confirmation_001");
            error = Clip("error_001");
            crate = Clip("impactWood_light_000");
            grass = new AudioClip[4];
            wood = new AudioClip[2];
            // Loads clips numbered 000 to 003; a missing clip stays null and Sound skips it.
            for (var i = 0; i < grass.Length; i++) grass[i] = Clip("footstep_grass_00" + i);
            for (var i = 0; i < wood.Length; i++) wood[i] = Clip("footstep_wood_00" + i);
            voices = new AudioSource[8];
            for (var i = 0; i < voices.Length; i++)
            {
                voices[i] = gameObject.AddComponent<AudioSource>();
                voices[i].playOnAwake = false;
                voices[i].spatialBlend = 0f;
            }
            SceneManager.sceneLoaded += Loaded;
        }

        void Loaded(Scene scene, LoadSceneMode mode)
        {
            // Looks the farmer up again on each load; in scenes without one it is null and
            // footsteps stop.
            farmer = FindAnyObjectByType<FarmerMovement>();
            controller = farmer ? farmer.GetComponent<CharacterController>() : null;
            travel = 0f;
            // Resets the baseline so the first frame doesn't count the move from an old scene's
            // position as a step.
            if (farmer) previous = farmer.transform.position;
        }

        void Sound(AudioClip clip, float volume, float pitch = 1f)
        {
            if (!clip || volume <= 0f) return;
            // Reuses voices in rotation, so the ninth sound cuts off the oldest: voice 8 % 8
            // reuses source 0.
            var source = voices[voice++ % voices.Length];
            source.Stop();
            source.clip = clip;
            source.volume = volume;
            source.pitch = pitch;
            source.Play();
        }

        public static void UI(string kind = "click")
        {
            var sfx = Instance;
            // Only clicks are limited to one per 0.07 s; confirm and error always play but still
            // push that window forward.
            if (!sfx || (kind == "click" && Time.unscaledTime < sfx.nextUi)) return;
            sfx.nextUi = Time.unscaledTime + 0.07f;
            // Any kind other than confirm or error plays the click.
            sfx.Sound(kind == "confirm" ? sfx.confirm : kind == "error" ? sfx.error : sfx.click, sfx.uiVolume, 1f);
        }

        public static void Crate()
        {
            if (Instance) Instance.Sound(Instance.crate, Instance.crateVolume, 1f);
        }

        public static void ChickenPlaced()
        {
            // Stays silent while a save is being restored.
            if (Instance && !FarmSaveSystem.Loading) Instance.Sound(Instance.confirm, 0.2f, 1.05f);
        }

        public bool ClipsReady =>
            click && confirm && error && crate &&
            Array.TrueForAll(grass, clip => clip) &&
            Array.TrueForAll(wood, clip => clip);

        void LateUpdate()
        {
            if (!farmer) return;
            var position = farmer.transform.position;
            var step = Vector3.ProjectOnPlane(position - previous, Vector3.up).magnitude;
            previous = position;
            // Any of these conditions resets stride progress, so counting restarts after landing,
            // unpausing or closing a menu. A horizontal move of more than 0.8 m in one frame also
            // resets it.
            if (!farmer.enabled || !controller || !controller.enabled || !controller.isGrounded ||
                Time.timeScale == 0f || MeltatixHUD.Modal || step > 0.8f || farmer.ActualSpeed < 0.15f)
            {
                travel = 0f;
                return;
            }
            // Distance-based triggers keep the step cadence right at walk and run speed.
            travel += step;
            // Above 3 speed units the stride is 1.15 m, otherwise 0.8 m.
            var footstepDistance = farmer.ActualSpeed > 3f ? 1.15f : 0.8f;
            if (travel < footstepDistance) return;
            // Keeps the remainder so the cadence stays even: 0.95 m at walking pace leaves 0.15 m
            // toward the next step.
            travel %= footstepDistance;
            var raised = false;
            if (Physics.Raycast(position + Vector3.up * 0.2f, Vector3.down,
                out var ground, 2f, ~0, QueryTriggerInteraction.Ignore))
            {
                var name = ground.collider.name.ToLowerInvariant();
                // Names containing wood, pier or bridge select wood clips; other names, and a
                // raycast that hits nothing, fall back to grass.
                raised = name.Contains("wood") || name.Contains("pier") || name.Contains("bridge");
            }
            var clips = raised ? wood : grass;
            var last = raised ? lastWood : lastGrass;
            // Draws from one fewer than the clip count and shifts past the last index. With four
            // grass clips and last = 1, a draw of 1 or 2 becomes 2 or 3, so clip 1 cannot repeat.
            var pick = random.Next(clips.Length - 1);
            if (pick >= last && last >= 0) pick++;
            if (raised) lastWood = pick;
            else lastGrass = pick;
            Sound(clips[pick], footstepVolume * (farmer.ActualSpeed > 3f ? 1.1f : 1f),
                0.95f + (float)random.NextDouble() * 0.1f);
        }

        void OnDestroy()
        {
            SceneManager.sceneLoaded -= Loaded;
            if (Instance == this) Instance = null;
        }
    }
}
