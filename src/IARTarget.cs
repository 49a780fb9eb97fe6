using System;

/// <summary>
/// A target as the TargetManager keeps it: its tracking status, when tracking was last lost, the
/// scanner data type that made it, and its activation.
/// </summary>
public interface IARTarget : IRegisterTarget
{
	TrackingStatus CurrentTrackingStatus { get; }
	DateTime LastTrackingLost { get; }
	Type OriginType { get; }
	void Activate(TrackingEffects.ITrackingEffectsCallbacks effectsCallbacks);
	void Deactivate();
	void Dispose();
}
