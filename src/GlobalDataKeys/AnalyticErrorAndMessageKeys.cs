// AnalyticErrorAndMessageKeys.cs
// All string key/value data (including the Analytics) should be located in the GlobalDataKeys namespace.
//
// These constants should not be localized. These are special purpose constants that make the application ready
// to be translated.
namespace GlobalDataKeys
{
	/// <summary>
	/// Storage keys for persisted counters; changing a value loses the stored counts.
	/// </summary>
	public static class AnalyticKeys
	{
		public static readonly string SESSION_COUNT_KEY = "sessionCount";
		public static readonly string OUTSIDE_EVENT_COUNT_KEY = "outsideEventCountKey";
        public static readonly string SHARE_EVENT_COUNT_KEY = "shareEventCountKey";
        public static readonly string EXPERIENCE_COUNTER_KEY = "experienceCounterKey";
        public static readonly string TARGET_ACQUISITION_COUNTER_KEY = "targetAcquisitionCounterKey";
	}

    public static class Layers
    {
        public static readonly string BACKGROUND_CAMERA_LAYER = "BackgroundCamera";
    }

	/// <summary>
	/// Keys passed with hard errors to pick the error to show.
	/// </summary>
	public static class ErrorKeys
	{
		public static readonly string DOWNLOAD_ERROR = "downloadError";
		public static readonly string INTERNAL_ERROR = "internalError";
		public static readonly string LOCAL_CONTENT_ERROR = "localContentError";
		public static readonly string CLOUD_CONTENT_ERROR = "cloudContentError";
		public static readonly string LOCAL_CONFIGURATION_ERROR = "localConfigurationError";
		public static readonly string NO_CONNECTIVITY_ERROR = "noConnectivity";
		public static readonly string LOW_CONNECTIVITY_ERROR = "lowConnectivity";
		public static readonly string DATETIME_ERROR = "dateTimeError";
		public static readonly string BUNDLE_ERROR = "bundleError";
		public static readonly string UPLOAD_ERROR = "uploadError";
	}

	public static class MessageKeys
	{
		public static readonly string SHARE_SUBJECT = "shareSubject";
	}

	/// <summary>
	/// Display strings used as-is, not looked up through localization.
	/// </summary>
	public static class Language
	{
		public static readonly string ADD_FAVOURITE = "Add to Favourites";
		public static readonly string REMOVE_FAVOURITE = "Remove from Favourites";
	}

	/// <summary>
	/// Lower-case platform names; Identity.Platform returns IOS on iOS and ANDROID elsewhere.
	/// </summary>
	public static class Platform
	{
		public static readonly string ANDROID = "android";
		public static readonly string IOS = "ios";
		public static readonly string UNKNOWN = "unknown";
	}

}
