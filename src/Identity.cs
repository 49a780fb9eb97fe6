/*
 * App identity data: brand, id, versions, server API level, URLs, tokens and the configuration
 * download timeout. It also carries JSON-ignored runtime values for device type, OS version,
 * platform, session count and session id. Device type and OS version are filled in by a delegate
 * queued through Loom. Until it runs, they read "Unknown" and empty. The session counter is
 * static, and each construction of any Identity replaces it with a new Counter on the same key.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using AnalyticsWrapperInternal;

public class Identity
{
	[JsonIgnore]
	public string DeviceType;

	[JsonIgnore]
	static Counter sessionTracker = null;

	[JsonIgnore]
	string operatingSystem = string.Empty;

	[JsonIgnore]
	System.Guid sessionId = System.Guid.Empty;

	public Identity()
	{
		sessionTracker = new Counter(GlobalDataKeys.AnalyticKeys.SESSION_COUNT_KEY);
		this.InitDeviceType();
	}

	public Identity(int appID, string appBrand, string appVersion, int configurationAPILevel,
		string coreVersion, string analyticsVersion, int configurationDownloadTimeout)
	{
		this.AppBrand = appBrand;
		this.AppID = appID;
		this.AppVersion = appVersion;
		this.ServerAPILevel = configurationAPILevel;
		this.CoreVersion = coreVersion;
		this.AnalyticsVersion = analyticsVersion;
		// This constructor sets BaseRequestURL to empty; the token and URL properties after it
		// stay null.
		this.BaseRequestURL = string.Empty;
		this.ConfigurationDownloadTimeout = configurationDownloadTimeout;

		sessionTracker = new Counter(GlobalDataKeys.AnalyticKeys.SESSION_COUNT_KEY);
		this.InitDeviceType();
	}

	public string AppBrand { get; protected set; }
	public int AppID { get; protected set; }
	public string AppVersion { get; protected set; }
	public string BaseRequestURL { get; protected set; }	// Not currently used - preserved for backwards compat
	public int ServerAPILevel { get; protected set; }
	public string CoreVersion { get; protected set; }
	public string AnalyticsVersion { get; protected set; }
	public string TestFlightToken { get; protected set; }
	public string FlurryTokenAndroid { get; protected set; }
	public string FlurryTokenIOS { get; protected set; }
	public string AppConfigURL { get; protected set; }
	public string CardStreamURL { get; protected set; }
	public string LocalizationURL { get; protected set; }

	/// <summary>
	/// ConfigurationManager passes this to System.Timers.Timer, so it is read as milliseconds.
	/// </summary>
	public int ConfigurationDownloadTimeout { get; protected set; }

	/// <summary>
	/// DeviceType is set to "Unknown" at once. The Unity values are read only inside the queued
	/// delegate, which Loom runs on the main thread.
	/// </summary>
	private void InitDeviceType()
	{
		this.DeviceType = "Unknown";
		Loom.QueueOnMainThread(
			delegate
			{
				this.operatingSystem = SystemInfo.operatingSystem;
				if (Application.platform == RuntimePlatform.Android)
				{
					DeviceType = "Android";
				}
				else
				{
					DeviceType = "Other";
				}
			}
		);
	}

	[JsonIgnore]
	public string Platform
	{
		get
		{
			return Application.platform == RuntimePlatform.IPhonePlayer ? GlobalDataKeys.Platform.IOS : GlobalDataKeys.Platform.ANDROID;
		}
	}

	[JsonIgnore]
	public string OSVersion
	{
		get
		{
			return operatingSystem;
		}
	}

	[JsonIgnore]
	public int SessionCount
	{
		get
		{
			return sessionTracker.Count;
		}
	}

	public int IncrementSessionCount()
	{
		return sessionTracker.IncrementCount();
	}

	/// <summary>
	/// Created on first read and kept, so each Identity has one id for its lifetime.
	/// </summary>
	[JsonIgnore]
	public string SessionID
	{
		get
		{
			if (this.sessionId == System.Guid.Empty)
			{
				this.sessionId = System.Guid.NewGuid();
			}

			return this.sessionId.ToString();
		}
	}

	/// <summary>
	/// Reading SessionID here creates the id if it was not yet set.
	/// </summary>
	public override string ToString()
	{
		return string.Format("[Identity: AppBrand={0}, AppID={1}, AppVersion={2}, BaseRequestURL={3}, ServerAPILevel={4}, CoreVersion={5}, AnalyticsVersion={6}, TestFlightToken={7}, FlurryTokenAndroid={8}, FlurryTokenIOS={9}, AppConfigURL={10}, CardStreamURL={11}, LocalizationURL={12}, Platform={13}, OSVersion={14}, SessionCount={15}, SessionID={16}]", AppBrand, AppID, AppVersion, BaseRequestURL, ServerAPILevel, CoreVersion, AnalyticsVersion, TestFlightToken, FlurryTokenAndroid, FlurryTokenIOS, AppConfigURL, CardStreamURL, LocalizationURL, Platform, OSVersion, SessionCount, SessionID);
	}

}
