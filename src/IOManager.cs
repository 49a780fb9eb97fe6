using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using DownloadSystem;

using Utilities;

using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

/// <summary>
/// Manager that controls all IO requests
/// </summary>
public class IOManager : MonoBehaviour
{
	/// <summary>
	/// Created in Awake, so the static accessors that do not check for an instance must not run
	/// before this object has woken.
	/// </summary>
	private DownloadManager downloadManager;
	private IConnectivityProvider connectivityProvider;

	private bool postTargetRequests;
	private bool killProcessOnBack;

	/// <summary>
	/// Static so LoggingLevel can be read without an instance; it keeps its last value from
	/// Configure.
	/// </summary>
	private static int loggingLevel;

	/// <summary>
	/// Kept only to be passed to the download manager when EvaluateInitialCacheRequests runs, so
	/// Configure must come first.
	/// </summary>
	private string[] initialCacheDevicePatterns;
	private string[][] initialCacheDeviceURLs;

	private bool allowGPS = true;

	/// <summary>
	/// Builds every server URL from ConfigurationManager.CurrentIdentity, so an identity must be
	/// loaded before any URL-based request.
	/// </summary>
	private ServerRequestGenerator reqGen = new ServerRequestGenerator();

	//Holds the static instance of this class.
	private static IOManager instance = null;

	/// <summary>
	/// Signature of a per-path action. IORequestsHandler passes it one path at a time along with
	/// its own completion callback.
	/// </summary>
	public delegate void PerformIORequest(string request, IORequestComplete callback);

	/// <summary>
	/// Every asset callback receives the data, the URL it was asked for and an error. On failure
	/// the data is null and the error is set.
	/// </summary>
	public delegate void AssetReturned<T>(T data, string url, string error);

	/// <summary>
	/// A null or empty error means success. Callers test this with string.IsNullOrEmpty.
	/// </summary>
	public delegate void IORequestComplete(string error = null);

	/// <summary>
	/// persistentPath is null whenever error is set.
	/// </summary>
	public delegate void LocalIORequestComplete(string persistentPath, string error);
	public delegate void CacheCheck(bool cached);

	/// <summary>
	/// Values of LoggingLevel: warnings need more than NONE, debug messages more than ERRORS.
	/// </summary>
	public static class LogLevel
	{
		public const int NONE = 0;
		public const int ERRORS = 1;
	}

	/// <summary>
	/// DownloadPercentage of the current download. 0.5 is 50% download, 1 is 100% downloaded.
	/// </summary>
	public static float DownloadPercent
	{
		// Throws if no IOManager has woken, because there is no null check here.
		get { return instance.downloadManager.DownloadPercent; }
	}

	/// <summary>
	/// What download debug information to show.
	/// </summary>
	public static int LoggingLevel
	{
		get { return loggingLevel; }
	}

	/// <summary>
	/// Gives the connectivity status back in a static way for easier accessibility.
	/// </summary>
	/// <returns></returns>
	public static ConnectivityStatus GetConnectivityStatus()
	{
		// Goes through the ConnectivityProvider type, not the instance field, so this works before
		// Awake as far as this file shows.
		return ConnectivityProvider.GetConnectivityStatus();
	}

	/// <summary>
	/// Returns weather or not the app is reachable.
	/// </summary>
	/// <returns></returns>
	public static bool IsConnected()
	{
		//If we dont have an instance, just return connected for offline builds.
		if (instance == null)
		{
			// With no manager, the app counts as online, so callers do not block on a check that
			// can never run.
			return true;
		}

		// Only full connectivity counts. Any lesser status reports false.
		return ConnectivityProvider.GetConnectivityStatus() == ConnectivityStatus.FullConnectivity;
	}

	/// <summary>
	/// Called when this object is being made then sets the instance to this. Also creates the download manager.
	/// </summary>
	private void Awake() 
	{
		// The last IOManager to wake replaces any earlier one as the static instance.
		instance = this;

		// One handler is shared by the cache manager and the download manager so both serialize
		// the same way.
		ISerializationHandler serializationHandler = new SerializationHandler();

		downloadManager = new DownloadManager
		(	
			new FileCacheManager
			(
				Path.Combine(DeviceData.ApplicationCachePath, GlobalDataKeys.IO.DirectoryNames.FILE_CACHE_DIRECTORY),
				Path.Combine(DeviceData.ApplicationCachePath, GlobalDataKeys.IO.FileNames.JSON_MANIFEST_FILE_NAME),
				serializationHandler
			),

			new FileDownloader
			(
				10000,
				400
			),

			serializationHandler
		);

		// The provider is added as a component so it lives and dies with this GameObject.
		connectivityProvider = gameObject.AddComponent<ConnectivityProvider>();
		// Registered before Start so the download manager hears the very first connectivity
		// result.
		connectivityProvider.RegisterConnectivityResponder( downloadManager );
        connectivityProvider.Start();

		// Unsubscribed in OnDestroy so the static event does not keep calling into a destroyed
		// manager.
		ApplicationManager.DoOnApplicationPause += DoOnApplicationPause;
	}

