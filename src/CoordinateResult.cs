using UnityEngine;

/// <summary>
/// The device location as Utilities.Core last read it; read by the analytics worker thread.
/// </summary>
public class CoordinateResult
{
	public bool enabled;
	public bool failed;
	public bool acquired;
	/// <summary>
	/// x is the latitude, y the longitude.
	/// </summary>
	public Vector2 coordinates;
}
