// Stand-in for UnityEngine.Mathf and UnityEngine.Random.
using System;

namespace UnityEngine
{
  public static class Mathf
  {
    public const float Deg2Rad = (float)Math.PI / 180f;
    public const float Rad2Deg = 180f / (float)Math.PI;
    public static float Abs(float f) { return Math.Abs(f); }
    public static float Cos(float f) { return (float)Math.Cos(f); }
    public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
    public static float Ceil(float f) { return (float)Math.Ceiling(f); }
    public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
    public static int RoundToInt(float f) { return (int)Math.Round(f, MidpointRounding.ToEven); }
    public static float Min(float a, float b) { return a < b ? a : b; }
    public static int Min(int a, int b) { return a < b ? a : b; }
    public static float Max(float a, float b) { return a > b ? a : b; }
    /// <summary>
    /// An empty array throws here at values[0]; Unity returns 0 when no values are given.
    /// </summary>
    public static float Max(params float[] values) { float m = values[0]; foreach (float v in values) if (v > m) m = v; return m; }
    public static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
    public static float Clamp01(float v) { return Clamp(v, 0f, 1f); }
    public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
    public static float MoveTowards(float current, float target, float maxDelta)
    {
      return Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
    }
  }

  public static class Random
  {
    /// <summary>
    /// An unseeded System.Random feeds every draw; Unity lets a seed be set with Random.InitState,
    /// which this stub lacks.
    /// </summary>
    static readonly System.Random rng = new System.Random();
    /// <summary>A float in [0, 1] inclusive.</summary>
    public static float value { get { lock (rng) return (float)rng.Next(0, 16777217) / 16777216f; } }
    /// <summary>Both ends inclusive.</summary>
    public static float Range(float min, float max) { return min + (max - min) * value; }
    /// <summary>max exclusive (min when max &lt;= min).</summary>
    public static int Range(int min, int max) { if (max <= min) return min; lock (rng) return rng.Next(min, max); }
  }
}