	void OnDestroy()
	{
		ApplicationManager.DoOnApplicationPause -= DoOnApplicationPause;
	}

	/// <summary>
	/// Called when the object is toggled off. Cancels any downloads taking place.
	/// </summary>
	private void OnDisable()
	{
		// Guarded because OnDisable can run during teardown after Awake failed to finish.
		if (downloadManager != null)
		{
			downloadManager.CancelDownloads();
		}
	}

	void DoOnApplicationPause(bool pause)
	{
		// Pausing drops all in-flight downloads. Resuming does not restart them; it only re-checks
		// reachability, so callers must request again.
		if (pause)
		{
			CancelDownloads();
		}
		else
		{
			UpdateReachability();
		}
	}

	/// <summary>
	/// Restarts the connectivity check, for example after the app returns from the background.
	/// </summary>
	public void UpdateReachability()
	{
		if (connectivityProvider != null)
		{
			connectivityProvider.Start();
		}
	}

	/// <summary>
	/// Configures the Download Manager. First called from the application manager.
	/// </summary>
	/// <param name="cacheMaxSize">Cache max size.</param>
	/// <param name="downloadRefreshInterval">Seconds in between downloads and refreshes. -1 for no refresh.</param>
	/// <param name="downloadTimeout">Download timeout.</param>
	public void Configure(int cacheMaxSize, int downloadRefreshInterval, int checkConnectivityInterval, int downloadTimeout, int loggingLevel, bool postTargetRequests, bool allowGPS, bool killProcessOnBack, string[] initialCacheDevicePatterns, string[][] initialCacheDeviceURLs)
	{
		// Must run after Awake, because connectivityProvider and downloadManager are created
		// there.
		connectivityProvider.checkConnectivityInterval = checkConnectivityInterval;
		downloadManager.Configure(cacheMaxSize, downloadRefreshInterval, downloadTimeout);

		// Written to the static field, so the setting applies to every caller, not just this
		// instance.
		IOManager.loggingLevel = loggingLevel;
		this.postTargetRequests = postTargetRequests;
		this.allowGPS = allowGPS;
		this.killProcessOnBack = killProcessOnBack;

		this.initialCacheDevicePatterns = initialCacheDevicePatterns;
		this.initialCacheDeviceURLs = initialCacheDeviceURLs;
	}

    /// <summary>
    /// Clears the cache of the IOManager.
    /// </summary>
    public static void ClearCache()
    {
        // Throws if no instance exists; unlike the cancel methods, there is no guard here.
        instance.downloadManager.ClearCache();
    }

	/// <summary>
	/// Does nothing when there is no instance. It uses the patterns and URLs stored by Configure,
	/// which are null if Configure has not run.
	/// </summary>
	public static void EvaluateInitialCacheRequests()
	{
		if(instance != null && instance.downloadManager != null)
		{
			instance.downloadManager.EvaluateInitialCacheRequests(instance.initialCacheDevicePatterns,
																instance.initialCacheDeviceURLs);
		}
	}

	public static void RegisterConnectivityResponder( IConnectivityResponder responder )
	{
		if(instance != null)
		{
			// Without an instance the responder is dropped silently and will never be told of
			// connectivity changes.
			instance.connectivityProvider.RegisterConnectivityResponder( responder );
		}
	}

	public static void UnregisterConnectivityResponder( IConnectivityResponder responder )
	{
		if(instance != null)
		{
			instance.connectivityProvider.UnregisterConnectivityResponder( responder );
		}
	}

    /// <summary>
    /// Downloads a series of requests.
    /// </summary>
    /// <param name="paths">Requests to download.</param>
    /// <param name="callback">Callback for when the pre download is complete.</param>
    public static void Download(string[] paths, IORequestComplete callback)
    {
        // Fires callback once, after every path has finished. The error passed is the last one
        // reported, not the first.
        IORequestsHandler.Create(paths, callback, (path, done) => instance.downloadManager.Download(path, done), instance.downloadManager.CancelDownload);
    }

