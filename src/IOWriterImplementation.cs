using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Appends each event as one line of JSON to a file and keeps the file within maxSizeBytes by
/// dropping its oldest lines.
/// </summary>
public class IOWriterImplementation : AAnalyticsImplementation
{
	private readonly string path;
	private readonly long maxSizeBytes;
	private readonly SerializationDelegate serializer;

	/// <summary>
	/// A relative filename is taken under persistentDataPath.
	/// </summary>
	public IOWriterImplementation(AnalyticInterface interfaces, string filename, long maxSizeBytes, SerializationDelegate serializer) : base(interfaces)
	{
		path = Path.Combine(Application.persistentDataPath, filename);
		this.maxSizeBytes = maxSizeBytes;
		this.serializer = serializer;
	}

	protected override void EventQueueFire(Queue<AnalyticEvent> queue)
	{
		if (queue.Count == 0)
		{
			return;
		}
		var lines = new List<string>(File.Exists(path) ? File.ReadAllLines(path) : new string[0]);
		while (queue.Count > 0)
		{
			AnalyticEvent analyticEvent = queue.Dequeue();
			string line = serializer(new Dictionary<string, object> { { "event", analyticEvent.name }, { "properties", analyticEvent.data } });
			if (line != null)
			{
				lines.Add(line.Replace("\n", " ").Replace("\r", " "));
			}
		}
		long size = 0;
		foreach (string line in lines)
		{
			size += Encoding.UTF8.GetByteCount(line) + 1;
		}
		int drop = 0;
		while (size > maxSizeBytes && drop < lines.Count)
		{
			size -= Encoding.UTF8.GetByteCount(lines[drop++]) + 1;
		}
		File.WriteAllText(path, lines.Count > drop ? string.Join("\n", lines.GetRange(drop, lines.Count - drop)) + "\n" : string.Empty);
	}
}
