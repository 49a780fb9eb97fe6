/*
 * Collects analytics events from per-area reporters, adds IP address and location to them on a
 * background thread, and passes them to a sink supplied at construction. AnalyticsReporter
 * implements every analytics interface by forwarding each call to a per-area reporter, and it
 * gives each of those reporters its own EnqueueEvent, so every event goes through AddToQueue.
 * AddToQueue puts the event on a locked queue and starts a worker thread if none is running. The
 * worker waits for the IP and location lookups to settle, then drains the queue into the sink. The
 * helper types keep persistent counters in PlayerPrefs, time named events, and hold tracked events
 * in order until they are claimed. The reporter also attaches button and slider loggers to view
 * elements, and it logs session start and end from the application's pause and quit events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace AnalyticsWrapperInternal
{
	/// <summary>
	/// A count that survives restarts: it is loaded from PlayerPrefs under prefKey (defaulting to
	/// 0) and written back on every increment.
	/// </summary>
	public class Counter
	{
		public Counter( string prefKey )
		{
			this.prefKey = prefKey;

			count = PlayerPrefs.GetInt( this.prefKey, 0 );
		}

		private readonly string prefKey;
		private int count;

		public int Count
		{
			get
			{
				return count;
			}
		}

		/// <summary>
		/// Pre-increments, stores, then returns the new value, so with 4 stored the call returns 5
		/// and PlayerPrefs holds 5.
		/// </summary>
		public int IncrementCount()
		{
			PlayerPrefs.SetInt( prefKey, ++count );

			return count;
		}
	}

	/// <summary>
	/// Times named events with one Timer per key, and a key stays unique while its timer is
	/// running.
	/// </summary>
	public class EventTimer
	{
		private readonly Dictionary<string, Timer> events = new Dictionary<string,Timer>();

		public EventTimer() { }

		/// <summary>
		/// Returns false for a null or empty key and for a key already running. A duplicate start
		/// leaves the first timer in place, so its duration still counts from the first start.
		/// </summary>
		public bool StartEvent( string key )
		{ 
			if ( string.IsNullOrEmpty( key ) )
			{ 
				Utilities.Log.Error( "Analytics Wrapper Internal: Event Timer: Start Timer: Key was null or emptry" );
				return false;
			}

			if ( events.ContainsKey( key ) )
				return false;
			
			events.Add( key, new Timer() );
			
			return true;
		}

		/// <summary>
		/// Reads the elapsed seconds without stopping the timer, and returns null when the key is
		/// empty or not running.
		/// </summary>
		public float? GetEventDuration( string key )
		{ 
			float? result = null;

			if ( string.IsNullOrEmpty( key ) )
				Utilities.Log.Error( "Analytics Wrapper Internal: Event Timer: Get Event Duration: Key was null or emptry" );
			else if ( events.ContainsKey( key ) )
				result = events[ key ].Duration;

			return result;
		}

		/// <summary>
		/// Returns the elapsed seconds and removes the key, so the key can be started again. A
		/// second stop on the same key returns null.
		/// </summary>
		public float? StopEvent( string key )
		{ 
			float? result = null;

			if ( string.IsNullOrEmpty( key ) )
				Utilities.Log.Error( "Analytics Wrapper Internal: Event Timer: Stop Event: Key was null or emptry" );
			else if ( events.ContainsKey( key ) )
			{ 
				result = events[ key ].Duration;
				events.Remove( key );
			}

			return result;
		}
	}
	/// <summary>
	/// Tracked record of an outside activity; as a Timer it starts timing when constructed.
	/// </summary>
	public class OutsideActivityEvent : TrackedEvent
	{
		public readonly string type;
		public readonly string name;
		public readonly string url;
		public readonly int experienceCount;
		public readonly int targetCount;
		public readonly string experienceId;
		public readonly string targetId;
		public readonly string projectId;
		
		public OutsideActivityEvent( int id, string type, string name, string url, int experienceCount, int targetCount, string experienceId, string targetId, string projectId )
			: base( id )
		{
			this.type = type;
			this.name = name;
			this.url = url;
			this.experienceCount = experienceCount;
			this.targetCount = targetCount;
			this.experienceId = experienceId;
			this.targetId = targetId;
			this.projectId = projectId;
		}
		
		public override string ToString()
		{
			return string.Format( "id: \"{0}\", type: \"{1}\", name: \"{2}\", url: \"{3}\", experienceId: \"{4}\", targetId: \"{5}\", projectId: \"{6}\"", id, type, name, url, experienceId, targetId, projectId );
		}
	}
	/// <summary>
	/// Tracked record of a share, whose Duration counts from the moment it was constructed.
	/// </summary>
	public class ShareEvent : TrackedEvent
	{
		public readonly string shareType;
		public readonly string cardId;
		public readonly string cardUrl;
		public readonly string experienceId;
		public readonly string targetId;
		public readonly string contentId;
		public readonly string projectId;

		public ShareEvent( int id, string shareType, string cardId, string cardUrl, string experienceId, string targetId, string contentId, string projectId )
			: base( id )
		{
			this.shareType = shareType;
			this.cardId = cardId;
			this.cardUrl = cardUrl;
			this.experienceId = experienceId;
			this.targetId = targetId;
			this.contentId = contentId;
			this.projectId = projectId;
		}

		public override string ToString()
		{
			return string.Format( "id: \"{0}\", shareType: \"{1}\", cardId: \"{2}\", cardUrl: \"{3}\", experienceId: \"{4}\", targetId: \"{5}\"", id, shareType, cardId, cardUrl, experienceId, targetId );
		}
	}
	/// <summary>
	/// Measures real seconds since construction using Time.realtimeSinceStartup, which is not
	/// scaled by Time.timeScale.
	/// </summary>
	public class Timer
	{
		public Timer()
		{
			startTime = Time.realtimeSinceStartup;
		}

		private readonly float startTime;

		public float Duration
		{
			get
			{
				// For example, a timer created at 12.5 s and read at 15.0 s gives 2.5.
				return Time.realtimeSinceStartup - startTime;
			}
		}
	}
	/// <summary>
	/// Base for queued records: a Timer plus the integer id that TrackedEventQueue uses to find the
	/// record again.
	/// </summary>
	public abstract class TrackedEvent : Timer
	{
		protected TrackedEvent( int id )
		{
			this.id = id;
		}

		public readonly int id;
	}
	/// <summary>
	/// FIFO of tracked records plus a Counter for issuing ids, persisted under the PlayerPrefs key
	/// passed in.
	/// </summary>
	public class TrackedEventQueue<T> where T : TrackedEvent
	{
		public TrackedEventQueue( string eventCountKey )
		{
			eventTracker = new Counter( eventCountKey );
		}

		private readonly Counter eventTracker;
		private Queue<T> trackedEvents = new Queue<T>();

		public bool IsEmpty
		{ 
			get
			{ 
				return trackedEvents.Count == 0;
			}
		}

		/// <summary>
		/// Queue.Peek throws when the queue is empty, so check IsEmpty first.
		/// </summary>
		public T Peek
		{ 
			get
			{ 
				return trackedEvents.Peek();
			}
		}
		
		/// <summary>
		/// A getter with a side effect: each read advances and persists the counter, so two reads
		/// use up two ids.
		/// </summary>
		public int IncrementId
		{
			get
			{ 
				return eventTracker.IncrementCount();
			}
		}

		/// <summary>
		/// The id is not checked for duplicates; it is returned so the caller can claim the record
		/// later with GetTrackedEvent.
		/// </summary>
		public int Add( T trackedEvent )
		{ 
			trackedEvents.Enqueue( trackedEvent );
			return trackedEvent.id;
		}

		/// <summary>
		/// Takes out the record with the given id. If the head matches, it is dequeued. Otherwise
		/// the queue is copied to a list, the first match is found and removed, the queue is
		/// rebuilt and an error is logged; for example, ids 3,4,5 asked for 4 return 4 and leave
		/// 3,5. The method returns null when the queue is empty or no record matches, and the queue
		/// is unchanged.
		/// </summary>
		public T GetTrackedEvent( int id )
		{
			if ( trackedEvents.Count == 0 )
			{
				Utilities.Log.Error( "Tracked Event Queue: Get Tracked Event: No current tracked events." );
				return default( T );
			}
			T result = trackedEvents.Peek();
			if ( result.id != id )
			{
				List<T> tempList = new List<T>( trackedEvents.ToArray() );
				result = tempList.Find( e => { return e.id == id; } );
				if ( result != null )
				{ 
					tempList.Remove( result );
					trackedEvents = new Queue<T>( tempList );
					Utilities.Log.Error( "Tracked Event Queue: Get Tracked Event: Queue was out of order, ensure we are running this method after the end of each event." );
					return result;
				}
				return result;
			}
			else
				return trackedEvents.Dequeue();
		}

		/// <summary>
		/// Returns null rather than an empty string for an empty queue; otherwise it lists each
		/// record in brackets, followed by a space.
		/// </summary>
		public override string ToString()
		{
			string result = null; 
			foreach ( T trackedEvent in trackedEvents )
				result += "[" + trackedEvent.ToString() + "] ";
			return result;
		}
	}
}
public class AnalyticsReporter : IAnalyticsApp, IAnalyticsAudio, IAnalyticsError, IAnalyticsExperience, IAnalyticsTarget, IAnalyticsVideo
{
	private IAnalyticsTarget targetAnalytics;
	private IAnalyticsExperience experienceAnalytics;
	private IAnalyticsVideo videoAnalytics;
	private IAnalyticsAudio audioAnalytics;
	private IAnalyticsError errorAnalytics;
	private IAnalyticsApp appAnalytics;
	/// <summary>
	/// Set by Quit or the finalizer and read by the worker's wait loop, which then stops polling
	/// and drains at once.
	/// </summary>
	private bool quitting;
	/// <summary>
	/// Final sink for enriched events. The worker calls it while holding incompleteEventsLock.
	/// </summary>
	private readonly Action<AnalyticEvent> enqueueEvent;
	private readonly Action forceFlush;
	/// <summary>
	/// The worker polls this getter and the IP getter every 100 ms until the lookups settle.
	/// </summary>
	private readonly Func<CoordinateResult> coordinatesGetter;
	private readonly Func<IPResult> ipAddressGetter;
	private readonly Func<Identity> getIdentity;
	

	public AnalyticsReporter() { }
	/// <summary>
	/// The per-area reporters get this class's EnqueueEvent and ForceFlush rather than the raw
	/// delegates, so their events are enriched before they reach the sink. The target and
	/// experience reporters share one EventTimer instance.
	/// </summary>
	public AnalyticsReporter( 
		Action<AnalyticEvent> enqueueEvent, 
		Action forceFlush, 
		string outsideEventCountKey,
		string shareEventCountKey,
		string targetAcquisitionCounterKey,
		Func<CoordinateResult> coordinatesGetter, 
		Func<IPResult> ipAddressGetter)
	{
		this.ipAddressGetter = ipAddressGetter;
		this.coordinatesGetter = coordinatesGetter;
		this.enqueueEvent = enqueueEvent;
		this.forceFlush = forceFlush;
		
		AnalyticsWrapperInternal.EventTimer eventTimer = new AnalyticsWrapperInternal.EventTimer();

		AnalyticsWrapperInternal.TrackedEventQueue<AnalyticsWrapperInternal.ShareEvent> sharecollection = new AnalyticsWrapperInternal.TrackedEventQueue<AnalyticsWrapperInternal.ShareEvent>( shareEventCountKey );
		
		// The method group binds to the identity that is current when this line runs.
		appAnalytics = new AppAnalyticsReporter( EnqueueEvent, ForceFlush, sharecollection, ConfigurationManager.CurrentIdentity.IncrementSessionCount );
		targetAnalytics = new TargetAnalyticsReporter( EnqueueEvent, ForceFlush, eventTimer );
		experienceAnalytics = new ExperienceAnalyticsReporter( EnqueueEvent, ForceFlush, eventTimer );
		videoAnalytics = new VideoAnalyticsReporter( EnqueueEvent, ForceFlush );
		audioAnalytics = new AudioAnalyticsReporter( EnqueueEvent, ForceFlush );
		errorAnalytics = new ErrorAnalyticsReporter( EnqueueEvent, ForceFlush );
		// These counters are static, so constructing another reporter replaces them for every
		// parameter object.
		AnalyticsDefaultTargetParameters.targetCounter = new AnalyticsWrapperInternal.Counter( targetAcquisitionCounterKey );
		AnalyticsDefaultExperienceParameters.experienceCounter = new AnalyticsWrapperInternal.Counter( GlobalDataKeys.AnalyticKeys.EXPERIENCE_COUNTER_KEY );
		
		// Covers elements already present; elements loaded later arrive through OnElementLoaded.
		AddAnalyticLoggingOnAllPresentViewElements();
		
		ViewElement.OnElementLoaded += ElementLoaded;
		ApplicationManager.DoOnApplicationWillPause += LogSessionEnded;
		ApplicationManager.DoOnApplicationPause += DoOnApplicationPause;
		ApplicationManager.DoOnApplicationQuit += LogSessionEnded;
		ApplicationManager.DoOnApplicationQuit += Quit;
	}
	/// <summary>
	/// Runs after LogSessionEnded on quit: the static events let go of the reporter, the worker
	/// stops waiting and hands its events on, then everything is flushed.
	/// </summary>
	private void Quit()
	{
		ApplicationManager.DoOnApplicationQuit -= Quit;
		ApplicationManager.DoOnApplicationQuit -= LogSessionEnded;
		ApplicationManager.DoOnApplicationPause -= DoOnApplicationPause;
		ApplicationManager.DoOnApplicationWillPause -= LogSessionEnded;
		ViewElement.OnElementLoaded -= ElementLoaded;
		quitting = true;
		// Copied to a local because the worker sets queueThread to null when it finishes.
		Thread worker = queueThread;
		// Blocks until the worker drains. With quitting set, its wait loop exits after the current
		// 100 ms sleep and lookups.
		if ( worker != null )
			worker.Join();
		// Runs after Join, so the events the worker just passed to the sink are included in the
		// flush.
		forceFlush();
	}
	~AnalyticsReporter()
	{
		// Makes a running worker stop waiting for lookups and drain what it has.
		quitting = true;
		ApplicationManager.DoOnApplicationQuit -= LogSessionEnded;
		ApplicationManager.DoOnApplicationPause -= DoOnApplicationPause;
		ApplicationManager.DoOnApplicationWillPause -= LogSessionEnded;
	}

	#region App
	/// <summary>
	/// The methods in these regions pass their arguments unchanged to the matching per-area
	/// reporter.
	/// </summary>
	public void LogAppInstalled()
	{ 
		appAnalytics.LogAppInstalled();
	}
	public void LogAppUpgraded( string oldVersion, string newVersion )
	{ 
		appAnalytics.LogAppUpgraded( oldVersion, newVersion );
	}
	/// <summary>
	/// Also runs on resume, through DoOnApplicationPause.
	/// </summary>
	public void LogSessionStarted()
	{
		appAnalytics.LogSessionStarted();
	}
	/// <summary>
	/// Also the handler for DoOnApplicationWillPause and DoOnApplicationQuit.
	/// </summary>
	public void LogSessionEnded()
	{ 
		appAnalytics.LogSessionEnded();
	}
	public void LogUrlVisited( string url, string experienceId, string targetId, string appId, string projectId, string contentId )
	{ 
		appAnalytics.LogUrlVisited( url, experienceId, targetId, appId, projectId, contentId );
	}
	public void LogVideoPlayed( string url, string experienceId, string targetId, string appId, string projectId, string contentId, bool fullscreen, int duration, string videoService )
	{ 
		appAnalytics.LogVideoPlayed( url, experienceId, targetId, appId, projectId, contentId, fullscreen, duration, videoService );
	}
	public void LogAudioPlayed( string url, string experienceId, string targetId, string appId, string projectId, string contentId, bool fullscreen, int duration )
	{ 
		appAnalytics.LogAudioPlayed( url, experienceId, targetId, appId, projectId, contentId, fullscreen, duration );
	}
	public void TrackShareEventStarted( string shareType, string cardId, string cardUrl, string experienceId, string targetId, string contentId, string projectId, out int eventId )
	{ 
		appAnalytics.TrackShareEventStarted( shareType, cardId, cardUrl, experienceId, targetId, contentId, projectId, out eventId );
	}
	public void LogShareEventEnded( int eventId, string shareService )
	{ 
		appAnalytics.LogShareEventEnded( eventId, shareService );
	}
	public void RemoveShareEvent( int eventId )
	{ 
		appAnalytics.RemoveShareEvent( eventId );
	}
	public void LogMenuButtonPressed( string buttonType, string buttonName )
	{ 
		appAnalytics.LogMenuButtonPressed( buttonType, buttonName );
	}
	public void LogFavorite( string card_id, string card_url, string target_id, string experience_id, string project_id, string content_id )
	{ 
		appAnalytics.LogFavorite( card_id, card_url, target_id, experience_id, project_id, content_id );
	}
	
	public void LogDebugIdentify( string deviceName, string department, string deviceCategory, string specialEventName )
	{ 
		appAnalytics.LogDebugIdentify( deviceName, department, deviceCategory, specialEventName );
	}
	#endregion
	#region Target
	public void LogTargetAcquired( AnalyticsDefaultTargetParameters defaultTargetParameters )
	{ 
		targetAnalytics.LogTargetAcquired( defaultTargetParameters );
	}
	public void LogTargetLost( AnalyticsDefaultTargetParameters defaultTargetParameters )
	{ 
		targetAnalytics.LogTargetLost( defaultTargetParameters );
	}
	public void LogTargetChapterChange( AnalyticsDefaultTargetParameters defaultTargetParameters, int originChapter, int destinationChapter )
	{ 
		targetAnalytics.LogTargetChapterChange( defaultTargetParameters, originChapter, destinationChapter );
	}
	#endregion
	#region Experience
	public void LogExperienceInstantiationFinished( AnalyticsDefaultExperienceParameters defaultExperienceParameters, string bundleName, float duration )
	{ 
		experienceAnalytics.LogExperienceInstantiationFinished( defaultExperienceParameters, bundleName, duration );
	}
	public void LogExperienceStarted( AnalyticsDefaultExperienceParameters defaultExperienceParameters, int initiatingChapter )
	{ 
		experienceAnalytics.LogExperienceStarted( defaultExperienceParameters, initiatingChapter );
	}
	public void LogExperienceEnded( AnalyticsDefaultExperienceParameters defaultExperienceParameters, int destinationChapter, string reasonEnded )
	{ 
		experienceAnalytics.LogExperienceEnded( defaultExperienceParameters, destinationChapter, reasonEnded );
	}
	public void LogExperienceCustomEvent( string eventName, AnalyticsDefaultExperienceParameters defaultExperienceParameters, Dictionary<string, object> customParameters )
	{ 
		experienceAnalytics.LogExperienceCustomEvent( eventName, defaultExperienceParameters, customParameters );
	}
	#endregion
	#region Video
	public void LogVideoPlayed( AnalyticsDefaultVideoParameters defaultVideoParameters, string reasonStopped, int pauseCount, int targetLossCount, float percentPlayed, float duration )
	{ 
		videoAnalytics.LogVideoPlayed( defaultVideoParameters, reasonStopped, pauseCount, targetLossCount, percentPlayed, duration );
	}
	#endregion
	#region Audio
	public void LogAudioPlayed( AnalyticsDefaultAudioParameters defaultAudioParameters, string reasonStopped, int pauseCount, int targetLossCount, float percentPlayed, float duration )
	{ 
		audioAnalytics.LogAudioPlayed( defaultAudioParameters, reasonStopped, pauseCount, targetLossCount, percentPlayed, duration );
	}
	#endregion
	#region Error
	public void LogError( AnalyticsDefaultErrorParameters defaultErrorParameters )
	{ 
		errorAnalytics.LogError( defaultErrorParameters );
	}
	#endregion
	
	/// <summary>
	/// Handed to every per-area reporter, so all of their events pass through AddToQueue.
	/// </summary>
	protected void EnqueueEvent( AnalyticEvent newEvent )
	{
		AddToQueue( newEvent );
	}
	protected void EnqueueEvents( AnalyticEvent[] newEvents )
	{ 
		// Inherently, we want to enqueue events that need to update at the same time, in order.
		foreach ( AnalyticEvent newEvent in newEvents )
			AddToQueue( newEvent );
	}

	protected void ForceFlush()
	{ 
		forceFlush();
	}

	/// <summary>
	/// Enqueues under the lock, then starts a worker only if none is running. Only the call that
	/// starts the worker decides force. If a worker is draining, this call waits on the lock; by
	/// then queueThread is null, so a new worker starts for this event.
	/// </summary>
	protected void AddToQueue( AnalyticEvent newEvent, bool force = false )
	{
		lock ( incompleteEventsLock )
			incompleteEvents.Enqueue( newEvent );
		
		if ( queueThread == null ) 
		{
			queueThread = new Thread ( () => 
			{
				CompleteEvents( force );
			} );

			queueThread.Start();
		}
	}

	/// <summary>
	/// Non-null while a worker runs; the worker clears it inside the lock.
	/// </summary>
	private Thread queueThread;
	private readonly object incompleteEventsLock = new object();
	/// <summary>
	/// Events waiting for IP and location data, guarded by incompleteEventsLock.
	/// </summary>
	private readonly Queue<AnalyticEvent> incompleteEvents = new Queue<AnalyticEvent>();

	/// <summary>
	/// Runs on the worker thread. It waits while not forced and not quitting, as long as the IP is
	/// not acquired or location is enabled and still pending (neither failed nor acquired). For
	/// example, with the IP acquired and location failed, it stops waiting and adds only the IP.
	/// </summary>
	private void CompleteEvents( bool force = false )
	{
		IPResult ipResult = ipAddressGetter();
		CoordinateResult coordinateResult = coordinatesGetter();

		while ( !force && ( !ipResult.acquired || ( coordinateResult.enabled && !coordinateResult.failed && !coordinateResult.acquired ) ) && !quitting )
		{
			Thread.Sleep( 100 );
			
			ipResult = ipAddressGetter();
			coordinateResult = coordinatesGetter();
		}

		lock ( incompleteEventsLock )
		{
			while ( incompleteEvents.Count > 0 )
			{
				AnalyticEvent newEvent = incompleteEvents.Dequeue();

				// Coordinates are added only when acquired and not exactly (0,0); x becomes
				// latitude and y becomes longitude.
				if ( coordinateResult.acquired && coordinateResult.coordinates != Vector2.zero )
				{
					newEvent.data.Add( AnalyticsKeys.Core.LATITUDE, coordinateResult.coordinates.x.ToString() );
					newEvent.data.Add( AnalyticsKeys.Core.LONGITUDE, coordinateResult.coordinates.y.ToString() );
				}

				if ( ipResult.acquired && !string.IsNullOrEmpty( ipResult.ip ) )
					newEvent.data.Add( AnalyticsKeys.Core.IP_ADDRESS, ipResult.ip );
				
				// Events reach the sink in FIFO order while the lock is held, so AddToQueue
				// callers block until the drain ends.
				enqueueEvent( newEvent );
			}
			if ( force )
				forceFlush();

			// Cleared inside the lock, so an AddToQueue waiting on the lock sees null and starts a
			// new worker for its event.
			queueThread = null;
		}
	}
	
	/// <summary>
	/// Handler for ViewElement.OnElementLoaded. It attaches button and slider loggers under the
	/// element's GameObject and logs an error for a null element.
	/// </summary>
	private void ElementLoaded( ViewElement element )
	{
		if ( element == null )
		{ 
			Utilities.Log.Error( "Analytics Wrapper: Element Loaded: Element was null." );
			return;
		}
		if ( element.gameObject == null )
		{ 
			Utilities.Log.Error( "Analytics Wrapper: Element Loaded: Element's gameobject was null." );
			return;
		}
		AddInputLoggers<UIButton, AnalyticsMenuButtonLogger>( element.gameObject );
		AddInputLoggers<UISlider, AnalyticsMenuSliderLogger>( element.gameObject );
	}
	private void AddAnalyticLoggingOnAllPresentViewElements()
	{
		// Each result is cast back to ViewElement, and entries without a GameObject are skipped.
		UnityEngine.Object[] elements = UnityEngine.Object.FindObjectsOfType( typeof( ViewElement ) );
		
		for ( int i = 0; i < elements.Length; ++i )
		{
			ViewElement viewElement = elements[ i ] as ViewElement;
			GameObject element = viewElement != null ? viewElement.gameObject : null;

			if ( element == null )
				continue;
			
			AddInputLoggers<UIButton, AnalyticsMenuButtonLogger>( element );
			AddInputLoggers<UISlider, AnalyticsMenuSliderLogger>( element );
		}
	}

	private void AddInputLoggers<GuiType, LoggerType>( GameObject go ) where GuiType : UIWidgetContainer where LoggerType : AnalyticsMenuInputLogger
	{
		// Passing true includes inactive children, so hidden widgets also get loggers.
		GuiType[] widgets = go.GetComponentsInChildren<GuiType>( true );
		
		for ( int i = 0; i < widgets.Length; ++i )
			AddInputLogger<GuiType, LoggerType>( widgets[ i ] );
	}
	/// <summary>
	/// Reuses a logger already on the widget or adds one, and in both cases points it at this
	/// reporter. Running twice on one widget leaves a single logger bound to the latest reporter.
	/// </summary>
	private void AddInputLogger<GuiType, LoggerType>( GuiType widget ) where GuiType : UIWidgetContainer where LoggerType : AnalyticsMenuInputLogger
	{		
		LoggerType logger = widget.GetComponent<LoggerType>();
		
		if ( logger != null )
			logger.analytics = this;
		else
		{ 
			logger = widget.gameObject.AddComponent<LoggerType>();
			if ( logger != null )
				logger.analytics = this;
			else
				Utilities.Log.Error( string.Format( "Analytics Wrapper: Add Input Logger: Failed to add a {0} logger onto \"{1}\"", typeof( LoggerType ).ToString(), widget.gameObject.name ) );
		}
	}
	
	/// <summary>
	/// Resuming (pause false) starts a new session; the pausing side is logged through
	/// DoOnApplicationWillPause.
	/// </summary>
	private void DoOnApplicationPause( bool pause )
	{
		if ( !pause )
			LogSessionStarted();
	}
}
