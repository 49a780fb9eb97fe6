using System.Collections.Generic;

/// <summary>
/// Hands each event to the platform's Flurry plugin (Utilities.Analytics.FlurryLog) with its values
/// as text. Where acceptableKeys names the event, only those keys go with it.
/// </summary>
public class FlurryImplementation : AAnalyticsImplementation
{
	private readonly SerializationDelegate serializer;
	private readonly Dictionary<string, HashSet<string>> acceptableKeys;

	public FlurryImplementation(AnalyticInterface interfaces, SerializationDelegate serializer, Dictionary<string, HashSet<string>> acceptableKeys) : base(interfaces)
	{
		this.serializer = serializer;
		this.acceptableKeys = acceptableKeys;
	}

	protected override void EventQueueFire(Queue<AnalyticEvent> queue)
	{
		while (queue.Count > 0)
		{
			AnalyticEvent analyticEvent = queue.Dequeue();
			HashSet<string> keys;
			acceptableKeys.TryGetValue(analyticEvent.name, out keys);
			var parameters = new Dictionary<string, string>();
			foreach (var pair in analyticEvent.data)
			{
				if (keys == null || keys.Contains(pair.Key))
				{
					parameters[pair.Key] = pair.Value as string ?? serializer(pair.Value);
				}
			}
			Utilities.Analytics.FlurryLog(analyticEvent.name, parameters);
		}
	}
}
