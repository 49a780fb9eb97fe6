/*
 * Builds the app events by taking the default event data, adding the fields each call passes in,
 * and handing the event to the enqueue delegate tagged AppAnalytics. A session is timed by a Timer
 * that LogSessionStarted creates and LogSessionEnded reads and clears. A share is held in the
 * shared TrackedEventQueue from TrackShareEventStarted, which gives the caller an id, until
 * LogShareEventEnded looks that id up. URL, media, share and favorite events all start from
 * ContentData. The forceFlush delegate is only passed on to the base.
 */
using System;
using System.Collections.Generic;
using AnalyticsWrapperInternal;

/// <summary>
/// App events. Shares are timed from their start to the callback that ends them.
/// </summary>
public class AppAnalyticsReporter : AAnalyticsReporterBase, IAnalyticsApp {
	/// <summary>
	/// Holds each started share under the id handed back to the caller, until that id is looked up
	/// again.
	/// </summary>
	private readonly TrackedEventQueue<ShareEvent> shares;
	/// <summary>
	/// Called once for each LogSessionStarted; the count it returns is the one the session_started
	/// event carries.
	/// </summary>
	private readonly Func<int> incrementSessionCount;
	/// <summary>
	/// The running session; null when none is, so a repeated end logs nothing.
	/// </summary>
	private AnalyticsWrapperInternal.Timer session;

	public AppAnalyticsReporter( Action<AnalyticEvent> enqueueEvent, Action forceFlush, TrackedEventQueue<ShareEvent> shares, Func<int> incrementSessionCount )
		: base( enqueueEvent, forceFlush ) {
		this.shares = shares;
		this.incrementSessionCount = incrementSessionCount;
	}

	public void LogAppInstalled() {
		Enqueue( AnalyticsKeys.App.Log.INSTALLED, GenerateDefaultEventData() );
	}

	public void LogAppUpgraded( string oldVersion, string newVersion ) {
		var data = GenerateDefaultEventData();
		data[ AnalyticsKeys.App.Parameters.OLD_VERSION ] = oldVersion;
		data[ AnalyticsKeys.App.Parameters.NEW_VERSION ] = newVersion;
		Enqueue( AnalyticsKeys.App.Log.UPGRADED, data );
	}

	public void LogSessionStarted() {
		// A second start replaces any running session without logging its end.
		session = new AnalyticsWrapperInternal.Timer();
		int sessionCount = incrementSessionCount();
		var data = GenerateDefaultEventData();
		// The indexer overwrites the session_count that GenerateDefaultEventData added from the
		// identity, so this event carries the count just returned.
		data[ AnalyticsKeys.Core.SESSION_COUNT ] = sessionCount;
		Enqueue( AnalyticsKeys.App.Log.SESSION_STARTED, data );
	}

	public void LogSessionEnded() {
		if ( session == null ) {
			return;
		}
		var data = GenerateDefaultEventData();
		// Math.Round uses banker's rounding: 12.6 s becomes 13, 12.5 s becomes 12, and 13.5 s
		// becomes 14.
		data[ AnalyticsKeys.App.Parameters.DURATION ] = FloatDurationToInt( session.Duration );
		// Cleared before the event is queued, so a second LogSessionEnded returns at the null
		// check.
		session = null;
		Enqueue( AnalyticsKeys.App.Log.SESSION_ENDED, data );
	}

	public void LogUrlVisited( string url, string experienceId, string targetId, string appId, string projectId, string contentId ) {
		var data = ContentData( experienceId, targetId, appId, projectId, contentId );
		data[ AnalyticsKeys.App.Parameters.URL ] = url;
		Enqueue( AnalyticsKeys.App.Log.URL_VISITED, data );
	}

	public void LogVideoPlayed( string url, string experienceId, string targetId, string appId, string projectId, string contentId, bool fullscreen, int duration, string videoService ) {
		// This duration arrives as an int and is sent as given, without FloatDurationToInt.
		var data = MediaData( url, experienceId, targetId, appId, projectId, contentId, fullscreen, duration );
		data[ AnalyticsKeys.App.Parameters.VIDEO_SERVICE ] = videoService;
		Enqueue( AnalyticsKeys.App.Log.VIDEO_PLAYED, data );
	}

	public void LogAudioPlayed( string url, string experienceId, string targetId, string appId, string projectId, string contentId, bool fullscreen, int duration ) {
		Enqueue( AnalyticsKeys.App.Log.AUDIO_PLAYED, MediaData( url, experienceId, targetId, appId, projectId, contentId, fullscreen, duration ) );
	}

