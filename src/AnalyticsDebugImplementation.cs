using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Writes each event to the log (Utilities.Log.Debug, so Log.GetLog keeps it).
/// </summary>
public class AnalyticsDebugImplementation : AAnalyticsImplementation
{
	public AnalyticsDebugImplementation(AnalyticInterface interfaces) : base(interfaces)
	{
	}

	protected override void EventQueueFire(Queue<AnalyticEvent> queue)
	{
		while (queue.Count > 0)
		{
			AnalyticEvent analyticEvent = queue.Dequeue();
			Utilities.Log.Debug("Analytics: " + analyticEvent.name + " {" + string.Join(", ", analyticEvent.data.Select(pair => pair.Key + "=" + pair.Value)) + "}");
		}
	}
}
