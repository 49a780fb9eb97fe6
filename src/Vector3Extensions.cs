using UnityEngine;

public static class Vector3Extensions
{
	/// <summary>
	/// Squared distance between two points, for comparing distances without a square root.
	/// </summary>
	public static float DistanceSquared(Vector3 a, Vector3 b)
	{
		return (a - b).sqrMagnitude;
	}
}
