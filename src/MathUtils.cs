using UnityEngine;

/// <summary>
/// Easing curves over a 0..1 parameter.
/// </summary>
public static class MathUtils
{
	public enum EaseType { In }

	/// <summary>
	/// t clamped to 0..1 and eased in by the given power (t^power).
	/// </summary>
	public static float EaseLerp(float t, EaseType type, int power)
	{
		return Mathf.Pow(Mathf.Clamp01(t), power);
	}
}
