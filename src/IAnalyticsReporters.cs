/*
 * Declares the sinks that analytics are logged through, one interface per area: app-wide, target,
 * experience, video, audio and error. Each call stands for one event. Apart from IAnalyticsApp,
 * the calls take a default-parameters object that holds the shared identifiers, and they add only
 * the values of that event. TargetAnalyticsReporter implements IAnalyticsTarget. IRegisterTarget
 * hands a target its target, experience, video and audio sinks.
 */
using System.Collections.Generic;

/// <summary>
/// App-wide events: install, sessions, outside content, shares, menu presses.
/// </summary>
public interface IAnalyticsApp
{
	void LogAppInstalled();
	void LogAppUpgraded(string oldVersion, string newVersion);
	void LogSessionStarted();
	void LogSessionEnded();
	void LogUrlVisited(string url, string experienceId, string targetId, string appId, string projectId, string contentId);
	void LogVideoPlayed(string url, string experienceId, string targetId, string appId, string projectId, string contentId, bool fullscreen, int duration, string videoService);
	void LogAudioPlayed(string url, string experienceId, string targetId, string appId, string projectId, string contentId, bool fullscreen, int duration);
	/// <summary>
	/// The id handed back through eventId is the one that LogShareEventEnded and RemoveShareEvent
	/// take, so the caller must keep it from the start of a share until it ends or is dropped.
	/// </summary>
	void TrackShareEventStarted(string shareType, string cardId, string cardUrl, string experienceId, string targetId, string contentId, string projectId, out int eventId);
	void LogShareEventEnded(int eventId, string shareService);
	void RemoveShareEvent(int eventId);
	void LogMenuButtonPressed(string buttonType, string buttonName);
	void LogFavorite(string card_id, string card_url, string target_id, string experience_id, string project_id, string content_id);
	void LogDebugIdentify(string deviceName, string department, string deviceCategory, string specialEventName);
}

public interface IAnalyticsTarget
{
	void LogTargetAcquired(AnalyticsDefaultTargetParameters defaultTargetParameters);
	void LogTargetLost(AnalyticsDefaultTargetParameters defaultTargetParameters);
	void LogTargetChapterChange(AnalyticsDefaultTargetParameters defaultTargetParameters, int originChapter, int destinationChapter);
}

public interface IAnalyticsExperience
{
	void LogExperienceInstantiationFinished(AnalyticsDefaultExperienceParameters defaultExperienceParameters, string bundleName, float duration);
	void LogExperienceStarted(AnalyticsDefaultExperienceParameters defaultExperienceParameters, int initiatingChapter);
	void LogExperienceEnded(AnalyticsDefaultExperienceParameters defaultExperienceParameters, int destinationChapter, string reasonEnded);
	/// <summary>
	/// Unlike the fixed-signature calls, this one takes its event name and extra values from the
	/// caller.
	/// </summary>
	void LogExperienceCustomEvent(string eventName, AnalyticsDefaultExperienceParameters defaultExperienceParameters, Dictionary<string, object> customParameters);
}

public interface IAnalyticsVideo
{
	/// <summary>
	/// VideoPlayerBehaviorImpl reports here, or to IAnalyticsAudio instead when its experience is
	/// an AudioExperience.
	/// </summary>
	void LogVideoPlayed(AnalyticsDefaultVideoParameters defaultVideoParameters, string reasonStopped, int pauseCount, int targetLossCount, float percentPlayed, float duration);
}

public interface IAnalyticsAudio
{
	void LogAudioPlayed(AnalyticsDefaultAudioParameters defaultAudioParameters, string reasonStopped, int pauseCount, int targetLossCount, float percentPlayed, float duration);
}

public interface IAnalyticsError
{
	void LogError(AnalyticsDefaultErrorParameters defaultErrorParameters);
}
