using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// Queues the events and, every few seconds, on ForceEventFlush and on quit, hands each to every
/// back end and has them send what they keep. Events come from the reporter's worker thread.
/// </summary>
public class AnalyticsManager : IAnalyticsManager
{
	private readonly List<IAnalyticsImplementationData> implementationData = new List<IAnalyticsImplementationData>();
	private readonly List<IAnalyticsImplementation> implementations = new List<IAnalyticsImplementation>();
	private readonly Queue<AnalyticEvent> eventQueue = new Queue<AnalyticEvent>();
	private readonly object queueLock = new object();
	private readonly object flushLock = new object();
	/// <summary>
	/// Flushes on the thread pool, so no thread of its own outlives the app.
	/// </summary>
	private readonly Timer flushTimer;

	public AnalyticsManager(double flushIntervalSeconds)
	{
		TimeSpan interval = TimeSpan.FromSeconds(flushIntervalSeconds);
		flushTimer = new Timer(state => ForceEventFlush(), null, interval, interval);
		ApplicationManager.DoOnApplicationQuit += Stop;
	}

	public void AddImplementation(IAnalyticsImplementationData data)
	{
		lock (queueLock)
		{
			// Contains compares with the data's Equals.
			if (!implementationData.Contains(data))
			{
				implementationData.Add(data);
				implementations.Add(data.Create());
			}
		}
	}

	public void EnqueueEvent(AnalyticEvent analyticEvent)
	{
		lock (queueLock)
		{
			eventQueue.Enqueue(analyticEvent);
		}
	}

	/// <summary>
	/// Events that come before any back end is set up wait for one.
	/// </summary>
	public void ForceEventFlush()
	{
		lock (flushLock)
		{
			IAnalyticsImplementation[] current;
			lock (queueLock)
			{
				current = implementations.ToArray();
				while (current.Length > 0 && eventQueue.Count > 0)
				{
					AnalyticEvent analyticEvent = eventQueue.Dequeue();
					foreach (IAnalyticsImplementation implementation in current)
					{
						implementation.AddEvent(analyticEvent);
					}
				}
			}
			foreach (IAnalyticsImplementation implementation in current)
			{
				try
				{
					implementation.FireEvents();
				}
				catch (Exception e)
				{
					// One failing back end must not keep the others from sending.
					Utilities.Log.Error("Analytics Manager: Force Event Flush: " + e.Message);
				}
			}
		}
	}

	/// <summary>
	/// Stops the timer and sends what is queued; a later ForceEventFlush still sends.
	/// </summary>
	private void Stop()
	{
		ApplicationManager.DoOnApplicationQuit -= Stop;
		flushTimer.Dispose();
		ForceEventFlush();
	}
}
