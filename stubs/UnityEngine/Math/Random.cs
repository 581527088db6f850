// Stand-in for UnityEngine's Random (real: one seedable System.Random; the host reseeds it through InitState).
using System;

namespace UnityEngine
{
    public static partial class Random
    {
        static System.Random generator = new System.Random();

        /// <summary>
        /// Unlike Unity, whose generator is its own, a seed here starts a System.Random, so one
        /// seed gives Unity and this stub different number sequences.
        /// </summary>
        public static void InitState(int seed) => generator = new System.Random(seed);

        // In [0, 1], both ends included.
        public static float value => generator.Next(0, 0x1000001) / 16777216f;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return generator.Next(minInclusive, maxExclusive);
            if (minInclusive == maxExclusive) return minInclusive;
            return generator.Next(maxExclusive + 1, minInclusive + 1);
        }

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

        public static Vector3 onUnitSphere
        {
            get
            {
                while (true)
                {
                    var p = insideUnitSphere;
                    float sq = p.sqrMagnitude;
                    if (sq > 1e-4f) return p / (float)Math.Sqrt(sq);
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
    }
}
