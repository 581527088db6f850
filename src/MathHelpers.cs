/*
 * Closed-form polynomial helpers. The cubic and quadratic solvers return every root as a Complex,
 * including complex pairs, and two evaluators compute quartic and quadratic values at a given x in
 * floats.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Mivoza;
using System.Numerics;

public static class MathHelpers
{
	public static List<Complex> GetRootsOfCubic(float a, float b, float c, float d)
	{
        // u is the shift -b/(3a) that removes the squared term; with a of zero the float divisions
        // give infinities or NaN rather than throwing.
        var u = -(b / (3 * a));

        var v = (b * c) / (6 * Mathf.Pow(a, 2)) - Mathf.Pow(b, 3) / (27 * Mathf.Pow(a, 3)) - d / (2 * a);

        var w = c / (3 * a) - Mathf.Pow(b, 2) / (9 * Mathf.Pow(a, 2));


        // If s is positive there is one real root, and if it is negative there are three real
        // roots, reached through complex cube roots; for x³ - 8 (a=1, b=0, c=0, d=-8): v=4, w=0,
        // s=16, r=2, t=0, so x1=2.
        var s = Mathf.Pow(v, 2) + Mathf.Pow(w, 3);

        // Complex roots handle s < 0 (three real roots); t is paired with r so that r·t equals -w.
        var r = Complex.Pow(v + Complex.Sqrt(s), 1.0f / 3.0f);
        // When r is zero, -w / r cannot be used, so t falls back to the other Cardano cube root.
        var t = r == Complex.Zero ? Complex.Pow(v - Complex.Sqrt(s), 1.0f / 3.0f) : -w / r;

        // The primitive cube roots of unity rotate r and t in opposite directions to give the
        // other two roots.
        Complex cubeRoot1 = new(-0.5, Mathf.Sqrt(3) / 2);
        Complex cubeRoot2 = new(-0.5, -Mathf.Sqrt(3) / 2);

        Complex x1 = new Complex(u, 0) + r + t;                    // x1
        Complex x2 = new Complex(u, 0) + (cubeRoot1 * r) + (cubeRoot2 * t);    // x2
        Complex x3 = new Complex(u, 0) + (cubeRoot2 * r) + (cubeRoot1 * t);    // x3

        return new List<Complex>() { x1, x2, x3 };
	}

	public static List<Complex> GetRootsOfQuadratic(float a, float b, float c)
	{
        var delta = b * b - 4 * a * c;

        // Starting from -b as a Complex lets the negative-delta branch add an imaginary part; for
        // a=1, b=0, c=1, delta is -4, giving i and -i.
        Complex x1 = -b;
        Complex x2 = -b;

        if (delta >= 0)
        {
            x1 += Mathf.Sqrt(delta);
            x2 -= Mathf.Sqrt(delta);
        }
        else
        {
            x1 += Complex.ImaginaryOne * Mathf.Sqrt(-delta);
            x2 -= Complex.ImaginaryOne * Mathf.Sqrt(-delta);
        }

        x1 /= (2 * a);
        x2 /= (2 * a);

        return new List<Complex>() { x1, x2 };
    }

    public static float EvaluateQuartic(float a, float b, float c, float d, float e, float x)
    {
        return a * x * x * x * x + b * x * x * x + c * x * x + d * x + e;
    }

    public static float EvaluateQuadratic(float a, float b, float c, float x)
    {
        return a * x * x + b * x + c;
    }
}
