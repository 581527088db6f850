// Stand-in for UnityEngine's Mathf (real maths; PerlinNoise is a gradient noise of its own in [0, 1]).
using System;

namespace UnityEngine
{
    public partial struct Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;
        public const float Infinity = float.PositiveInfinity;

        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Tan(float f) => (float)Math.Tan(f);
        public static float Atan(float f) => (float)Math.Atan(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int value) => Math.Abs(value);
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Sign(float f) => f >= 0f ? 1f : -1f;

        // Math.Round rounds halves to even, as the engine does.
        public static float Floor(float f) => (float)Math.Floor(f);
        public static float Ceil(float f) => (float)Math.Ceiling(f);
        public static float Round(float f) => (float)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;

        /// <summary>
        /// Private in this stub, unlike Unity's public Mathf.Repeat, which uses the same formula.
        /// </summary>
        static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0f, length);
        public static float PingPong(float t, float length)
        {
            t = Repeat(t, length * 2f);
            return length - Abs(t - length);
        }

        public static float DeltaAngle(float current, float target)
        {
            float delta = Repeat(target - current, 360f);
            if (delta > 180f) delta -= 360f;
            return delta;
        }

        public static float LerpAngle(float a, float b, float t) => a + DeltaAngle(a, b) * Clamp01(t);

        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime) =>
            SmoothDamp(current, target, ref currentVelocity, smoothTime, Infinity, Time.deltaTime);
        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed) =>
            SmoothDamp(current, target, ref currentVelocity, smoothTime, maxSpeed, Time.deltaTime);

        // The value hangs on a critically damped spring of rate w = 2 / smoothTime tied to the target, and moves by the
        // spring's exact solution over deltaTime: with offset d and velocity v, after t the offset is (d + (v + w d) t) e^(-w t)
        // and the velocity (v - w (v + w d) t) e^(-w t). The spring pulls from at most maxSpeed * smoothTime away, and a step
        // that would carry the value past the target stops it there.
        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
        {
            // Here the decay factor is the exact exponential, while Unity approximates it with 1 /
            // (1 + x + 0.48x² + 0.235x³) for x = rate * deltaTime, so results drift slightly from
            // the engine's, more so for large steps.
            float time = Max(smoothTime, 1e-4f), rate = 2f / time, fade = (float)Math.Exp(-rate * deltaTime);
            float offset = Clamp(current - target, -maxSpeed * time, maxSpeed * time);
            float kick = (currentVelocity + rate * offset) * deltaTime;
            float next = current - offset + (offset + kick) * fade;
            currentVelocity = (currentVelocity - rate * kick) * fade;
            if ((target - current) * (next - target) > 0f) { currentVelocity = 0f; return target; }
            return next;
        }

        public static float SmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime) =>
            SmoothDampAngle(current, target, ref currentVelocity, smoothTime, Infinity, Time.deltaTime);
        public static float SmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime) =>
            SmoothDamp(current, current + DeltaAngle(current, target), ref currentVelocity, smoothTime, maxSpeed, deltaTime);

        // Gradient noise on a unit lattice: 0.5 on lattice points, within [0, 1].
        public static float PerlinNoise(float x, float y)
        {
            double fx = Math.Floor(x), fy = Math.Floor(y);
            int ix = (int)(long)fx & 255, iy = (int)(long)fy & 255;
            float dx = (float)(x - fx), dy = (float)(y - fy);
            float u = Fade(dx), v = Fade(dy);
            int a = Perm[ix] + iy, b = Perm[ix + 1] + iy;
            float n = LerpUnclamped(
                LerpUnclamped(Grad2(Perm[a], dx, dy), Grad2(Perm[b], dx - 1f, dy), u),
                LerpUnclamped(Grad2(Perm[a + 1], dx, dy - 1f), Grad2(Perm[b + 1], dx - 1f, dy - 1f), u), v);
            // The result is clamped to [0, 1] here, while Unity's PerlinNoise can return values
            // slightly below 0 or above 1.
            return Clamp01(0.5f + n * 0.6f);
        }

        public static float PerlinNoise1D(float x)
        {
            double fx = Math.Floor(x);
            int ix = (int)(long)fx & 255;
            float dx = (float)(x - fx);
            float g0 = Perm[ix] / 127.5f - 1f, g1 = Perm[ix + 1] / 127.5f - 1f;
            float n = LerpUnclamped(g0 * dx, g1 * (dx - 1f), Fade(dx));
            return Clamp01(0.5f + n);
        }

        static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);

        static float Grad2(int hash, float x, float y)
        {
            switch (hash & 7)
            {
                case 0: return x + y;
                case 1: return -x + y;
                case 2: return x - y;
                case 3: return -x - y;
                case 4: return x;
                case 5: return -x;
                case 6: return y;
                default: return -y;
            }
        }

        // A fixed shuffle of 0..255 (own small LCG), doubled so lookups need no wrap.
        static readonly int[] Perm = BuildPermutation();

        static int[] BuildPermutation()
        {
            var p = new int[256];
            for (int i = 0; i < 256; i++) p[i] = i;
            uint s = 0x2545F491u;
            for (int i = 255; i > 0; i--)
            {
                s = s * 1664525u + 1013904223u;
                int j = (int)((s >> 8) % (uint)(i + 1));
                (p[i], p[j]) = (p[j], p[i]);
            }
            var perm = new int[514];
            for (int i = 0; i < 514; i++) perm[i] = p[i & 255];
            return perm;
        }
    }
}
