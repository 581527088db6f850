// Stand-in for UnityEngine's AnimationCurve, Keyframe, WrapMode, Gradient, GradientColorKey and GradientAlphaKey (real evaluation).
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only Default (0) and Once (1) are defined here; Unity's WrapMode also has Clamp, Loop,
    /// PingPong and ClampForever, and its Default and Once have these same numbers.
    /// </summary>
    public enum WrapMode
    {
        Default,
        Once,
    }

    public partial struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;
        public float inWeight;
        public float outWeight;

        public Keyframe(float time, float value, float inTangent, float outTangent)
            : this(time, value, inTangent, outTangent, 1f / 3f, 1f / 3f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent, float inWeight, float outWeight)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
            this.inWeight = inWeight;
            this.outWeight = outWeight;
        }
    }

    [System.Serializable]
    public partial class AnimationCurve
    {
        Keyframe[] m_Keys;

        public AnimationCurve() { m_Keys = new Keyframe[0]; }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        // Keys are kept sorted by time; the getter hands out a copy, as the engine does.
        public Keyframe[] keys
        {
            get => (Keyframe[])m_Keys.Clone();
            set
            {
                m_Keys = value == null ? new Keyframe[0] : value.OrderBy(k => k.time).ToArray();
            }
        }

        /// <summary>
        /// Stored only: Evaluate never reads it and always holds the end keys outside the range,
        /// whereas Unity applies the curve's wrap mode there, so a looping or ping-pong curve
        /// evaluates differently.
        /// </summary>
        public WrapMode postWrapMode { get; set; }

        // Cubic Hermite between neighbouring keys using their tangents; held at the end keys outside the range.
        // An infinite tangent on either side makes the segment a step.
        public float Evaluate(float time)
        {
            var k = m_Keys;
            if (k.Length == 0) return 0f;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 0;
            while (time >= k[i + 1].time) i++;
            Keyframe a = k[i], b = k[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * a.value
                 + (t3 - 2f * t2 + t) * dt * a.outTangent
                 + (-2f * t3 + 3f * t2) * b.value
                 + (t3 - t2) * dt * b.inTangent;
        }
    }

    public partial struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public partial struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [System.Serializable]
    public partial class Gradient
    {
        GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set
            {
                m_ColorKeys = value.OrderBy(k => k.time).ToArray();
            }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set
            {
                m_AlphaKeys = value.OrderBy(k => k.time).ToArray();
            }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        // Colour and alpha keys are blended linearly and separately; held at the end keys outside them.
        public Color Evaluate(float time)
        {
            Color c = Color.white;
            var ck = m_ColorKeys;
            if (ck.Length > 0)
            {
                if (time <= ck[0].time) c = ck[0].color;
                else if (time >= ck[ck.Length - 1].time) c = ck[ck.Length - 1].color;
                else
                {
                    int i = 0;
                    while (time >= ck[i + 1].time) i++;
                    float span = ck[i + 1].time - ck[i].time;
                    c = Color.Lerp(ck[i].color, ck[i + 1].color, span > 0f ? (time - ck[i].time) / span : 1f);
                }
            }
            float alpha = 1f;
            var ak = m_AlphaKeys;
            if (ak.Length > 0)
            {
                if (time <= ak[0].time) alpha = ak[0].alpha;
                else if (time >= ak[ak.Length - 1].time) alpha = ak[ak.Length - 1].alpha;
                else
                {
                    int i = 0;
                    while (time >= ak[i + 1].time) i++;
                    float span = ak[i + 1].time - ak[i].time;
                    alpha = Mathf.Lerp(ak[i].alpha, ak[i + 1].alpha, span > 0f ? (time - ak[i].time) / span : 1f);
                }
            }
            return new Color(c.r, c.g, c.b, alpha);
        }
    }
}