    /// <summary>
    /// Downloads a asset from the server or cache.
    /// </summary>
    /// <param name="path">Url to the asset.</param>
    /// <param name="callback">Callback for when the asset is downloaded.</param>
    public static void Download(string path, IORequestComplete callback)
    {
		if(instance != null && instance.downloadManager != null)
		{
	        instance.downloadManager.Download(path, callback);
		}
		else
		{
    		// Logs only. The callback is never called here, so a caller waiting on it will wait
    		// forever.
    		Log.Error("IOManager: Download manager was null.");
		}
    }

    /// <summary>
    /// Cancel the download of a request if there is one pending.
    /// </summary>
    /// <param name="url">Url of the download to stop.</param>
    public static void CancelDownload(string url)
    {
		if(instance != null && instance.downloadManager != null)
		{
	        instance.downloadManager.CancelDownload(url);
		}
    }

    /// <summary>
    /// Cancel the downloading of a series of downloads.
    /// </summary>
    /// <param name="urls">Urls to cancel.</param>
    public static void CancelDownloads(string[] urls)
    {
		if(instance != null && instance.downloadManager != null)
		{
	        // A null urls array throws here once the instance checks pass.
	        foreach (string url in urls)
	        {
	            instance.downloadManager.CancelDownload(url);
	        }
        }
    }

    /// <summary>
    /// Cancels all downloads taking place in the download manager.
    /// </summary>
    public static void CancelDownloads()
    {
		if(instance != null && instance.downloadManager != null)
		{
	        instance.downloadManager.CancelDownloads();
		}
    }

    /// <summary>
    /// Gets a asset bundle at the requested path.
    /// </summary>
    /// <param name="path">Url to the asset bundle.</param>
    /// <param name="callback">Callback for when the asset is downloaded.</param>
    /// <param name="getNext">Should the next asset bundle in the cache be brought back if this one errors out.</param>
    public static void GetAssetBundle(string path, IOManager.AssetReturned<Object> callback, bool getNext)
    {
        // RunCoroutine is handed down so the download manager can start coroutines on this
        // MonoBehaviour.
        instance.downloadManager.GetAssetBundle(path, callback, RunCoroutine, getNext);
    }

    /// <summary>
    /// Gets a asset bytes at the requested path.
    /// </summary>
    /// <param name="path">Url to the asset.</param>
    /// <param name="callback">Callback for when the asset is downloaded.</param>
    /// <param name="removeFromCache">Should the file be removed from the cache after loading. Default set to false.</param>
    public static void GetBytes(string path, IOManager.AssetReturned<byte[]> callback, bool removeFromCache = false)
    {
        // The coroutine runs on this GameObject, so disabling or destroying it stops the load and
        // the callback may never fire.
        instance.StartCoroutine(instance.downloadManager.GetBytes(path, callback, removeFromCache));
    }

    /// <summary>
    /// Gets a asset string at the requested path.
    /// </summary>
    /// <param name="path">Url to the asset.</param>
    /// <param name="callback">Callback for when the asset is downloaded.</param>
    /// <param name="removeFromCache">Should the file be removed from the cache after loading. Default set to false.</param>
    public static void GetText(string path, IOManager.AssetReturned<string> callback, bool removeFromCache = false)
    {
        instance.StartCoroutine(instance.downloadManager.GetText(path, callback, removeFromCache));
    }

    /// <summary>
    /// Gets a asset texture at the requested path.
    /// </summary>
    /// <param name="path">Url to the asset.</param>
    /// <param name="callback">Callback for when the asset is downloaded.</param>
    /// <param name="removeFromCache">Should the file be removed from the cache after loading. Default set to false.</param>
    public static void GetTexture(string path, IOManager.AssetReturned<Texture2D> callback, bool removeFromCache = false)
    {
        instance.StartCoroutine(instance.downloadManager.GetTexture(path, callback, removeFromCache));
    }

    /// <summary>
    /// Gets a asset audio clip at the requested path.
    /// </summary>
    /// <param name="path">Url to the asset.</param>
    /// <param name="callback">Callback for when the asset is downloaded.</param>
    /// <param name="removeFromCache">Should the file be removed from the cache after loading. Default set to false.</param>
    public static void GetAudioClip(string path, IOManager.AssetReturned<AudioClip> callback, bool removeFromCache = false)
    {
        instance.StartCoroutine(instance.downloadManager.GetAudioClip(path, callback, removeFromCache));
    }

