// Stand-in for Unity's UnityEngine.AnimationCurve and Keyframe (Unity is not on this machine): a
// curve through its keys, evaluated with cubic Hermite segments from the keys' tangents as Unity
// does, and held at the first and last key's value outside their times.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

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
        Keyframe[] curveKeys;

        /// <summary>A curve without keys, as a new curve field in the inspector.</summary>
        public AnimationCurve() : this(new Keyframe[0]) { }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        /// <summary>A copy of the keys, ordered by time; setting replaces them.</summary>
        public Keyframe[] keys
        {
            get => (Keyframe[])curveKeys.Clone();
            set
            {
                curveKeys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(curveKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public float Evaluate(float time)
        {
            if (curveKeys.Length == 0)
                return 0f;
            if (time <= curveKeys[0].time)
                return curveKeys[0].value;
            int last = curveKeys.Length - 1;
            if (time >= curveKeys[last].time)
                return curveKeys[last].value;
            int i = 0;
            while (time >= curveKeys[i + 1].time)
                i++;
            Keyframe k0 = curveKeys[i], k1 = curveKeys[i + 1];
            float dt = k1.time - k0.time;
            // An infinite tangent makes a step: the segment holds the left key's value.
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent) || dt <= 0f)
                return k0.value;
            float s = (time - k0.time) / dt;
            float s2 = s * s, s3 = s2 * s;
            float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * m0 + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * m1;
        }
    }
}
