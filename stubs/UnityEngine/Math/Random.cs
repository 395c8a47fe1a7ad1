// Stand-in for Unity's Random: one seeded generator (reset by the engine) behind Unity's Random API.
using System;

namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// Every run starts from this fixed seed, and Reset returns to it, so sequences repeat from
        /// run to run; Unity seeds its generator differently at startup and offers InitState, which
        /// this stub lacks.
        /// </summary>
        const int DefaultSeed = 12345;
        static System.Random rng = new System.Random(DefaultSeed);

        internal static void Reset() => rng = new System.Random(DefaultSeed);

        public static float value => (float)(rng.Next(0, 16777217) / 16777216.0);
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
        public static int Range(int minInclusive, int maxExclusive) =>
            minInclusive < maxExclusive ? rng.Next(minInclusive, maxExclusive) : minInclusive > maxExclusive ? minInclusive - rng.Next(0, minInclusive - maxExclusive) : minInclusive;

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f) return p;
                }
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    var p = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f) return p;
                }
            }
        }

        public static Quaternion rotation
        {
            get
            {
                float u1 = value, u2 = value * 2f * MathF.PI, u3 = value * 2f * MathF.PI, a = MathF.Sqrt(1f - u1), b = MathF.Sqrt(u1);
                return new Quaternion(a * MathF.Sin(u2), a * MathF.Cos(u2), b * MathF.Sin(u3), b * MathF.Cos(u3));
            }
        }
    }
}
