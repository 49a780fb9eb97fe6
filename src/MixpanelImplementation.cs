using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;

/// <summary>
/// Sends the events to the Mixpanel track service over HTTP: one POST per flush, the events as a
/// base64 JSON array in the "data" field. Events the service did not take are kept for the next
/// flush.
/// </summary>
public class MixpanelImplementation : AAnalyticsImplementation
{
	/// <summary>
	/// Plain HTTP, so a run can send it through its HTTP proxy setting.
	/// </summary>
	public const string TRACK_URL = "http://api.mixpanel.com/track";

	private readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
	private readonly string token;
	private readonly SerializationDelegate serializer;

	public MixpanelImplementation(AnalyticInterface interfaces, string token, SerializationDelegate serializer) : base(interfaces)
	{
		this.token = token;
		this.serializer = serializer;
	}

	protected override void EventQueueFire(Queue<AnalyticEvent> queue)
	{
		if (queue.Count == 0)
		{
			return;
		}
		var events = new List<AnalyticEvent>(queue);
		var batch = new List<object>();
		foreach (AnalyticEvent analyticEvent in events)
		{
			var properties = new Dictionary<string, object>(analyticEvent.data);
			properties["token"] = token;
			object deviceId;
			if (analyticEvent.data.TryGetValue(AnalyticsKeys.Core.DEVICE_ID, out deviceId))
			{
				properties["distinct_id"] = deviceId;
			}
			batch.Add(new Dictionary<string, object> { { "event", analyticEvent.name }, { "properties", properties } });
		}
		string json = serializer(batch);
		if (json == null)
		{
			// The serializer has reported the failure; the same events would fail again.
			queue.Clear();
			return;
		}
		try
		{
			var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "data", Convert.ToBase64String(Encoding.UTF8.GetBytes(json)) } });
			string answer = client.PostAsync(TRACK_URL, form).Result.Content.ReadAsStringAsync().Result;
			if (answer.Trim() == "1")
			{
				queue.Clear();
				return;
			}
			Utilities.Log.Warning("Mixpanel Implementation: the service did not take the events: " + answer);
		}
		catch (Exception e)
		{
			Utilities.Log.Warning("Mixpanel Implementation: sending failed: " + e.GetBaseException().Message);
		}
	}
}
