/// <summary>
/// Hands each analytics event to every back end and has them send what they keep.
/// </summary>
public interface IAnalyticsManager
{
	/// <summary>
	/// Adds the back end the data describes, unless one with equal data is there already.
	/// </summary>
	void AddImplementation(IAnalyticsImplementationData implementationData);
	void EnqueueEvent(AnalyticEvent analyticEvent);
	void ForceEventFlush();
}
