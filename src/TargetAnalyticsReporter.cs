/*
 * Turns target events into AnalyticEvents tagged TargetAnalytics and passes them to the enqueue
 * delegate from the base class. Each event starts from GenerateDefaultEventData, and TargetData
 * then adds the target's app, id, project, content and count. Acquired starts a timer keyed by the
 * target id and Lost stops it. A lost event therefore carries how long the target was tracked, and
 * it is dropped when StopEvent gives no duration.
 */
using System;
using System.Collections.Generic;
using AnalyticsWrapperInternal;

/// <summary>
/// Target events; a target is timed from acquired to lost.
/// </summary>
public class TargetAnalyticsReporter : AAnalyticsReporterBase, IAnalyticsTarget {
	/// <summary>
	/// Shared with the experience reporter, so the keys here start with "target:".
	/// </summary>
	private readonly EventTimer eventTimer;

	public TargetAnalyticsReporter( Action<AnalyticEvent> enqueueEvent, Action forceFlush, EventTimer eventTimer )
		: base( enqueueEvent, forceFlush ) {
		this.eventTimer = eventTimer;
	}

	public void LogTargetAcquired( AnalyticsDefaultTargetParameters defaultTargetParameters ) {
		eventTimer.StartEvent( "target:" + defaultTargetParameters.targetId );
		Enqueue( AnalyticsKeys.Target.Log.ACQUIRED, TargetData( defaultTargetParameters ) );
	}

	/// <summary>
	/// Logs only a target that was acquired, with the time it was tracked.
	/// </summary>
	public void LogTargetLost( AnalyticsDefaultTargetParameters defaultTargetParameters ) {
		// With null parameters the timer lookup is skipped and duration stays null, so nothing is
		// logged.
		float? duration = defaultTargetParameters != null ? eventTimer.StopEvent( "target:" + defaultTargetParameters.targetId ) : null;
		if ( duration == null ) {
			return;
		}
		var data = TargetData( defaultTargetParameters );
		// The tracked time is stored as an int through the base class conversion, next to the
		// default target fields.
		data[ AnalyticsKeys.Target.Parameters.DURATION ] = FloatDurationToInt( duration.Value );
		Enqueue( AnalyticsKeys.Target.Log.LOST, data );
	}

	public void LogTargetChapterChange( AnalyticsDefaultTargetParameters defaultTargetParameters, int originChapter, int destinationChapter ) {
		var data = TargetData( defaultTargetParameters );
		data[ AnalyticsKeys.Target.Parameters.ORIGIN_CHAPTER ] = originChapter;
		data[ AnalyticsKeys.Target.Parameters.DESTINATION_CHAPTER ] = destinationChapter;
		Enqueue( AnalyticsKeys.Target.Log.CHAPTER_CHANGE, data );
	}

	/// <summary>
	/// This dereferences parameters, so unlike LogTargetLost, both Acquired and ChapterChange need
	/// non-null parameters.
	/// </summary>
	private Dictionary<string, object> TargetData( AnalyticsDefaultTargetParameters parameters ) {
		var data = GenerateDefaultEventData();
		data[ AnalyticsKeys.Core.APP_ID ] = parameters.appId;
		data[ AnalyticsKeys.Target.Parameters.ID ] = parameters.targetId;
		data[ AnalyticsKeys.Target.Parameters.PROJECT_ID ] = parameters.projectId;
		data[ AnalyticsKeys.Target.Parameters.CONTENT_ID ] = parameters.contentId;
		data[ AnalyticsKeys.Target.Parameters.COUNT ] = parameters.targetCount;
		return data;
	}

	private void Enqueue( string eventName, Dictionary<string, object> data ) {
		enqueueEvent( new AnalyticEvent( eventName, data, AnalyticInterface.TargetAnalytics ) );
	}
}
