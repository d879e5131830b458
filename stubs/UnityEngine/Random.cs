// Headless stand-in for the Unity engine (see README): Random (seedable xorshift128, deterministic).
namespace UnityEngine
{
    public sealed class Random
    {
        const int DefaultSeed = 0;
        static int s_Seed;
        static uint s0, s1, s2, s3;

        static Random() => Init(DefaultSeed);

        static void Init(int seed)
        {
            s_Seed = seed;
            s0 = (uint)seed;
            s1 = s0 * 1812433253u + 1u;
            s2 = s1 * 1812433253u + 1u;
            s3 = s2 * 1812433253u + 1u;
        }

        internal static void ResetSeed() => Init(DefaultSeed);

        static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        public static int seed
        {
            get => s_Seed;
            set => Init(value);
        }

        // In [0, 1], both ends included, as Unity.
        public static float value => (Next() & 0x7FFFFF) / 8388607f;

        public static float Range(float min, float max) => min + (max - min) * value;

        // min included, max excluded (returns min when max <= min).
        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            return min + (int)(Next() % (uint)(max - min));
        }
    }
}
