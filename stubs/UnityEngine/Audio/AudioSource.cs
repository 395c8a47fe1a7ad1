// Stand-in for Unity's AudioSource: play/pause/stop state and a playback position that advances with unscaled time; nothing is heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1 }

    public sealed class AudioSource : Behaviour
    {
        static readonly List<AudioSource> active = new List<AudioSource>();
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float minDistance = 1f, maxDistance = 500f, dopplerLevel = 1f, pitch = 1f;
        public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
        public int priority = 128;
        float m_Volume = 1f, m_SpatialBlend;
        [NonSerialized] bool playing, paused;
        [NonSerialized] float position;

        public float volume { get => m_Volume; set => m_Volume = Math.Clamp(value, 0f, 1f); }
        public float spatialBlend { get => m_SpatialBlend; set => m_SpatialBlend = Math.Clamp(value, 0f, 1f); }
        public bool isPlaying => playing && !paused;

        public float time
        {
            get => position;
            set => position = Math.Clamp(value, 0f, clip ? clip.length : 0f);
        }

        public void Play()
        {
            if (!clip || !isActiveAndEnabled) return;
            Begin();
        }

        void Begin()
        {
            playing = true; paused = false; position = 0f;
            if (!active.Contains(this)) active.Add(this);
        }

        public void Stop() { playing = paused = false; position = 0f; active.Remove(this); }
        public void Pause() { if (playing) paused = true; }
        public void UnPause() => paused = false;

        void OnEnable() { if (playOnAwake && clip) Begin(); }
        void OnDisable() => Stop();

        void Advance(float dt)
        {
            if (!clip) { Stop(); return; }
            if (paused) return;
            float length = clip.length;
            // A negative pitch holds the position still in this stub, while Unity plays the clip
            // backwards.
            position += dt * Math.Max(0f, pitch);
            if (position < length) return;
            if (loop) position = length > 0f ? position % length : 0f;
            else Stop();
        }

        internal static void AdvanceAll(float dt)
        {
            for (int i = active.Count - 1; i >= 0; i--)
            {
                if (i >= active.Count) continue;
                var source = active[i];
                if (!source) active.RemoveAt(i);
                else source.Advance(dt);
            }
        }

        internal static void ResetAll() => active.Clear();
    }
}
