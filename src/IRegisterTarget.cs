/// <summary>
/// A target that takes the analytics sinks it reports to.
/// </summary>
public interface IRegisterTarget
{
	void RegisterWithAnalytics(IAnalyticsTarget analytics, IAnalyticsExperience analyticsExperience, IAnalyticsVideo analyticsVideo, IAnalyticsAudio analyticsAudio);
}
