using System.Collections.Generic;

/// <summary>
/// The analytics areas; an event belongs to one or more of them and a back end takes the events of
/// the areas it is set up for.
/// </summary>
[System.Flags]
public enum AnalyticInterface
{
	AppAnalytics = 1,
	TargetAnalytics = 2,
	ExperienceAnalytics = 4,
	VideoAnalytics = 8,
	AudioAnalytics = 16,
	ErrorAnalytics = 32,
	All = 63
}

/// <summary>
/// Turns event data into text for a back end (IOManager.ProcessAnalyticProperties gives JSON).
/// </summary>
public delegate string SerializationDelegate(object data);

/// <summary>
/// One analytics event. The same instance goes to every back end, so back ends only read it.
/// </summary>
public class AnalyticEvent
{
	public readonly string name;
	public readonly Dictionary<string, object> data;
	public readonly AnalyticInterface membership;

	public AnalyticEvent(string name, Dictionary<string, object> data, AnalyticInterface membership)
	{
		this.name = name;
		this.data = data;
		this.membership = membership;
	}
}