    /// <summary>
    /// Runs the coroutine. Used as a multiplexor.
    /// </summary>
    /// <param name="coroutine">Coroutine to run.</param>
    private static void RunCoroutine(IEnumerator coroutine)
    {
        instance.StartCoroutine(coroutine);
    }

    /// <summary>
    /// Gets the local path to the specified asset.
    /// </summary>
    /// <param name="path">Url of the asset.</param>
    /// <param name="removeFromCache">Should the file be removed from the cache after loading. Default set to false.</param>
    /// <returns>Returns the local path of the file being grabbed. Returns empty if the file isn't in the cache.</returns>
    public static string GetLocalPath(string path, bool removeFromCache = false)
    {
        // The path is returned unchanged, even when empty.
        string localPath = instance.downloadManager.GetLocalPath(path);

        if ( string.IsNullOrEmpty(localPath) )
        {
            // A miss is reported as a soft error, not thrown. Callers must still check for an
            // empty string.
            ErrorSystem.RaiseSoftError( new FileNotFoundException( "IO Manager: Get Local Path: File Not Found in Cache" ) );
        }
        return localPath;
    }

    /// <summary>
    /// Is the IOManager allowing target requests to be posted.
    /// </summary>
    public static bool PostTargetRequests
    {
        get
        {
            if (instance != null)
            {
                return instance.postTargetRequests;
            }
            // With no instance this falls back to GET requests in DownloadTarget.
            return false;
        }
    }

    /// <summary>
    /// Is the IOManager allows GPS to send back coordinates.
    /// </summary>
    public static bool AllowGPS
    {
        get
        {
            if (instance != null)
            {
                return instance.allowGPS;
            }
            // With no instance, GPS counts as not allowed.
            return false;
        }
    }

    /// <summary>
    /// Destroys the android process when the 'back' key is pressed.
    /// </summary>
    public static bool KillProcessOnBack
    {
        get
        {
            if (instance != null)
            {
                return instance.killProcessOnBack;
            }
            return false;
        }
    }

    /// <summary>
    /// Loads a asset from inside the streaming assets path onto the persistent cache so that it can be supported under all versions of Android from APK 2.3.3
    /// </summary>
    /// <param name="streamingAssetPath">The content path of the asset to be loaded.</param>
    /// <param name="callback">The callback for receiving the information.</param>
    public static void LocalLoad(string streamingAssetPath, LocalIORequestComplete callback)
    {
        // The path and callback travel together as one pair into the coroutine.
        instance.StartCoroutine(ProcessLocalLoad(new KeyValuePair<string, LocalIORequestComplete>(streamingAssetPath, callback)));
    }

    /// <summary>
    /// Loads a asset from model local using www and moves it to the  persistent path.
    /// </summary>
    /// <param name="streamingAssetPath">The model local path of the asset.</param>
    /// <param name="callback">The callback for receiving the information.</param>
    private static IEnumerator ProcessLocalLoad(KeyValuePair<string, LocalIORequestComplete> args)
    {
        string streamingAssetPath = args.Key;
        LocalIORequestComplete callback = args.Value;

        // Every failure reports through the callback with a null path and then stops. Nothing is
        // thrown.
        if (string.IsNullOrEmpty(streamingAssetPath))
        {
            callback(null, "IO Manager: LocalLoad: Supplied path was null or empty.");
            yield break;
        }
        else if (!streamingAssetPath.StartsWith(DeviceData.StreamingAssetsPath))
        {
            callback(null, string.Format("IO Manager: LocalLoad: The url \"{0}\" did not start with the streaming asset path \"{1}\".",
                streamingAssetPath, DeviceData.StreamingAssetsPath));
            yield break;
        }

        // The +1 also removes the separator after the streaming assets root. For example, with a
        // root of "/sa" and a path of "/sa/img/a.png", this gives "img/a.png"; the root itself
        // gives an empty string.
        string root = streamingAssetPath.Remove(0, Math.Min(streamingAssetPath.Length, DeviceData.StreamingAssetsPath.Length + 1));


        if (string.IsNullOrEmpty(root))
        {
            callback(null, string.Format("IO Manager: LocalLoad: The url \"{0}\" did not have any path beyond the streaming asset path \"{1}\".",
                streamingAssetPath, DeviceData.StreamingAssetsPath));
            yield break;
        }

        // A path ending in a separator has no file name and is rejected below.
        string fileName = Path.GetFileName(root);


        if (string.IsNullOrEmpty(fileName))
        {
            callback(null, string.Format("IO Manager: LocalLoad: The fileName of the url \"{0}\" is null or empty.", streamingAssetPath));
            yield break;
        }
        
        // The relative part is kept under the temporary cache, so files with the same name in
        // different folders do not collide.
        string persistentPath = Path.Combine(UnityEngine.Application.temporaryCachePath, root);
        bool persistentFileExists = System.IO.File.Exists(persistentPath);
        // Once a copy exists it is reused and never refreshed, so a changed bundled file is not
        // picked up until the cache is cleared.
        bool reWriteFile = !persistentFileExists;

        if (reWriteFile)
        {
            // Streaming assets are read through WWW because on Android they sit inside the package
            // and plain file IO cannot open them.
            WWW readWWW = new WWW(streamingAssetPath);

            yield return readWWW;

            if (!string.IsNullOrEmpty(readWWW.error))
            {
                callback(null, string.Format("IO Manager: LocalLoad: The fileName of the url \"{0}\" could not be loaded through the WWW.", streamingAssetPath));
                yield break;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(persistentPath));
            File.WriteAllBytes(persistentPath, readWWW.bytes);
        }

        // The file protocol prefix is added so the result can be loaded as a URL.
        callback(GlobalDataKeys.IO.Protocols.FILE + persistentPath, null);

        yield break;
    }