	public void TrackShareEventStarted( string shareType, string cardId, string cardUrl, string experienceId, string targetId, string contentId, string projectId, out int eventId ) {
		// The new share takes shares.IncrementId as its id, and the caller gets back the id that
		// Add returns.
		eventId = shares.Add( new ShareEvent( shares.IncrementId, shareType, cardId, cardUrl, experienceId, targetId, contentId, projectId ) );
	}

	public void LogShareEventEnded( int eventId, string shareService ) {
		ShareEvent share = shares.GetTrackedEvent( eventId );
		// An unknown id logs nothing and gives no error.
		if ( share == null ) {
			return;
		}
		// A null appId leaves the identity's app_id in place.
		var data = ContentData( share.experienceId, share.targetId, null, share.projectId, share.contentId );
		data[ AnalyticsKeys.App.Parameters.SHARE_TYPE ] = share.shareType;
		data[ AnalyticsKeys.App.Parameters.CARD_ID ] = share.cardId;
		data[ AnalyticsKeys.App.Parameters.CARD_URL ] = share.cardUrl;
		data[ AnalyticsKeys.App.Parameters.SHARE_SERVICE ] = shareService;
		data[ AnalyticsKeys.App.Parameters.DURATION ] = FloatDurationToInt( share.Duration );
		Enqueue( AnalyticsKeys.App.Log.SHARE, data );
	}

	public void RemoveShareEvent( int eventId ) {
		shares.GetTrackedEvent( eventId );
	}

	public void LogMenuButtonPressed( string buttonType, string buttonName ) {
		var data = GenerateDefaultEventData();
		data[ AnalyticsKeys.App.Parameters.BUTTON_TYPE ] = buttonType;
		data[ AnalyticsKeys.App.Parameters.BUTTON_NAME ] = buttonName;
		Enqueue( AnalyticsKeys.App.Log.MENU_BUTTON_PRESSED, data );
	}

	public void LogFavorite( string card_id, string card_url, string target_id, string experience_id, string project_id, string content_id ) {
		var data = ContentData( experience_id, target_id, null, project_id, content_id );
		data[ AnalyticsKeys.App.Parameters.CARD_ID ] = card_id;
		data[ AnalyticsKeys.App.Parameters.CARD_URL ] = card_url;
		Enqueue( AnalyticsKeys.App.Log.FAVORITE, data );
	}

	public void LogDebugIdentify( string deviceName, string department, string deviceCategory, string specialEventName ) {
		var data = GenerateDefaultEventData();
		data[ AnalyticsKeys.App.Parameters.DEVICE_NAME ] = deviceName;
		data[ AnalyticsKeys.App.Parameters.DEPARTMENT ] = department;
		data[ AnalyticsKeys.App.Parameters.DEVICE_CATEGORY ] = deviceCategory;
		data[ AnalyticsKeys.App.Parameters.SPECIAL_EVENT_NAME ] = specialEventName;
		Enqueue( AnalyticsKeys.App.Log.DEBUG_IDENTIFY, data );
	}

	/// <summary>
	/// Default data plus the ids of the content; a null appId keeps the identity's.
	/// </summary>
	private Dictionary<string, object> ContentData( string experienceId, string targetId, string appId, string projectId, string contentId ) {
		var data = GenerateDefaultEventData();
		// The experience id goes under the experience key and the other ids under the target keys,
		// so these events use the same data names as the experience and target events.
		data[ AnalyticsKeys.Experience.Parameters.ID ] = experienceId;
		data[ AnalyticsKeys.Target.Parameters.ID ] = targetId;
		data[ AnalyticsKeys.Target.Parameters.PROJECT_ID ] = projectId;
		data[ AnalyticsKeys.Target.Parameters.CONTENT_ID ] = contentId;
		if ( appId != null ) {
			data[ AnalyticsKeys.Core.APP_ID ] = appId;
		}
		return data;
	}

	private Dictionary<string, object> MediaData( string url, string experienceId, string targetId, string appId, string projectId, string contentId, bool fullscreen, int duration ) {
		// The url, fullscreen and duration values are written after the content ids, and they
		// share the App key names.
		var data = ContentData( experienceId, targetId, appId, projectId, contentId );
		data[ AnalyticsKeys.App.Parameters.URL ] = url;
		data[ AnalyticsKeys.App.Parameters.FULLSCREEN ] = fullscreen;
		data[ AnalyticsKeys.App.Parameters.DURATION ] = duration;
		return data;
	}

	private void Enqueue( string eventName, Dictionary<string, object> data ) {
		// Every app event is tagged AppAnalytics only, so a back end set up for other areas does
		// not get it.
		enqueueEvent( new AnalyticEvent( eventName, data, AnalyticInterface.AppAnalytics ) );
	}
}
