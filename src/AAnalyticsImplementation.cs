/*
 * Base for analytics back ends. AddEvent queues only the events whose membership flags overlap
 * this back end's interface flags. FireEvents hands the whole queue to the subclass's
 * EventQueueFire under the same lock.
 */
using System.Collections.Generic;
public abstract class AAnalyticsImplementation : IAnalyticsImplementation
{
	protected abstract void EventQueueFire( Queue<AnalyticEvent> queue );
	protected AnalyticInterface interfaces { get; private set; }
	public AAnalyticsImplementation( AnalyticInterface interfaces )
	{
		this.interfaces = interfaces;
	}
	private readonly Queue<AnalyticEvent> eventQueue = new Queue<AnalyticEvent>();
	private readonly object modifyingQueueLock = new object();

	#region Interface
	public void AddEvent( AnalyticEvent analyticEvent )
	{
		lock( modifyingQueueLock )
		{
			if ( ( analyticEvent.membership & interfaces ) != 0 )
				eventQueue.Enqueue( analyticEvent );
		}
	}

	public void FireEvents()
	{
		lock( modifyingQueueLock )
			EventQueueFire( eventQueue );
	}
	#endregion
}
