// Stand-in for Unity's UnityEngine.Gradient, GradientColorKey and GradientAlphaKey (Unity is not
// on this machine): colour and alpha keys over [0, 1], blended linearly between keys and held at
// the end keys' values outside them.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] colors = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] alphas = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])colors.Clone();
            set
            {
                // Unity allows at most 8 colour keys and 8 alpha keys, while this stub, here and
                // in alphaKeys, takes any number.
                colors = (GradientColorKey[])value.Clone();
                Array.Sort(colors, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])alphas.Clone();
            set
            {
                alphas = (GradientAlphaKey[])value.Clone();
                Array.Sort(alphas, (a, b) => a.time.CompareTo(b.time));
            }
        }

        /// <summary>
        /// This always blends, as Unity's default GradientMode.Blend does; Unity's
        /// GradientMode.Fixed, which steps between key colours without blending, has no counterpart
        /// here.
        /// </summary>
        public Color Evaluate(float time)
        {
            Color c = Color.white;
            if (colors.Length > 0)
            {
                int i = Segment(colors.Length, k => colors[k].time, time, out float t);
                Color a = colors[i].color, b = colors[Math.Min(i + 1, colors.Length - 1)].color;
                c = new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, 1f);
            }
            if (alphas.Length > 0)
            {
                int i = Segment(alphas.Length, k => alphas[k].time, time, out float t);
                float a = alphas[i].alpha, b = alphas[Math.Min(i + 1, alphas.Length - 1)].alpha;
                c.a = a + (b - a) * t;
            }
            else
            {
                c.a = 1f;
            }
            return c;
        }

        /// <summary>The key at or before time and how far time lies towards the next key (0 to 1).</summary>
        static int Segment(int count, Func<int, float> timeOf, float time, out float t)
        {
            t = 0f;
            if (time <= timeOf(0))
                return 0;
            if (time >= timeOf(count - 1))
                return count - 1;
            int i = 0;
            while (time >= timeOf(i + 1))
                i++;
            float span = timeOf(i + 1) - timeOf(i);
            t = span > 0f ? (time - timeOf(i)) / span : 0f;
            return i;
        }
    }
}
