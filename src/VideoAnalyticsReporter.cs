/*
 * Turns one video playback's stats into an analytics event. The constructor passes the enqueue and
 * flush callbacks on to the base class, and LogVideoPlayed adds the video's values to the base
 * class's default event data, then hands one PLAYED event to the enqueue callback.
 */
using System.Collections.Generic;

public class VideoAnalyticsReporter : AAnalyticsReporterBase, IAnalyticsVideo {
	public VideoAnalyticsReporter( System.Action<AnalyticEvent> enqueueEvent, System.Action forceFlush ) : base( enqueueEvent, forceFlush ) {
	}

	/// <summary>
	/// Builds one PLAYED event from the experience id, auto play and the playback stats, and queues it.
	/// </summary>
	public void LogVideoPlayed( AnalyticsDefaultVideoParameters defaultVideoParameters, string reasonStopped, int pauseCount, int targetLossCount,
	                            float percentPlayed, float duration ) {
		var parameters = GenerateDefaultEventData();
		parameters.Add( AnalyticsKeys.Experience.Parameters.ID, defaultVideoParameters.experienceId );
		parameters.Add( AnalyticsKeys.Video.Parameters.AUTO_PLAY, defaultVideoParameters.autoPlay );
		parameters.Add( AnalyticsKeys.Video.Parameters.REASON_STOPPED, reasonStopped );
		parameters.Add( AnalyticsKeys.Video.Parameters.PAUSE_COUNT, pauseCount );
		parameters.Add( AnalyticsKeys.Video.Parameters.TARGET_LOSS_COUNT, targetLossCount );
		parameters.Add( AnalyticsKeys.Video.Parameters.PERCENT_PLAYED, percentPlayed );
		// Duration goes in as the int that FloatDurationToInt gives, while percentPlayed above
		// stays a float.
		parameters.Add( AnalyticsKeys.Video.Parameters.DURATION, FloatDurationToInt( duration ) );

		// The event is only queued here; nothing in this method calls forceFlush.
		enqueueEvent( new AnalyticEvent( AnalyticsKeys.Video.Log.PLAYED, parameters, AnalyticInterface.VideoAnalytics ) );
	}
}
