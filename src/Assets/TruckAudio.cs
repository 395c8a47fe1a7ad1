/*
 * Drives a truck's looping engine and its one-shot horn from the sibling TruckRouteDriver's state.
 * Awake adds two silent 3D sources. While the truck is driving, Update fades the engine in, with
 * pitch and volume set by speed; when it stops, Update fades the engine out. It honks once the
 * truck has waited on the farmer, nearly stopped, for over 0.8 s. Honk is public and shares one
 * cooldown with callers such as the chicken avoidance.
 */
using UnityEngine;

namespace Meltatix
{
    [RequireComponent(typeof(TruckRouteDriver))]
    public sealed class TruckAudio : MonoBehaviour
    {
        [Range(0f, 1f)] public float engineVolume = 0.17f;
        [Range(0f, 1f)] public float hornVolume = 0.36f;
        [Min(2f)] public float hornRepeatSeconds = 7f;

        TruckRouteDriver driver;
        AudioSource engine, horn;
        float blockedFor, nextHorn;

        public bool ClipsReady => engine && engine.clip && horn && horn.clip;

        void Awake()
        {
            driver = GetComponent<TruckRouteDriver>();
            engine = Make("truck_soft_engine", true);
            horn = Make("truck_cute_horn", false);
        }

        /// <summary>
        /// Sources start at volume 0. Update raises the engine and Honk sets the horn volume.
        /// Linear rolloff runs from 28 to 65.
        /// </summary>
        AudioSource Make(string clip, bool loop)
        {
            AudioSource source = gameObject.AddComponent<AudioSource>();
            source.clip = Resources.Load<AudioClip>("FarmSfx/" + clip);
            source.playOnAwake = false;
            source.loop = loop;
            source.spatialBlend = 1f;
            source.dopplerLevel = 0f;
            source.minDistance = 28f;
            source.maxDistance = 65f;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.volume = 0f;
            return source;
        }

        public bool Honk()
        {
            // Returns true only when the horn actually started. The cooldown is at least 2 s even
            // if the field is set lower.
            if (Time.time < nextHorn || !horn || !horn.clip || Time.timeScale <= 0f) return false;
            horn.volume = hornVolume;
            horn.Play();
            nextHorn = Time.time + Mathf.Max(2f, hornRepeatSeconds);
            return true;
        }

        void Update()
        {
            bool moving = driver.enabled && driver.IsDriving && !FarmSaveSystem.Loading;
            // Pausing rather than stopping lets both sounds resume where they were.
            if (Time.timeScale == 0f) { engine.Pause(); horn.Pause(); return; }
            if (moving)
            {
                engine.UnPause();
                horn.UnPause();
                if (!engine.isPlaying && engine.clip) engine.Play();
                // Example: speed 1.1 with cruise 2.2 gives 0.5, a volume target of 0.17 × 0.7 =
                // 0.119 and pitch 1.025. Volume moves at most 0.3 per second.
                float speed = Mathf.Clamp01(driver.CurrentSpeed / Mathf.Max(0.1f, driver.cruiseSpeed));
                engine.volume = Mathf.MoveTowards(engine.volume, engineVolume * Mathf.Lerp(0.4f, 1f, speed), Time.deltaTime * 0.3f);
                engine.pitch = Mathf.Lerp(0.8f, 1.25f, speed);
            }
            else
            {
                engine.volume = Mathf.MoveTowards(engine.volume, 0f, Time.deltaTime * 0.3f);
                // The engine is stopped only after it has fully faded.
                if (engine.volume <= 0f) engine.Stop();
                horn.Stop();
            }
            // blockedFor resets whenever the truck moves or stops waiting, so only a continuous
            // 0.8 s wait honks.
            if (moving && driver.WaitingForFarmer && driver.CurrentSpeed < 0.2f)
            {
                blockedFor += Time.deltaTime;
                if (blockedFor > 0.8f && Time.time >= nextHorn && horn.clip) { Honk(); }
            }
            else blockedFor = 0f;
        }

        void OnDisable()
        {
            if (engine) engine.Stop();
            if (horn) horn.Stop();
            blockedFor = 0f;
        }
    }
}
