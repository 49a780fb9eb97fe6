namespace Targets.Chapters.Transitions
{
	/// <summary>
	/// Where an experience is shown: on its target, or in the middle of the screen.
	/// </summary>
	public enum ExperienceLocation
	{
		Target,
		CenterScreen
	}
}
