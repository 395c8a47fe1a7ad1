// Stand-in for Unity's Animator: current state from CrossFade with a timed transition, parameters and triggers; no poses are computed.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public struct AnimatorStateInfo
    {
        readonly string state;
        internal AnimatorStateInfo(string state) { this.state = state; }
        public bool IsName(string name) => state != null && (name == state || name == "Base Layer." + state);
    }

    public sealed class Animator : Behaviour
    {
        static readonly List<Animator> blending = new List<Animator>();
        public float speed = 1f;
        public bool applyRootMotion;
        RuntimeAnimatorController controller;
        [NonSerialized] string state, next;
        [NonSerialized] float transitionLeft;
        [NonSerialized] Dictionary<int, float> floats;
        [NonSerialized] HashSet<int> triggers;

        Dictionary<int, float> Floats => floats ??= new Dictionary<int, float>();
        HashSet<int> Triggers => triggers ??= new HashSet<int>();

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => controller;
            set
            {
                if (controller == value) return;
                controller = value; state = next = null; transitionLeft = 0f; floats = null; triggers = null;
                blending.Remove(this);
            }
        }

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (0u - (crc & 1u)));
            }
            return (int)~crc;
        }

        /// <summary>
        /// This stub counts normalizedTransitionDuration down as seconds scaled by speed and
        /// ignores layer and normalizedTimeOffset; Unity reads the duration as a fraction of the
        /// state's length.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset)
        {
            transitionLeft = Math.Max(0f, normalizedTransitionDuration);
            if (transitionLeft > 0f) { next = stateName; if (!blending.Contains(this)) blending.Add(this); }
            else { state = stateName; next = null; blending.Remove(this); }
        }

        public bool IsInTransition(int layerIndex) => transitionLeft > 0f;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(state);

        public void SetFloat(int id, float value) => Floats[id] = value;
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            float current = Floats.TryGetValue(id, out float f) ? f : 0f;
            Floats[id] = dampTime <= 0f ? value : current + (value - current) * (1f - MathF.Exp(-Math.Max(0f, deltaTime) / dampTime));
        }

        /// <summary>
        /// Triggers are only stored here and nothing consumes them, whereas Unity resets a trigger
        /// when a transition uses it.
        /// </summary>
        public void SetTrigger(string name) => Triggers.Add(StringToHash(name));
        public void ResetTrigger(string name) => Triggers.Remove(StringToHash(name));

        internal static void AdvanceAll(float dt)
        {
            for (int i = blending.Count - 1; i >= 0; i--)
            {
                var animator = blending[i];
                if (!animator) { blending.RemoveAt(i); continue; }
                if (!animator.isActiveAndEnabled) continue;
                animator.transitionLeft -= dt * Math.Max(0f, animator.speed);
                if (animator.transitionLeft <= 0f) { animator.transitionLeft = 0f; animator.state = animator.next; animator.next = null; blending.RemoveAt(i); }
            }
        }

        internal static void ResetAll() => blending.Clear();
    }
}
