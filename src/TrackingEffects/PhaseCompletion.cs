namespace TrackingEffects
{
	/// <summary>
	/// Progress of an effect phase as a fraction; a finished phase is at FullPercent.
	/// </summary>
	public static class PhaseCompletion
	{
		public const float FullPercent = 1f;
	}
}
