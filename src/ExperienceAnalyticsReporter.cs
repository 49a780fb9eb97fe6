/*
 * Builds the experience events from the default data plus the experience's parameters and hands
 * them on tagged ExperienceAnalytics. LogExperienceStarted starts a timer in the shared EventTimer
 * under a key made from the experience id and count. LogExperienceEnded stops that timer and adds
 * the rounded duration only when one comes back. Custom events merge the caller's keys over the
 * standard ones.
 */
using System;
using System.Collections.Generic;
using AnalyticsWrapperInternal;

/// <summary>
/// Experience events; an experience is timed from started to ended.
/// </summary>
public class ExperienceAnalyticsReporter : AAnalyticsReporterBase, IAnalyticsExperience {
	/// <summary>
	/// Shared with the target reporter, so the keys here start with "experience:".
	/// </summary>
	private readonly EventTimer eventTimer;

	/// <summary>
	/// eventTimer is the EventTimer shared with the target reporter.
	/// </summary>
	public ExperienceAnalyticsReporter( Action<AnalyticEvent> enqueueEvent, Action forceFlush, EventTimer eventTimer )
		: base( enqueueEvent, forceFlush ) {
		this.eventTimer = eventTimer;
	}

	public void LogExperienceInstantiationFinished( AnalyticsDefaultExperienceParameters defaultExperienceParameters, string bundleName, float duration ) {
		var data = ExperienceData( defaultExperienceParameters );
		data[ AnalyticsKeys.Experience.Parameters.BUNDLE_NAME ] = bundleName;
		// The caller's float seconds are rounded here, so 2.4 becomes 2.
		data[ AnalyticsKeys.Experience.Parameters.DURATION ] = FloatDurationToInt( duration );
		Enqueue( AnalyticsKeys.Experience.Log.INSTANTIATION_FINISHED, data );
	}

	public void LogExperienceStarted( AnalyticsDefaultExperienceParameters defaultExperienceParameters, int initiatingChapter ) {
		// The timer starts before the data is built, so the build time counts toward the duration.
		eventTimer.StartEvent( TimerKey( defaultExperienceParameters ) );
		var data = ExperienceData( defaultExperienceParameters );
		data[ AnalyticsKeys.Experience.Parameters.CHAPTER ] = initiatingChapter;
		Enqueue( AnalyticsKeys.Experience.Log.STARTED, data );
	}

	public void LogExperienceEnded( AnalyticsDefaultExperienceParameters defaultExperienceParameters, int destinationChapter, string reasonEnded ) {
		var data = ExperienceData( defaultExperienceParameters );
		data[ AnalyticsKeys.Experience.Parameters.CHAPTER ] = destinationChapter;
		data[ AnalyticsKeys.Experience.Parameters.REASON_ENDED ] = reasonEnded;
		// When the key was never started, or a different count is passed, no duration key is added
		// and the event is still sent.
		float? duration = eventTimer.StopEvent( TimerKey( defaultExperienceParameters ) );
		if ( duration != null ) {
			data[ AnalyticsKeys.Experience.Parameters.DURATION ] = FloatDurationToInt( duration.Value );
		}
		Enqueue( AnalyticsKeys.Experience.Log.ENDED, data );
	}

	public void LogExperienceCustomEvent( string eventName, AnalyticsDefaultExperienceParameters defaultExperienceParameters, Dictionary<string, object> customParameters ) {
		var data = ExperienceData( defaultExperienceParameters );
		// A custom key equal to a standard one replaces it, and a null customParameters throws
		// NullReferenceException.
		foreach ( var parameter in customParameters ) {
			data[ parameter.Key ] = parameter.Value;
		}
		Enqueue( eventName, data );
	}

	/// <summary>
	/// The count tells apart runs of the same experience.
	/// </summary>
	private static string TimerKey( AnalyticsDefaultExperienceParameters parameters ) {
		// For example, id "e1" with count 3 gives the key "experience:e1:3".
		return "experience:" + parameters.experienceId + ":" + parameters.experienceCount;
	}

	private Dictionary<string, object> ExperienceData( AnalyticsDefaultExperienceParameters parameters ) {
		var data = GenerateDefaultEventData();
		data[ AnalyticsKeys.Experience.Parameters.ID ] = parameters.experienceId;
		data[ AnalyticsKeys.Experience.Parameters.TYPE ] = parameters.experienceType;
		data[ AnalyticsKeys.Experience.Parameters.NAME ] = parameters.experienceName;
		data[ AnalyticsKeys.Experience.Parameters.DOWNLOADS ] = parameters.downloads;
		data[ AnalyticsKeys.Experience.Parameters.SHARE_TITLE ] = parameters.shareTitle;
		data[ AnalyticsKeys.Experience.Parameters.COUNT ] = parameters.experienceCount;
		data[ AnalyticsKeys.Target.Parameters.ID ] = parameters.targetId;
		data[ AnalyticsKeys.Target.Parameters.PROJECT_ID ] = parameters.projectId;
		data[ AnalyticsKeys.Target.Parameters.CONTENT_ID ] = parameters.contentId;
		data[ AnalyticsKeys.Target.Parameters.COUNT ] = parameters.targetCount;
		return data;
	}

	private void Enqueue( string eventName, Dictionary<string, object> data ) {
		enqueueEvent( new AnalyticEvent( eventName, data, AnalyticInterface.ExperienceAnalytics ) );
	}
}
