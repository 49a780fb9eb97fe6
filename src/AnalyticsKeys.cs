/// <summary>
/// Names of the analytics events (Log) and of their data (Parameters), per area. Not the
/// PlayerPrefs keys of GlobalDataKeys.AnalyticKeys.
/// </summary>
public static class AnalyticsKeys
{
	/// <summary>
	/// Data every event carries; the Core names are also the post fields of target requests.
	/// </summary>
	public static class Core
	{
		/// <summary>
		/// GenerateDefaultEventData does not add these three keys; per the base summary, the
		/// reporter's worker adds them when they are known.
		/// </summary>
		public const string LATITUDE = "latitude";
		public const string LONGITUDE = "longitude";
		public const string IP_ADDRESS = "ip_address";
		/// <summary>
		/// GenerateDefaultEventData fills this key from identity.AppVersion, and only when an
		/// identity exists.
		/// </summary>
		public const string GALDARIX_APP_VERSION = "app_version";
		public const string DEVICE_TYPE = "device_type";
		public const string DEVICE_OS_VERSION = "os_version";
		public const string DEVICE_ID = "device_id";
		public const string APP_ID = "app_id";
		public const string PLATFORM = "platform";
		public const string SESSION_ID = "session_id";
		/// <summary>
		/// The default data takes this from identity.SessionCount; LogSessionStarted overwrites it
		/// with the count returned by incrementSessionCount.
		/// </summary>
		public const string SESSION_COUNT = "session_count";
		public const string ANALYTICS_VERSION = "analytics_version";
		/// <summary>
		/// Written as DateTime.UtcNow in the round-trip "o" format, with full date, time and a Z
		/// suffix.
		/// </summary>
		public const string TIMESTAMP = "timestamp";
		/// <summary>
		/// Added only when a name is passed to GenerateDefaultEventData. The reporters here call it
		/// without one, so the name travels in AnalyticEvent.name.
		/// </summary>
		public const string EVENT_NAME = "event_name";
	}

	public static class App
	{
		public static class Log
		{
			public const string INSTALLED = "app_installed";
			public const string UPGRADED = "app_upgraded";
			public const string SESSION_STARTED = "session_started";
			public const string SESSION_ENDED = "session_ended";
			public const string URL_VISITED = "url_visited";
			public const string VIDEO_PLAYED = "outside_video_played";
			public const string AUDIO_PLAYED = "outside_audio_played";
			public const string SHARE = "share";
			public const string MENU_BUTTON_PRESSED = "menu_button_pressed";
			public const string FAVORITE = "favorite";
			public const string DEBUG_IDENTIFY = "debug_identify";
		}

		public static class Parameters
		{
			public const string OLD_VERSION = "old_version";
			public const string NEW_VERSION = "new_version";
			/// <summary>
			/// The string "duration" is shared by the App, Target, Experience, Video and Audio
			/// keys. Reporters send it in whole seconds.
			/// </summary>
			public const string DURATION = "duration";
			public const string URL = "url";
			public const string FULLSCREEN = "fullscreen";
			public const string VIDEO_SERVICE = "video_service";
			public const string VIDEO_SERVICE_YOUTUBE = "youtube";
			public const string VIDEO_SERVICE_VIMEO = "vimeo";
			public const string SHARE_TYPE = "share_type";
			public const string SHARE_SERVICE = "share_service";
			/// <summary>
			/// Shared by share and favorite events, both of which also carry CARD_URL.
			/// </summary>
			public const string CARD_ID = "card_id";
			public const string CARD_URL = "card_url";
			public const string BUTTON_TYPE = "button_type";
			public const string BUTTON_NAME = "button_name";
			public const string DEVICE_NAME = "device_name";
			public const string DEPARTMENT = "department";
			public const string DEVICE_CATEGORY = "device_category";
			public const string SPECIAL_EVENT_NAME = "special_event_name";
		}
	}

	public static class Target
	{
		public static class Log
		{
			public const string ACQUIRED = "target_acquired";
			public const string LOST = "target_lost";
			public const string CHAPTER_CHANGE = "target_chapter_change";
		}

		public static class Parameters
		{
			/// <summary>
			/// App and Experience events also carry this key, so target ids read the same in every
			/// area.
			/// </summary>
			public const string ID = "target_id";
			public const string PROJECT_ID = "project_id";
			public const string CONTENT_ID = "content_id";
			public const string COUNT = "target_count";
			/// <summary>
			/// This holds the same string as the other areas' DURATION; only the event name tells
			/// which timing it is.
			/// </summary>
			public const string DURATION = "duration";
			public const string ORIGIN_CHAPTER = "origin_chapter";
			public const string DESTINATION_CHAPTER = "destination_chapter";
		}
	}

	public static class Experience
	{
		public static class Log
		{
			public const string INSTANTIATION_FINISHED = "experience_instantiation_finished";
			public const string STARTED = "experience_started";
			public const string ENDED = "experience_ended";
		}

		public static class Parameters
		{
			/// <summary>
			/// AppAnalyticsReporter.ContentData also writes the experience id under this key.
			/// </summary>
			public const string ID = "experience_id";
			public const string TYPE = "experience_type";
			public const string NAME = "experience_name";
			public const string DOWNLOADS = "downloads";
			public const string SHARE_TITLE = "share_title";
			/// <summary>
			/// This count is also part of the experience timer key, so a start and its end must
			/// carry the same count for the duration to be found.
			/// </summary>
			public const string COUNT = "experience_count";
			public const string BUNDLE_NAME = "bundle_name";
			public const string DURATION = "duration";
			public const string CHAPTER = "chapter";
			/// <summary>
			/// The reporter passes this value through as the caller's string.
			/// </summary>
			public const string REASON_ENDED = "reason_ended";
		}
	}

	public static class Video
	{
		public static class Log
		{
			public const string PLAYED = "video_played";
		}

		public static class Parameters
		{
			/// <summary>
			/// The Video and Audio parameter names are the same strings, so a back end tells the
			/// two apart by event name or membership.
			/// </summary>
			public const string REASON_STOPPED = "reason_stopped";
			public const string PAUSE_COUNT = "pause_count";
			public const string TARGET_LOSS_COUNT = "target_loss_count";
			public const string PERCENT_PLAYED = "percent_played";
			public const string DURATION = "duration";
			public const string AUTO_PLAY = "auto_play";
		}
	}

	public static class Audio
	{
		public static class Log
		{
			public const string PLAYED = "audio_played";
		}

		public static class Parameters
		{
			/// <summary>
			/// These are the same strings as the Video parameters above.
			/// </summary>
			public const string REASON_STOPPED = "reason_stopped";
			public const string PAUSE_COUNT = "pause_count";
			public const string TARGET_LOSS_COUNT = "target_loss_count";
			public const string PERCENT_PLAYED = "percent_played";
			public const string DURATION = "duration";
			public const string AUTO_PLAY = "auto_play";
		}
	}

	public static class Error
	{
		public static class Log
		{
			/// <summary>
			/// A single event name covers every error; the error type key tells them apart.
			/// </summary>
			public const string ERROR = "error";
		}

		public static class Parameters
		{
			/// <summary>
			/// ErrorAnalyticsReporter adds both error keys with Add, so they must differ from every
			/// Core key or Add throws ArgumentException.
			/// </summary>
			public const string TYPE = "error_type";
			public const string MESSAGE = "error_message";
		}
	}
}
