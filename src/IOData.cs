/// <summary>
/// Data class used by the download manager.
/// </summary>
public class IOData : ManagerDataBase
{
    //Should we request information using a post call.
    public bool postTargetRequests;

    //Should we force a process kill when android target presses back.
    public bool killProcessOnBack;

	//How much debug information should be shown.
	public int loggingLevel;

    /// <summary>
    /// The patterns and URL lists are passed through to the download manager unchanged.
    /// </summary>
    public string[] initialCacheDevicePatterns;
    public string[][] initialCacheDeviceURLs;

    //Maximum total size of the cache in bytes.
    public int cacheMaxSize = -1;

    //Number of seconds to check for new content.
    public int downloadRefreshInterval = -1;

    //Number of milliseconds before a download times out.
    public int downloadTimeoutMilliseconds = 4000;

    //Number of milliseconds to check for connectivity.
    public int checkConnectivityInterval = 5000;
    
    //Is GPS alloed to send lat and long when requesting targets.
    public bool allowGPS = true;

    /// <summary>
    /// Default Constructor.
    /// </summary>
    public IOData()
    {

    }

    /// <summary>
    /// Custom Constructor.
    /// </summary>
    /// <param name="cacheMaxSize"></param>
    /// <param name="downloadRefreshInterval"></param>
    public IOData(int cacheMaxSize, int downloadRefreshInterval, int checkConnectivityInterval, bool postTargetRequests, bool allowGPS)
    {
        this.cacheMaxSize = cacheMaxSize;
        this.downloadRefreshInterval = downloadRefreshInterval;
        this.checkConnectivityInterval = checkConnectivityInterval;
        this.postTargetRequests = postTargetRequests;
        this.allowGPS = allowGPS;
    }

    /// <summary>
    /// Creates a new Application Data.
    /// </summary>
    /// <param name="container">Container for the ApplicationData.</param>
    /// <returns>Instance of a ApplicationData.</returns>
    public override ConfigurationBase Create(ApplicationManager container)
    {
        // Configuring the IOManager is the whole effect here. No configuration object is produced,
        // so this returns null.
        IOManager mgr = container.GetIOManager();
        mgr.Configure(cacheMaxSize, downloadRefreshInterval, checkConnectivityInterval, downloadTimeoutMilliseconds, loggingLevel, postTargetRequests, allowGPS, killProcessOnBack, initialCacheDevicePatterns, initialCacheDeviceURLs);

        return null;
    }

    public override bool Equals(object obj)
    {
        var other = obj as IOData;

        if (other == null)
        {
            return false;
        }

        // loggingLevel and the initial cache arrays are not compared, so two instances that differ
        // only in those count as equal.
        return (this.cacheMaxSize == other.cacheMaxSize
            && this.downloadRefreshInterval == other.downloadRefreshInterval
            && this.downloadTimeoutMilliseconds == other.downloadTimeoutMilliseconds
            && this.checkConnectivityInterval == other.checkConnectivityInterval
            && this.postTargetRequests == other.postTargetRequests
            && this.allowGPS == other.allowGPS
            && this.killProcessOnBack == other.killProcessOnBack);
    }
}
