// Stands in for the Unity engine: Random (xorshift128, seedable with InitState, state can be saved and restored).
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            /// <summary>
            /// These four words are public in this stub, whereas Unity keeps the fields of
            /// Random.State private.
            /// </summary>
            public uint s0, s1, s2, s3;
        }

        private static State current = Seeded(Environment.TickCount);

        private static State Seeded(int seed)
        {
            State s;
            s.s0 = (uint)seed;
            s.s1 = s.s0 * 1812433253u + 1;
            s.s2 = s.s1 * 1812433253u + 1;
            s.s3 = s.s2 * 1812433253u + 1;
            return s;
        }

        public static State state
        {
            get => current;
            set => current = value;
        }

        public static void InitState(int seed)
        {
            current = Seeded(seed);
        }

        public static int seed
        {
            // This stub has only a setter that reseeds through InitState, whereas Unity's obsolete
            // seed property can also be read.
            set => InitState(value);
        }

        private static uint Next()
        {
            uint t = current.s0 ^ (current.s0 << 11);
            current.s0 = current.s1;
            current.s1 = current.s2;
            current.s2 = current.s3;
            current.s3 = current.s3 ^ (current.s3 >> 19) ^ t ^ (t >> 8);
            return current.s3;
        }

        // 0 and 1 both included.
        public static float value => (Next() & 0x7FFFFF) / 8388607f;

        public static float Range(float min, float max) => min + (max - min) * value;

        // max is excluded; with max below min the result lies in (max, min].
        public static int Range(int min, int max)
        {
            if (min < max)
            {
                return (int)(min + Next() % (uint)((long)max - min));
            }
            if (min > max)
            {
                return (int)(min - Next() % (uint)((long)min - max));
            }
            return min;
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1)
                    {
                        return v;
                    }
                }
            }
        }
    }
}
