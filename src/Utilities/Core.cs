/*
 * Scene singleton for app-wide services. It names the main thread, caches the Loom, points native
 * plugin messages at its GameObject, and keeps the device's GPS position and IP address current.
 * Location and IP are requested in Awake and requested again each Update while still empty. Both
 * are requested again, with location retries reset, whenever the app resumes from pause. The GPS
 * opt-in is a PlayerPrefs flag keyed by app brand, read lazily and gated by IOManager.AllowGPS.
 * Static helpers forward analytics events to the IAnalyticsApp given to Init and cover hex colors,
 * screenshot names and capture.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Security.Cryptography;
using System.IO;

namespace Utilities
{
    public class Core : PluginsCallbackBase
    {
        public const string MAIN_THREAD_NAME = "Galdarix Main Thread";

        /// <summary>
        /// Static so the event helpers need no instance; it is set by Init(IAnalyticsApp), and the
        /// URL, video, audio and share-start helpers log an error and return while it is null.
        /// </summary>
        static IAnalyticsApp analyticsApp;

        #region Singleton

        /// <summary>
        /// Assigned in Awake; the static accessors below dereference it.
        /// </summary>
        internal static Core instance = null;
        public static Core Instance
        {
            get { return instance; }
        }

        #endregion

        /// <summary>
        /// Each Failed status read counts one retry. After three, coordinates are marked failed
        /// without querying the service, until ResetCoordinateRetries runs on resume.
        /// </summary>
        private const int coordinateRetries = 3;
        static Loom loom;

        public void Init(System.Action notifyApplicationWillPause)
        {
            Presentations.Init(notifyApplicationWillPause);
        }

        private CoordinateResult currentCoordinates = new CoordinateResult();
        private IPResult currentIP = new IPResult();
        private int coordinateRetryCount;
        private bool restoredGPSFlag = false;
        private bool allowGPS;
        private string allowGPSFlag;
        /// <summary>
        /// When set, it replaces the real location: UpdateCurrentCoordinates copies it and returns
        /// before any GPS check.
        /// </summary>
        public static CoordinateResult spoofedCoords = null;

        private RequestManager ipRequestManager;

        private void Awake()
        {
            instance = this;

            // A thread's Name can only be assigned once, so it is set only when still unnamed.
            if (System.Threading.Thread.CurrentThread.Name == null)
            {
                System.Threading.Thread.CurrentThread.Name = MAIN_THREAD_NAME;
            }
            loom = global::Loom.Current;
            PluginFactory.UtilityPlugins.UnityMessageTarget = gameObject;

            PluginBindingsAndroid.RegisterPowerReceiver();

            UpdateCurrentCoordinates();
            UpdateCurrentIP();

            ApplicationManager.DoOnApplicationPause += DoOnApplicationPause;
        }

        void OnDestroy()
        {
            ApplicationManager.DoOnApplicationPause -= DoOnApplicationPause;
        }

        private void DoOnApplicationPause(bool pause)
        {
            // Only on resume (pause false) does this run. Retries are reset so location gets fresh
            // attempts, and the IP request is forced to restart.
            if (!pause)
            {
                ResetCoordinateRetries();
                UpdateCoordinates();
                UpdateIP(true);
            }
        }

        public static void UrlVisitedEvent(string url, string experienceId, string targetId, string projectId, string contentId)
        {
            if (analyticsApp == null)
            {
                Log.Error("Utilities: Start Tracking Outside Event: Analytics member is null.", null);
                return;
            }
            // Falls back to the text "Identity Invalid" when no identity is loaded, so the event
            // is still logged.
            string appID = ConfigurationManager.CurrentIdentity != null ? ConfigurationManager.CurrentIdentity.AppID.ToString() : "Identity Invalid";
            analyticsApp.LogUrlVisited(url, experienceId, targetId, appID, projectId, contentId);
        }

        // VideoPlayedEvent analytics event binded with static method for AnalyticsEvents
        public static void VideoPlayedEvent(string url, string experienceId, string targetId, string projectId, string contentId, bool fullscreen, int duration, string videoService)
        {
            if (analyticsApp == null)
            {
                Log.Error("Utilities: Start Tracking Outside Event: Analytics member is null.", null);
                return;
            }
            string appID = ConfigurationManager.CurrentIdentity != null ? ConfigurationManager.CurrentIdentity.AppID.ToString() : "Identity Invalid";
            analyticsApp.LogVideoPlayed(url, experienceId, targetId, appID, projectId, contentId, fullscreen, duration, videoService);
        }

        // AudioPlayedEvent analytics event binded with static method for AnalyticsEvents
        public static void AudioPlayedEvent(string url, string experienceId, string targetId, string projectId, string contentId, bool fullscreen, int duration)
        {
            if (analyticsApp == null)
            {
                Log.Error("Utilities: Start Tracking Outside Event: Analytics member is null.", null);
                return;
            }
            string appID = ConfigurationManager.CurrentIdentity != null ? ConfigurationManager.CurrentIdentity.AppID.ToString() : "Identity Invalid";
            analyticsApp.LogAudioPlayed(url, experienceId, targetId, appID, projectId, contentId, fullscreen, duration);
        }

        /// <summary>
        /// eventId comes back from the analytics app, or -1 when analytics is missing; pass it to
        /// LogShareEventEnded or CancelShareEvent to finish the event. A given experience overrides
        /// the cardId argument, otherwise cardId keeps its value and the other fields stay empty.
        /// </summary>
        public static void StartTrackingShareEvent(ShareCardType type, AExperience experience, out int eventId, int cardId = -1)
        {
            if (analyticsApp == null)
            {
                eventId = -1;
                Log.Error("Utilities: Start Tracking Share Event: Analytics member is null.", null);
                return;
            }

            string cardURL = string.Empty;
            string experienceId = string.Empty;
            string targetId = string.Empty;
            string contentId = string.Empty;
            string projectId = string.Empty;
            if (experience != null)
            {
                cardId = experience.CardID;
                cardURL = experience.CardURL;
                experienceId = experience.id;
                targetId = experience.TargetID;
                contentId = experience.ContentID;
                projectId = experience.ProjectID;
            }

            analyticsApp.TrackShareEventStarted(type.ToString(),
                                                cardId.ToString(),
                                                cardURL,
                                                experienceId,
                                                targetId,
                                                contentId,
                                                projectId,
                                                out eventId);
        }

        public static void LogShareEventEnded(int eventId, string shareService)
        {
            analyticsApp.LogShareEventEnded(eventId, shareService);
        }

        public static void CancelShareEvent(int eventId)
        {
            analyticsApp.RemoveShareEvent(eventId);
        }

        public void Init(IAnalyticsApp appAnalytics)
        {
            analyticsApp = appAnalytics;
        }

        #region Location
        public static CoordinateResult Coordinates
        {
            get { return instance.currentCoordinates; }
        }

        public static void ResetCoordinateRetries()
        {
            instance.coordinateRetryCount = 0;
        }

        private string AllowGPSFlag
        {
            get
            {
                // The key is built once from the brand plus ALLOW_GPS_KEY and then cached, so
                // CurrentIdentity must be set on first use.
                if(string.IsNullOrEmpty(allowGPSFlag))
                {
                    allowGPSFlag = ConfigurationManager.CurrentIdentity.AppBrand + GlobalDataKeys.PlayerPrefKeys.ALLOW_GPS_KEY;
                }
                return allowGPSFlag;
            }
        }

        public static bool AllowGPS
        {
            get
            {
                return instance.AllowGPSInternal;
            }
            set
            {
                // Ignored when there is no instance. When the configuration forbids GPS, the
                // stored flag is forced to false whatever value is given.
                if(instance != null)
                {
                    if(IOManager.AllowGPS)
                    {
                        instance.AllowGPSInternal = value;
                    }
                    else
                    {
                        instance.AllowGPSInternal = false;
                    }
                }
            }
        }

        private bool AllowGPSInternal
        {
            get
            {
                if (restoredGPSFlag == false)
                {
                    // The stored key is read once, with the in-memory value as the fallback for a
                    // missing key, so a fresh install keeps allowGPS's default false. Later reads
                    // return the cached field.
                    allowGPS = PlayerPrefs.GetInt(AllowGPSFlag, (allowGPS == true ? 1:0)) == 1;
                    restoredGPSFlag = true;
                }
                return allowGPS;
            }
            set
            {
                // The stored preference is restored first, so saving and the permission request
                // only happen on a real change from it. Setting true twice asks for permission once.
                if(AllowGPSInternal != value)
                {
                    allowGPS = value;
                    PlayerPrefs.SetInt(AllowGPSFlag, (value == true ? 1 : 0));
                    restoredGPSFlag = true;
                    if (value)
                    {
                        DeviceData.RequestLocationPermission();
                        UpdateCurrentCoordinates();
                    }
                    Log.Debug("Location: AllowGPSInternal set allowGPS to " + (allowGPS == true ? "true" : "false"), null);
                }
            }
        }


        /// <summary>
        /// Updating coordinates could block the UI during the request.
        /// </summary>
        public static void UpdateCoordinates()
        {
            if (instance != null)
            {
                instance.UpdateCurrentCoordinates();
            }
        }

        private void UpdateCurrentCoordinates()
        {
            if (spoofedCoords != null)
            {
                currentCoordinates = spoofedCoords;
                return;
            }

            // The stored preference is restored once the identity (its brand) is known, and only
            // where the configuration allows GPS.
            if(!allowGPS && !(ConfigurationManager.CurrentIdentity != null && IOManager.AllowGPS && AllowGPSInternal)) return;

            Log.Debug("UpdateCurrentCoordinates()", "LocationUpdate", 30);

            // A new result object replaces the previous one each call, so flags set on the old
            // result are not carried into it.
            currentCoordinates = new CoordinateResult();
            currentCoordinates.enabled = Input.location.isEnabledByUser;

            if (!Input.location.isEnabledByUser)
            {
                Log.Debug("Location: Disabled by user actually worked", null);
                return;
            }

            // Reads only while the user has location enabled and fewer than three failures have
            // been counted.
            if (currentCoordinates.enabled && coordinateRetryCount < coordinateRetries)
            {
                // If the service was stopped, it is started here; it is left running while it
                // initializes and stopped again once a position has been read.
                bool requestStop = Input.location.status == LocationServiceStatus.Stopped;
                if (requestStop)
                {
                    Input.location.Start();
                }
                // A Failed status counts one retry for this call.
                if (Input.location.status == LocationServiceStatus.Failed)
                {
                    if (!currentCoordinates.failed)
                    {
                        Log.Error("Location: Current Coordinates : Location Service Failed", null);
                        currentCoordinates.failed = true;
                        coordinateRetryCount++;
                    }
                }
                else
                {
                    // Any status other than Failed is read, including Initializing; Update repeats
                    // this method while the stored coordinates still equal Vector2.zero.
                    currentCoordinates.coordinates = new Vector2(Input.location.lastData.latitude, Input.location.lastData.longitude);
                    Log.Debug(string.Format("Location: {0}, {1}", currentCoordinates.coordinates.x, currentCoordinates.coordinates.y), null);
                    currentCoordinates.acquired = true;
                }

                if (Input.location.status != LocationServiceStatus.Initializing)
                {
                    Input.location.Stop();
                }
            }
            else
            {
                // Out of retries: reported as failed so nothing waits for a position.
                currentCoordinates.failed = true;
                if(!currentCoordinates.enabled)
                    Log.Debug("Location: !currerrentCoordinates.enabled", null);
                if(coordinateRetryCount >= coordinateRetries)
                    Log.Debug("Location: coordinateRetryCount >= coordinateRetries", null);
            }
        }

        //IP Address Getter
        public static IPResult ipAddress
        {
            get
            {
                return instance.currentIP;
            }
        }

        /// <summary>
        /// Updating IP Address could block the UI during the request.
        /// </summary>
        public static void UpdateIP(bool force = false)
        {
            if (instance != null)
            {
                instance.UpdateCurrentIP(force);
            }
        }
	
		/// <summary>
		/// Callback handed to RequestManager: it stores the address, marks it acquired and signals
		/// aquiredEvent for anything waiting on it.
		/// </summary>
		private void SetIPAddress(string ipAddress) 
		{
	        currentIP.ip = ipAddress;
	        currentIP.acquired = true;
	        currentIP.aquiredEvent.Set();
	    }
	
        private void UpdateCurrentIP(bool force = false)
        {
            // The IP will end up changing from the ISP if the user turns auto-proxy on/off or connects/disconnects VPN service or changes WiFi
            if (ipRequestManager == null || force)
            {
				// Forcing aborts the running request before a new one is created. Without force an
				// existing manager is kept, so repeated calls start only one request.
				if(ipRequestManager != null && force)
				{
					ipRequestManager.Abort();
					ipRequestManager = null;
				}

                ipRequestManager = new RequestManager(SetIPAddress);
            }
        }
        #endregion

        private void Update()
        {
			// UpdateCurrentIP returns without work while a request manager exists, so this check
			// does not start a new request each frame.
			if(currentIP.ip == string.Empty) 
			{
				UpdateCurrentIP();
            }
			
			if(currentCoordinates.coordinates == Vector2.zero) 
			{
				UpdateCurrentCoordinates();
			}
        }

        /// <summary>
        /// Expects at least six hex digits as RRGGBB with no leading '#'. For example, "FF8000"
        /// gives r 255, g 128, b 0, and alpha is always 255. Shorter input makes Substring throw.
        /// </summary>
        public static Color32 HexToColor(string hex)
        {
            byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
            return new Color32(r, g, b, 255);
        }

        public static string GetFileHash(string path)
        {
            MD5 md5 = MD5.Create();
            byte[] hash = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(path));
            string hex = "";
            for (int i = 0; i < hash.Length; i++)
                hex += hash[i].ToString("x2");
            return hex;
        }

        public static string GetTimestampedScreenshotFilename()
        {
            // DateTime.Now is formatted with the current culture; spaces, slashes and colons are
            // stripped for the file name, while other characters such as dots or AM/PM letters
            // remain.
            String result = "screenshot" + DateTime.Now + ".png";
            result = result.Replace(" ", "");
            result = result.Replace("/", "");
            result = result.Replace(":", "");
            return result;
        }

        public static IEnumerator TakeScreenShot(string filename, System.Action callback = null)
        {

            // Waiting for the end of the frame lets the capture include the fully rendered frame.
            yield return new WaitForEndOfFrame();

            string path = Path.Combine(Application.persistentDataPath, filename);

            if (Application.isEditor)
            {
                // In the editor the capture lands in the project folder: removing the last seven
                // characters strips "/Assets" from dataPath. The file is then moved below so it
                // ends up in persistentDataPath as on a device.
                path = Path.Combine(Application.dataPath.Remove(Application.dataPath.Length - 7, 7), filename);
            }

            int frame = 0;

            // The old file is removed first so the polling loop below can only see the new
            // capture.
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            Application.CaptureScreenshot(filename);

            // Polls for the file for up to 300 frames; the callback still runs afterwards even if
            // the file never appeared.
            while (!File.Exists(path) && frame < 300)
            {
                yield return null;
                frame++;
            }

            if (Application.isEditor && File.Exists(path))
            {
                string destinationPath = Path.Combine(Application.persistentDataPath, filename);

                if (File.Exists(destinationPath))
                {
                    File.Delete(destinationPath);
                }

                File.Move(path, destinationPath);
            }

            if (callback != null)
            {
                callback();
            }
        }

        public static void SaveImage(string filename)
        {
            PluginFactory.UtilityPlugins.SaveImage(filename, null);
        }

        /// <summary>
        /// Cached from Loom.Current in Awake, so it is null before any Core has woken.
        /// </summary>
        public static Loom Loom
        {
            get
            {
                return loom;
            }
        }

        public string BundleVersion
        {
            get
            {
                return PluginFactory.UtilityPlugins.BundleVersion;
            }
        }
    }
}
