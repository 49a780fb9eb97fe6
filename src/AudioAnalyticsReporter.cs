/*
 * Builds the audio-played analytics event and hands it to the enqueueEvent delegate supplied
 * through the constructor. It does not flush. LogAudioPlayed starts from
 * GenerateDefaultAudioEventData, which takes the base class's default event data and adds the
 * experience id and auto-play flag. It then adds the playback statistics before queueing the event
 * under the audio analytics interface.
 */
using System.Collections.Generic;

public class AudioAnalyticsReporter : AAnalyticsReporterBase, IAnalyticsAudio {
	public AudioAnalyticsReporter( System.Action<AnalyticEvent> enqueueEvent, System.Action forceFlush ) : base( enqueueEvent, forceFlush ) {
	}

	public void LogAudioPlayed( AnalyticsDefaultAudioParameters defaultAudioParameters, string reasonStopped, int pauseCount, int targetLossCount,
	                            float percentPlayed, float duration ) {
		var parameters = GenerateDefaultAudioEventData( defaultAudioParameters );
		// Dictionary.Add throws ArgumentException on a key that is already present, so these keys
		// must differ from those the default data adds.
		parameters.Add( AnalyticsKeys.Audio.Parameters.REASON_STOPPED, reasonStopped );
		parameters.Add( AnalyticsKeys.Audio.Parameters.PAUSE_COUNT, pauseCount );
		parameters.Add( AnalyticsKeys.Audio.Parameters.TARGET_LOSS_COUNT, targetLossCount );
		parameters.Add( AnalyticsKeys.Audio.Parameters.PERCENT_PLAYED, percentPlayed );
		parameters.Add( AnalyticsKeys.Audio.Parameters.DURATION, FloatDurationToInt( duration ) );

		enqueueEvent( new AnalyticEvent( AnalyticsKeys.Audio.Log.PLAYED, parameters, AnalyticInterface.AudioAnalytics ) );
	}

	private Dictionary<string, object> GenerateDefaultAudioEventData( AnalyticsDefaultAudioParameters defaultAudioParameters,
	                                                                  string eventName = null ) {
		var eventData = GenerateDefaultEventData( eventName );

		eventData.Add( AnalyticsKeys.Experience.Parameters.ID, defaultAudioParameters.experienceId );
		eventData.Add( AnalyticsKeys.Audio.Parameters.AUTO_PLAY, defaultAudioParameters.autoPlay );

		return eventData;
	}
}
