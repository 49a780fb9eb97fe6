/// <summary>
/// An analytics back end: keeps the events it takes and sends them on FireEvents.
/// </summary>
public interface IAnalyticsImplementation
{
	void AddEvent(AnalyticEvent analyticEvent);
	void FireEvents();
}

/// <summary>
/// The settings of a back end; Create builds a back end with its own empty queue.
/// </summary>
public interface IAnalyticsImplementationData
{
	IAnalyticsImplementation Create();
}
