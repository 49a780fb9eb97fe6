using AnalyticsWrapperInternal;

/// <summary>
/// What every target event tells about its target.
/// </summary>
public class AnalyticsDefaultTargetParameters
{
	/// <summary>
	/// Counts target acquisitions across runs; set by AnalyticsReporter.
	/// </summary>
	public static Counter targetCounter;

	public readonly string targetId;
	public readonly string appId;
	public readonly string projectId;
	public readonly string contentId;
	public int targetCount;

	public AnalyticsDefaultTargetParameters(string targetId, string appId, string projectId, string contentId)
	{
		this.targetId = targetId;
		this.appId = appId;
		this.projectId = projectId;
		this.contentId = contentId;
	}
}

/// <summary>
/// What every experience event tells about its experience.
/// </summary>
public class AnalyticsDefaultExperienceParameters
{
	/// <summary>
	/// Counts experience starts across runs; set by AnalyticsReporter.
	/// </summary>
	public static Counter experienceCounter;

	public readonly string experienceId;
	public readonly string experienceType;
	public readonly string experienceName;
	/// <summary>
	/// The experience's downloads as a comma list.
	/// </summary>
	public readonly string downloads;
	public readonly string shareTitle;
	public readonly string targetId;
	public readonly string projectId;
	public readonly string contentId;
	public int experienceCount;
	public int targetCount;

	public AnalyticsDefaultExperienceParameters(string experienceId, string experienceType, string experienceName, string downloads, string shareTitle, string targetId, string projectId, string contentId)
	{
		this.experienceId = experienceId;
		this.experienceType = experienceType;
		this.experienceName = experienceName;
		this.downloads = downloads;
		this.shareTitle = shareTitle;
		this.targetId = targetId;
		this.projectId = projectId;
		this.contentId = contentId;
	}
}

public class AnalyticsDefaultVideoParameters
{
	public readonly string experienceId;
	public readonly bool autoPlay;

	public AnalyticsDefaultVideoParameters(string experienceId, bool autoPlay)
	{
		this.experienceId = experienceId;
		this.autoPlay = autoPlay;
	}
}

public class AnalyticsDefaultAudioParameters
{
	public readonly string experienceId;
	public readonly bool autoPlay;

	public AnalyticsDefaultAudioParameters(string experienceId, bool autoPlay)
	{
		this.experienceId = experienceId;
		this.autoPlay = autoPlay;
	}
}

public class AnalyticsDefaultErrorParameters
{
	public readonly string type;
	public readonly string message;

	public AnalyticsDefaultErrorParameters(string type, string message)
	{
		this.type = type;
		this.message = message;
	}
}