    /// <summary>
    /// Uploads a screenshot of the app in its current state.
    /// </summary>
	public static void UploadScreenshot(Action<string, string, string> callback, string appID = null, string contentID = null, string experienceID = null)
	{
		// The screenshot is written first. Uploading starts only in the completion delegate, once
		// the file exists.
		instance.StartCoroutine(Core.TakeScreenShot(GlobalDataKeys.IO.FileNames.TEMP_SCREENSHOT_FILE_NAME, 
            delegate
            {
                // This must match where Core.TakeScreenShot writes TEMP_SCREENSHOT_FILE_NAME,
                // under persistentDataPath.
                string screenshotPath = Path.Combine(UnityEngine.Application.persistentDataPath, GlobalDataKeys.IO.FileNames.TEMP_SCREENSHOT_FILE_NAME);
                UploadScreenShotAtPath(callback, screenshotPath, appID, contentID, experienceID);
            }));
	}

    /// <summary>
    /// The callback receives the share URL, the image URL and an error. The error is "ERROR" on any
    /// failure, and the URLs are null then.
    /// </summary>
    public static void UploadScreenShotAtPath(Action<string, string, string> callback, string localPath, string appID = null, string contentID = null, string experienceID = null)
    {
        if (!File.Exists(localPath))
        {
            ErrorSystem.RaiseHardError(new IOException("IO Manager: Upload Screenshot: Failed to take screenshot."), GlobalDataKeys.ErrorKeys.INTERNAL_ERROR);
            callback(null, null, "ERROR");
            return;
        }

        // Null IDs are still added as form fields.
        var formFields = new System.Collections.Specialized.NameValueCollection
		{
			{ GlobalDataKeys.IO.ServerRequests.UploadFields.Screenshots.APP_ID, appID },
			{ GlobalDataKeys.IO.ServerRequests.UploadFields.Screenshots.CONTENT_ID, contentID },
			{ GlobalDataKeys.IO.ServerRequests.UploadFields.Screenshots.EXPERIENCE_ID, experienceID }
		};

        instance.downloadManager.UploadFile(
            instance.reqGen.GetScreenshotUploadURL(),
            localPath,
            GlobalDataKeys.IO.ServerRequests.UploadFields.Screenshots.FILE,
            "image/png",
            formFields,
            delegate(string response)
            {
                // An empty response, a response that fails to parse, and one with neither shareUrl
                // nor id all end in the same "ERROR" callback.
                if (!string.IsNullOrEmpty(response))
                {
                    DownloadManager.ScreenshotResponse screenshot = instance.downloadManager.ProcessScreenshotResponse(response);

                    if (screenshot != null)
                    {
                        if (!string.IsNullOrEmpty(screenshot.shareUrl))
                        {
                            if (screenshot.imageUrl == null)
                            {
                                Log.Warning("Screenshot response does not contain imageUrl (yet?)");
                            }
                            // imageUrl may still be null at this point; callers must accept a
                            // share URL with no image URL.
                            callback(screenshot.shareUrl, screenshot.imageUrl, null);
                        }
                        else if (!string.IsNullOrEmpty(screenshot.id))
                        {
                            // The share URL is built from the screenshot id, with "mobile/v1/"
                            // removed from the request URL.
                            string shareURL = instance.reqGen.GetScreenshotURL(screenshot.id).Replace("mobile/v1/", string.Empty);
                            Log.Warning("Using mocked screenshot response URL '" + shareURL + "'");
                            callback.Invoke(shareURL, null, null);
                        }
                        else
                        {
                            Log.Error("Upload Failed!");
                            callback.Invoke(null, null, "ERROR");
                        }
                    }
                    else
                    {
                        Log.Error("Upload Failed!");
                        callback.Invoke(null, null, "ERROR");
                    }
                }
                else
                {
                    Log.Error("Upload Failed!");
                    callback.Invoke(null, null, "ERROR");
                }
            }
        );
    }

