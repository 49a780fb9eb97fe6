/// <summary>
/// A target's tracking state; Unloaded until first activated and again after Dispose.
/// </summary>
public enum TrackingStatus
{
	Unloaded,
	Untracked,
	Tracking,
	ExtendedTracking
}
