/*
 * Keeps two looping 2D sources, birds and music, alive across scenes on one self-created object.
 * Each frame, Update works out a target volume for each source from the player's saved level, the
 * inspector mix, a menu duck and whether gameplay is live. Tick then eases each source toward its
 * target in unscaled time, so the fades keep running while time is paused.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Meltatix
{
    // Background audio for the farm: forest birds under everything, with a
    // quiet music track over that. Both fade out while the farm is loading
    // and duck slightly while a menu is open.
    public sealed class FarmAmbience : MonoBehaviour
    {
        [Header("Cozy background mix — applied beneath the player's volume sliders")]
        [Range(0f, 2f)] public float birdsMix = 1.15f;
        [Range(0f, 2f)] public float musicMix = 1.4f;
        [Min(0.1f)] public float fadeSeconds = 2.5f;

        public static FarmAmbience Instance { get; private set; }

        AudioSource birds;
        AudioSource music;
        bool gameplay;

        /// <summary>
        /// Reads the player's level from PlayerPrefs. These defaults apply until a setter clamps a
        /// value to 0..1 and saves it.
        /// </summary>
        public static float BirdVolume => PlayerPrefs.GetFloat("Cluckheaven.Birds", 0.12f);
        public static float MusicVolume => PlayerPrefs.GetFloat("Cluckheaven.Music", 0.09f);

        public bool ClipsReady => birds && birds.clip && music && music.clip;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatic() => Instance = null;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Boot()
        {
            // Runs before the first scene loads, so the ambience exists in every scene without
            // being placed there.
            if (!Instance) new GameObject("Farm Background — Birds & Music").AddComponent<FarmAmbience>();
        }

        void Awake()
        {
            // A second instance removes its whole GameObject and leaves the persistent one in
            // charge.
            if (Instance && Instance != this) { Destroy(gameObject); return; }
            Instance = this;
            DontDestroyOnLoad(gameObject);
            birds = Make("forest_birds");
            music = Make("summer_day");
            SceneManager.sceneLoaded += Loaded;
            // Sets the starting flag from the active scene; Loaded updates it on every later load,
            // and only SampleScene enables audio.
            gameplay = SceneManager.GetActiveScene().name == "SampleScene";
        }

        AudioSource Make(string name)
        {
            var source = gameObject.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.loop = true;
            source.spatialBlend = 0f;
            source.volume = 0f;
            source.priority = 200;
            source.clip = Resources.Load<AudioClip>("FarmAmbience/" + name);
            return source;
        }

        void Loaded(Scene scene, LoadSceneMode mode) => gameplay = scene.name == "SampleScene";

        public static void SetBirdVolume(float value) =>
            PlayerPrefs.SetFloat("Cluckheaven.Birds", Mathf.Clamp01(value));

        public static void SetMusicVolume(float value) =>
            PlayerPrefs.SetFloat("Cluckheaven.Music", Mathf.Clamp01(value));

        void Update()
        {
            var live = gameplay && !FarmSaveSystem.Loading;
            // Ducks the level by 15% while a HUD modal is open, so 0.138 becomes about 0.117.
            var interruption = MeltatixHUD.Modal ? 0.85f : 1f;
            Tick(birds, live ? BirdVolume * birdsMix * interruption : 0f, false);
            Tick(music, live ? MusicVolume * musicMix * interruption : 0f, true);
        }

        void Tick(AudioSource source, float target, bool softenTrackEnds)
        {
            if (!source.clip) return;
            if (target > 0f && !source.isPlaying) source.Play();
            if (softenTrackEnds && source.isPlaying)
                target *= Mathf.Clamp01(Mathf.Min(source.time, source.clip.length - source.time) / 5f);
            // Eases independently of frame rate: with fadeSeconds at 2.5, about 95% of the gap
            // closes in 2.5 s, because e^-3 ≈ 0.05.
            var blend = 1f - Mathf.Exp(-Time.unscaledDeltaTime * 3f / Mathf.Max(0.1f, fadeSeconds));
            source.volume = Mathf.Lerp(source.volume, target, blend);
            // Stops a source only once it is nearly silent. While the farm is loading in gameplay,
            // the source keeps playing at near-zero volume.
            if ((!gameplay || (softenTrackEnds ? MusicVolume : BirdVolume) <= 0f) && source.volume < 0.001f) source.Stop();
        }

        void OnDestroy()
        {
            SceneManager.sceneLoaded -= Loaded;
            if (Instance == this) Instance = null;
        }
    }
}