    /// <summary>
    /// Downloads the configuration object from the server and processes it.
    /// </summary>
    /// <param name="callback">Callback for when the configuration has been downloaded.</param>
    public static void DownloadServerConfiguration(IORequestComplete callback)
    {
        instance.downloadManager.Download(instance.reqGen.GetConfigurationRequestURL(), callback);
    }

    /// <summary>
    /// Downloads a target from the server.
    /// </summary>
    /// <param name="targetID">ID of the target downloaded.</param>
    /// <param name="callback">Callback after the target has been downloaded.</param>
    public static void DownloadTarget(string targetID, AssetReturned<Target> callback)
    {
        // Reads the static property, so with no instance the GET path is used.
        if (PostTargetRequests)
        {
            PostTarget(targetID, callback);
        }
        else
        {
            RequestTarget(targetID, callback);
        }
    }

    /// <summary>
    /// Request a target using the GET request type. Does not send back as much data as the Post method.
    /// </summary>
    /// <param name="targetID">The target ID.</param>
    /// <param name="callback">The callback for when the work is completed.</param>
    private static void RequestTarget(string targetID, AssetReturned<Target> callback)
    {
        string url = instance.reqGen.GetTargetRequestURL(targetID);

        Log.Debug("DownloadTarget Getting JSON from: " + url);

        // The file is downloaded into the cache first, then read back and parsed from the same
        // URL.
        instance.downloadManager.Download(url, delegate(string error)
                                                {
                                                    if (string.IsNullOrEmpty(error))
                                                    {
                                                        GetTarget(url, callback);
                                                    }
                                                    else
                                                    {
                                                        callback(null, url, error);
                                                    }
                                                }, CoreWebClient.HTTPMethod.GET, null);
    }

    /// <summary>
    /// Requests a target using the POST request type. Gets back a low of information, but needs access to the server.
    /// </summary>
    /// <param name="targetID">The target ID.</param>
    /// <param name="callback">The callback for when the work is completed.</param>
    private static void PostTarget(string targetID, AssetReturned<Target> callback)
    {
        string url = instance.reqGen.GetTargetPostURL(targetID);

        //build the post data...
        string postData = String.Empty;

        // The values are joined as form fields, and the whole body is sent as ASCII below.
        postData += "type=vws_target";
        postData += "&id="+targetID;
        postData += "&unity_version="+Application.unityVersion;
        postData += "&system_language=" + Application.systemLanguage.ToString();

        Identity identity = ConfigurationManager.CurrentIdentity;

        // Identity fields are sent only when an identity is loaded; the server gets a shorter body
        // otherwise.
        if (identity != null)
        {
            postData += "&mobile_app_id=" + identity.AppID;
            postData += "&platform=" + identity.Platform;
            postData += "&" + AnalyticsKeys.Core.GALDARIX_APP_VERSION + "=" + identity.AppVersion;
            postData += "&" + AnalyticsKeys.Core.DEVICE_TYPE + "=" + identity.DeviceType;
            postData += "&" + AnalyticsKeys.Core.DEVICE_OS_VERSION + "=" + identity.OSVersion;
        }

        // Latitude and longitude are sent only after coordinates have been acquired.
        if (Core.Coordinates.acquired)
        {
            postData += "&lat=" + Core.Coordinates.coordinates.x;
            postData += "&lng=" + Core.Coordinates.coordinates.y;
        }

        Log.Debug("DownloadTarget Posting JSON from: " + url + " data = " + postData);

        instance.downloadManager.Download(url, delegate(string error)
                                                {
                                                    if (string.IsNullOrEmpty(error))
                                                    {
                                                        // Passing true removes the cached POST response
                                                        // after it is parsed, so each post reads fresh data.
                                                        GetTarget(url, callback, true);
                                                    }
                                                    else
                                                    {
                                                        callback(null, url, error);
                                                    }
                                                }, CoreWebClient.HTTPMethod.POST, System.Text.Encoding.ASCII.GetBytes(postData));

    }

