// Stand-in for Unity's Random: one global xorshift128 generator whose state can be saved and restored.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            [SerializeField] int s0, s1, s2, s3;
            internal State(uint a, uint b, uint c, uint d) { s0 = (int)a; s1 = (int)b; s2 = (int)c; s3 = (int)d; }
            internal void Get(out uint a, out uint b, out uint c, out uint d) { a = (uint)s0; b = (uint)s1; c = (uint)s2; d = (uint)s3; }
        }

        static uint a, b, c, d;
        static Random() { InitState(Environment.TickCount); }

        public static void InitState(int seed)
        {
            a = (uint)seed;
            b = a * 1812433253u + 1u;
            c = b * 1812433253u + 1u;
            d = c * 1812433253u + 1u;
        }

        public static State state
        {
            get => new State(a, b, c, d);
            set => value.Get(out a, out b, out c, out d);
        }

        static uint Next()
        {
            uint t = a ^ (a << 11);
            a = b; b = c; c = d;
            d = d ^ (d >> 19) ^ t ^ (t >> 8);
            return d;
        }

        // 0 and 1 both included, as Unity.
        public static float value => (Next() & 0x7FFFFFu) / 8388607f;

        // The maximum is excluded (unless min == max).
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive < maxExclusive)
                return (int)(minInclusive + (long)(Next() % (ulong)((long)maxExclusive - minInclusive)));
            return (int)(minInclusive - (long)(Next() % (ulong)((long)minInclusive - maxExclusive)));
        }
    }
}
