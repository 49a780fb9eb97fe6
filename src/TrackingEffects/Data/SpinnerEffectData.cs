namespace TrackingEffects.Data
{
	/// <summary>
	/// Settings of the spinner shown while a chapter is changing.
	/// </summary>
	public class SpinnerEffectData : EffectBehaviorData
	{
		public SpinnerEffectData() { }
	}
}