    /// <summary>
    /// Download some text.
    /// </summary>
    /// <param name="url">Url.</param>
    /// <param name="callback">Callback.</param>
    public static void DownloadText(string url, AssetReturned<string> callback)
    {
        Log.Debug( String.Format( "DownloadText '{0}'", url ) );
        Log.Debug( "instance is null: " + ( instance == null ? "yes" : "no" ) );
        instance.downloadManager.Download(url, delegate(string error)
                                                {
                                                    Log.Debug( String.Format( "DownloadText done downloaded some text? '{0}'", error ) );

                                                    if (string.IsNullOrEmpty(error))
                                                    {
                                                        Log.Debug( "error is null or empty" );
                                                        // The text is read back from the cache once the
                                                        // download has succeeded.
                                                        instance.StartCoroutine(instance.downloadManager.GetText(url, callback));
                                                    }
                                                    else
                                                    {
                                                        callback(null, url, error);
                                                    }
                                                });
    }

    /// <summary>
    /// Downloads a card from the server.
    /// </summary>
    /// <param name="cardID">ID of the card downloaded.</param>
    /// <param name="callback">Callback after the card has been downloaded.</param>
    public static void DownloadCard(int cardID, AssetReturned<UI.Cards.CardBase> callback)
    {
        string url = instance.reqGen.GetCardRequestURL(cardID);
        Log.Debug("DownloadCard Getting JSON from: " + url);

        instance.downloadManager.Download(url, delegate (string error)
        {
            if (string.IsNullOrEmpty(error))
            {
                // Calls through instance because GetCard is an instance method.
                instance.GetCard(url, callback);
            }
            else
            {
                callback(null, url, error);
            }
        });
    }

    /// <summary>
    /// Downloads a configuration file using the default request URL.
    /// </summary>
    public static void DownloadConfiguration(AssetReturned<Configuration> callback)
    {
        string url = instance.reqGen.GetConfigurationRequestURL();
        Utilities.Log.Debug("DownloadConfiguration Getting JSON from: " + url);

        instance.downloadManager.Download(url, delegate (string error)
        {
            if (string.IsNullOrEmpty(error))
            {
                GetConfiguration(url, callback);
            }
            else
            {
                callback(null, url, error);
            }
        });

    }

    /// <summary>
    /// Gets the request URL to the server configuration file.
    /// </summary>
    /// <returns>The URL to the configuration JSON file.</returns>
    public static string GetServerConfigurationPath()
    {
        return instance.reqGen.GetConfigurationRequestURL();
    }

    /// <summary>
    /// Gets the request URL to the server localization file.
    /// </summary>
    /// <returns>The URL to the localization file.</returns>
    public static string GetServerLocalizationPath()
    {
		// Throws if no identity has been loaded yet.
		return ConfigurationManager.CurrentIdentity.LocalizationURL;
    }


    /// <summary>
    /// Gets a target JSON from a URL.
    /// </summary>
    /// <param name="path">URL of the target JSON.</param>
    /// <param name="callback">Callback when the JSON is downloaded.</param>
    /// <param name="removeFromCache">Should the file be removed from the cache after loading. Default set to false.</param>
    public static void GetTarget(string path, AssetReturned<Target> callback, bool removeFromCache = false)
    {
        // Reads the cache only and does not download. DownloadTarget is the method that fetches
        // first.
        instance.StartCoroutine(instance.downloadManager.GetTarget(path, callback, removeFromCache));
    }

    /// <summary>
    /// Gets a configuration from the request URL.
    /// </summary>
    /// <param name="path">Url of the JSON data.</param>
    /// <param name="callback">Callback once the JSON has been downloaded.</param>
    /// <param name="removeFromCache">Should the file be removed from the cache after loading. Default set to false.</param>
    public static void GetConfiguration(string path, AssetReturned<Configuration> callback, bool removeFromCache = false)
    {
        instance.StartCoroutine(instance.downloadManager.GetConfiguration(path, callback, removeFromCache));
    }

    /// <summary>
    /// Gets a card JSON from a URL.
    /// </summary>
    /// <param name="path">URL of the card JSON.</param>
    /// <param name="callback">Callback when the JSON is downloaded.</param>
    /// <param name="removeFromCache">Should the file be removed from the cache after loading. Default set to false.</param>
    private void GetCard(string path, AssetReturned<UI.Cards.CardBase> callback, bool removeFromCache = false)
    {
        instance.StartCoroutine(instance.downloadManager.GetCard(path, callback, removeFromCache));
    }

