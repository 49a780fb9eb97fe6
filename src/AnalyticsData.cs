/// <summary>
/// Configuration entry that sets up the analytics back ends. A back end whose interfaces are 0 is
/// left out.
/// </summary>
public class AnalyticsData : ManagerDataBase
{
	//Events the debug log gets.
	public AnalyticInterface debugInterfaces;

	//Events the Flurry plugin gets.
	public AnalyticInterface flurryInterfaces;

	//Events Mixpanel gets, with the project token.
	public AnalyticInterface mixpanelInterfaces;
	public string mixpanelToken;

	//Events written to a file (under persistentDataPath when relative), kept within the size.
	public AnalyticInterface fileInterfaces;
	public string fileName = "analytics.log";
	public long fileMaxSizeBytes = 1048576;

	/// <summary>
	/// Hands the back ends to the analytics manager. No configuration object is produced, so this
	/// returns null.
	/// </summary>
	public override ConfigurationBase Create(ApplicationManager container)
	{
		IAnalyticsManager mgr = container.GetAnalyticsManager();
		if (debugInterfaces != 0) mgr.AddImplementation(new AnalyticsDebugImplementationData(debugInterfaces));
		if (flurryInterfaces != 0) mgr.AddImplementation(new FlurryImplementationData(flurryInterfaces, null));
		if (mixpanelInterfaces != 0) mgr.AddImplementation(new MixpanelImplementationData(mixpanelInterfaces, mixpanelToken, null));
		if (fileInterfaces != 0) mgr.AddImplementation(new IOWriterImplementationData(fileInterfaces, fileName, fileMaxSizeBytes));
		return null;
	}

	public override bool Equals(object obj)
	{
		var other = obj as AnalyticsData;
		return other != null && debugInterfaces == other.debugInterfaces && flurryInterfaces == other.flurryInterfaces
			&& mixpanelInterfaces == other.mixpanelInterfaces && mixpanelToken == other.mixpanelToken
			&& fileInterfaces == other.fileInterfaces && fileName == other.fileName && fileMaxSizeBytes == other.fileMaxSizeBytes;
	}
}
