using System;
using System.Collections.Generic;

/// <summary>
/// Base of the area reporters: builds the data every event carries and hands events on.
/// </summary>
public abstract class AAnalyticsReporterBase {
	protected readonly Action<AnalyticEvent> enqueueEvent;

	protected AAnalyticsReporterBase( Action<AnalyticEvent> enqueueEvent, Action forceFlush ) {
		this.enqueueEvent = enqueueEvent;
	}

	/// <summary>
	/// A new dictionary with the app, device and session. Location and IP are left out: the
	/// reporter's worker adds them when they are known.
	/// </summary>
	protected Dictionary<string, object> GenerateDefaultEventData( string eventName = null ) {
		var data = new Dictionary<string, object>();
		data.Add( AnalyticsKeys.Core.TIMESTAMP, DateTime.UtcNow.ToString( "o" ) );
		data.Add( AnalyticsKeys.Core.DEVICE_ID, Utilities.UniqueIDs.VendorID );
		if ( eventName != null ) {
			data.Add( AnalyticsKeys.Core.EVENT_NAME, eventName );
		}

		Identity identity = ConfigurationManager.CurrentIdentity;
		if ( identity != null ) {
			data.Add( AnalyticsKeys.Core.APP_ID, identity.AppID );
			data.Add( AnalyticsKeys.Core.GALDARIX_APP_VERSION, identity.AppVersion );
			data.Add( AnalyticsKeys.Core.ANALYTICS_VERSION, identity.AnalyticsVersion );
			data.Add( AnalyticsKeys.Core.PLATFORM, identity.Platform );
			data.Add( AnalyticsKeys.Core.DEVICE_TYPE, identity.DeviceType );
			data.Add( AnalyticsKeys.Core.DEVICE_OS_VERSION, identity.OSVersion );
			data.Add( AnalyticsKeys.Core.SESSION_ID, identity.SessionID );
			data.Add( AnalyticsKeys.Core.SESSION_COUNT, identity.SessionCount );
		}
		return data;
	}

	/// <summary>
	/// Seconds, rounded to whole seconds.
	/// </summary>
	protected int FloatDurationToInt( float duration ) {
		return (int)Math.Round( duration );
	}
}