    /// <summary>
    /// Gets cards from the card stream.
    /// </summary>
    /// <param name="callback">Card stream response.</param>
    /// <param name="removeFromCache">Should this saved card be removed from cache after being read?</param>
    /// <param name="maxCards">Maximum cards to return from the stream.</param>
    public static void GetCardStream(AssetReturned<UI.Cards.CardBase[]> callback, int maxCards, bool removeFromCache = false)
    {
        string url = instance.reqGen.GetCardStreamURL();

        instance.downloadManager.Download(url, delegate (string error)
        {
            if (string.IsNullOrEmpty(error))
            {
                instance.StartCoroutine(instance.downloadManager.GetCardStream(url, maxCards, callback, removeFromCache));
            }
            else
            {
                callback(null, url, error);
            }
        });
    }

    /// <summary>
    /// Gets the identity for this specific app.
    /// </summary>
    /// <param name="callback">Callback for when the identity is loaded from the network.</param>
    public static void GetIdentity(AssetReturned<Identity> callback)
    {
        instance.StartCoroutine(instance.downloadManager.GetIdentity(callback));
    }

    /// <summary>
    /// Gets the server JSON configuration file.
    /// </summary>
    /// <param name="callback">Callback for when the configuration file is loaded.</param>
    public static void GetServerConfiguration(AssetReturned<Configuration> callback)
    {
        // Reads the configuration from cache without downloading it first, unlike
        // DownloadConfiguration.
        instance.StartCoroutine(instance.downloadManager.GetConfiguration(instance.reqGen.GetConfigurationRequestURL(), callback));
    }

    /// <summary>
    /// Gets the server JSON localization file.
    /// </summary>
    /// <param name="callback">Callback for when the Localization file is loaded.</param>
    public static void GetServerLocalization(AssetReturned<LocalizationConfig.Data> callback, string url)
    {
        KeyValuePair<string, AssetReturned<LocalizationConfig.Data>> args = new KeyValuePair<string, AssetReturned<LocalizationConfig.Data>>(url, callback);

        // Downloads first, then parses. GetLocalization below skips the download and reads what is
        // already cached.
        instance.downloadManager.Download(args.Key, delegate (string error)
        {
            if (string.IsNullOrEmpty(error))
            {
                instance.StartCoroutine(instance.downloadManager.GetLocalization(args));
            }
            else
            {
                args.Value(null, args.Key, error);
            }
        });
    }

    public static void GetLocalization(AssetReturned<LocalizationConfig.Data> callback, string url)
    {
        KeyValuePair<string, AssetReturned<LocalizationConfig.Data>> args = new KeyValuePair<string, AssetReturned<LocalizationConfig.Data>>(url, callback);

        instance.StartCoroutine(instance.downloadManager.GetLocalization(args));
    }

    /// <summary>
    /// Gets a target from given ID.
    /// </summary>
    /// <param name="targetID">ID of the target to download.</param>
    /// <param name="callback">Callback for when the target is downloaded.</param>
    public static void GetTargetFromID(string targetID, AssetReturned<Target> callback)
    {
        // Uses the GET URL, so this only finds targets cached by a GET request, not by a POST.
        instance.StartCoroutine(instance.downloadManager.GetTarget(instance.reqGen.GetTargetRequestURL(targetID), callback));
    }

    /// <summary>
    /// Deserializes raw string data to a Target.
    /// </summary>
    /// <param name="data">Raw string data.</param>
    public static Target ProcessTarget(string data)
    {
        return instance.downloadManager.ProcessTarget(data);
    }
    // Preparation for Analytics

    public static string ProcessAnalyticProperties(object data)
    {
        return instance.downloadManager.ProcessAnalyticProperties(data);
    }

    /// <summary>
    /// Write data to a global cache key.
    /// </summary>
    /// <param name="key">Key.</param>
    /// <param name="data">Data.</param>
    public static void WriteToKey(string key, object data)
    {
        // Throws if called before Awake, because instance is not checked.
        instance.downloadManager.WriteToKey(key, data);
    }

    /// <summary>
    /// Read from a global cache key.
    /// </summary>
    /// <returns>The from key.</returns>
    /// <param name="key">Key.</param>
    public static T ReadFromKey<T>(string key)
    {
        return instance.downloadManager.ReadFromKey<T>(key);
    }
}
