/*
 * Provides shared random numbers and small float and int helpers. One Random, seeded once from a
 * new Guid's hash, is used by every call.
 */
using System;

namespace Framwork
{
    public static class Mathf
    {
        private static Random random;

        /// <summary>
        /// Produces a value in [0, 1).
        /// </summary>
        public static float RandomValue { get { return RandomRange(0, 1f); } }

        static Mathf()
        {
            random = new Random(Guid.NewGuid().GetHashCode());
        }

        /// <summary>
        /// The upper bound is exclusive, as with Random.Next: RandomRange(0, 3) yields 0, 1 or 2.
        /// </summary>
        public static int RandomRange(int min, int max)
        {
            return random.Next(min, max);
        }

        public static float RandomRange(float min, float max)
        {
            // Scales NextDouble into [min, max); for example, 0.5 with min 2 and max 4 gives 3.
            return (float)(random.NextDouble() * (max - min) + min);
        }

        public static float Clamp(float t, float min, float max)
        {
            return t < min ? min : (t > max ? max : t);
        }

        public static float Max(float a, float b)
        {
            return a >= b ? a : b;
        }

        public static float Min(float a, float b)
        {
            return a <= b ? a : b;
        }

        public static int Max(int a, int b)
        {
            return a >= b ? a : b;
        }

        public static int Min(int a, int b)
        {
            return a <= b ? a : b;
        }

    }
}
