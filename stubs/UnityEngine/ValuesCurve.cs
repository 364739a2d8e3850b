// Stands in for the Unity engine: AnimationCurve, Keyframe and WrapMode.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only Once is declared; Unity's WrapMode also has Default, Loop, PingPong and ClampForever.
    /// </summary>
    public enum WrapMode
    {
        Once = 1
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        private readonly List<Keyframe> m_Keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            m_Keys = new List<Keyframe>(keys);
            m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
        }

        // Cubic Hermite between neighbouring keys; clamped to the first and last key outside them.
        public float Evaluate(float time)
        {
            int n = m_Keys.Count;
            if (n == 0)
            {
                return 0;
            }
            if (time <= m_Keys[0].time)
            {
                return m_Keys[0].value;
            }
            if (time >= m_Keys[n - 1].time)
            {
                return m_Keys[n - 1].value;
            }
            int i = 1;
            while (m_Keys[i].time < time)
            {
                i++;
            }
            Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float dt = k1.time - k0.time;
            float t = (time - k0.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * k0.value + (t3 - 2 * t2 + t) * k0.outTangent * dt
                + (-2 * t3 + 3 * t2) * k1.value + (t3 - t2) * k1.inTangent * dt;
        }
    }
}
