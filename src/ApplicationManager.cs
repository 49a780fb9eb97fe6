using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton that drives the app state. Awake sets the instance. Start enters StartUp, which runs
/// Init. Init builds the ConfigurationManager, whose callbacks bring up localization, analytics and
/// the managers.
/// </summary>
public class ApplicationManager : MonoBehaviour
{
  #region Vars
  /// <summary>
  /// The global instance.
  /// </summary>
  private static ApplicationManager instance = null;

  /// <summary>
  /// Current state of the application.
  /// </summary>
  private ApplicationState state;
  
  /// <summary>
  /// The configuration manager.
  /// </summary>
  private ConfigurationManager configurationManager;
  
  /// <summary>
  /// The IOManager.
  /// </summary>
  private IOManager ioManager;
  
  /// <summary>
  /// The card manager.
  /// </summary>
  private UI.Cards.CardManager cardManager;
  
  /// <summary>
  /// The analytics manager.
  /// </summary>
  private IAnalyticsManager analyticsManager;
  
  /// <summary>
  /// The analytics wrapper (AnalyticsReporter).
  /// </summary>
  private AnalyticsReporter analyticsReporter;
  
  /// <summary>
  /// The error system.
  /// </summary>
  private ErrorSystem errorSystem;
  
  /// <summary>
  /// The managers.
  /// </summary>
  private List<ConfigurationBase> managers;
  
  /// <summary>
  /// The ar camera.
  /// </summary>
  [SerializeField]
  private QCARBehaviour arCamera;
  
  /// <summary>
  /// The background camera.
  /// </summary>
  [SerializeField]
  private Camera backgroundCamera;
  
  /// <summary>
  /// The object camera.
  /// </summary>
  [SerializeField]
  private Camera objectCamera;
  
  /// <summary>
  /// The gui camera.
  /// </summary>
  [SerializeField]
  private Camera guiCamera;
  
  /// <summary>
  /// The default light.
  /// </summary>
  [SerializeField]
  private Light defaultLight;
  
  /// <summary>
  /// All views to preload
  /// </summary>
  [SerializeField]
  private string[] preloadUI;
  
  /// <summary>
  /// Whether or not we are using the local config that comes bundled
  /// </summary>
  [SerializeField]
  private bool useLocalConfig;

  /// <summary>
  /// The splash image that needs to be init'ed
  /// </summary>
  [SerializeField]
  private UI.AppMenu.SplashUI splashUI;
  #endregion

  #region Callbacks
  /// <summary>
  /// A global void callback on state changed
  /// </summary>
  /// <value>The state of the changed application.</value>
  private event ApplicationStateChanged changedApplicationState;
  #endregion

  #region Global Callbacks
  /// <summary>
  /// Global callback when application quits.
  /// </summary>
  private static event Action doOnApplicationQuit = delegate {};
  /// <summary>
  /// Occurs when [do on application quit].
  /// </summary>
  public static event System.Action DoOnApplicationQuit
  {
    add
    {
      // Removing the handler before adding it keeps each one registered at most once, even if it
      // is added repeatedly. Removing an absent delegate does nothing.
      doOnApplicationQuit -= value;
      doOnApplicationQuit += value;
    }
    remove
    {
      doOnApplicationQuit -= value;
    }
  }

  /// <summary>
  /// Global callback when application paused.
  /// </summary>
  private static event Action<bool> doOnApplicationPause = delegate {};
  /// <summary>
  /// Occurs when [do on application pause].
  /// </summary>
  public static event System.Action<bool> DoOnApplicationPause
  {
    add
    {
      // Same add-once rule as DoOnApplicationQuit.
      doOnApplicationPause -= value;
      doOnApplicationPause += value;
    }
    remove
    {
      doOnApplicationPause -= value;
    }
  }

  /// <summary>
  /// Global callback when application will be paused.
  /// </summary>
  private static event Action doOnApplicationWillPause = delegate {};
  /// <summary>
  /// Occurs when [do on application will pause].
  /// </summary>
  public static event System.Action DoOnApplicationWillPause
  {
    add
    {
      // Same add-once rule as DoOnApplicationQuit.
      doOnApplicationWillPause -= value;
      doOnApplicationWillPause += value;
    }
    remove
    {
      doOnApplicationWillPause -= value;
    }
  }
  #endregion

  #region Properties
  /// <summary>
  /// Gets or sets the state. Global control for application state.
  /// </summary>
  /// <value>The state.</value>
  public ApplicationState State
  {
    get 
    { 
      return state; 
    }
    
    protected set
    {
      // Setting the current state again is logged as an error and notifies no one.
      if (state != value) //see if a change in state needs to be called
      {
        // Entering AR without camera permission shows an alert and leaves the state and listeners
        // untouched. Localization.instance must already exist.
        if (value == ApplicationState.AR && !Utilities.DeviceData.GetCameraVideoPermission(true))
        {
          // need to handle permission and prevent unity asset crash
          PluginFactory.CreateAlertView(Localization.instance.Get("noCameraPermissionTitle"),
            Localization.instance.Get("noCameraPermission"), null);
          return;
        }
        else
        {
          ApplicationState preState = state;
          state = value; //save new state
          // The event has no default handler, so at least one subscriber must be present or this
          // throws. Start subscribes before the first set.
          changedApplicationState(preState, state);
        }
      }
      else
      {
        Utilities.Log.Error("Application State Already Exists! " + value);
      }
    }
  }
    
  /// <summary>
  /// Registers the changed application state.
  /// </summary>
  /// <param name="callback">Callback.</param>
  public void RegisterChangedApplicationState(ApplicationStateChanged callback)
  {
    // Callbacks added here are dropped when UpdatedConfiguration reassigns the event.
    changedApplicationState += callback;
  }
  
  /// <summary>
  /// Unregisters the changed application state.
  /// </summary>
  /// <param name="callback">Callback.</param>
  public void UnregisterChangedApplicationState(ApplicationStateChanged callback)
  {
    changedApplicationState -= callback;
  }

  /// <summary>
  /// Responds to changes in app state.
  /// </summary>
  /// <param name="oldState">Old state.</param>
  /// <param name="currentState">Current state.</param>
  private void RespondStateChanged(ApplicationState oldState, ApplicationState currentState)
  {
    Utilities.Log.Debug("Application Manager: State Changed: To: " + currentState);
    
    switch(currentState)
    {
      case ApplicationState.StartUp:
        // StartUp is the only state handled here; entering it builds the core components.
        Init();
        break;
    }
  }
  #endregion
  
  #region References
  /// <summary>
  /// Gets the instance.
  /// </summary>
  /// <value>The instance.</value>
  public static ApplicationManager Instance
  {
    get
    {
      return instance;
    }
  }
  
  /// <summary>
  /// Gets the AR camera.
  /// </summary>
  /// <value>The AR camera.</value>
  public static QCARBehaviour ARCamera
  {
    get
    {
      // Unity's bool conversion is also false for a destroyed instance, so this returns null after
      // OnDestroy.
      return ApplicationManager.instance ? ApplicationManager.instance.arCamera : null;
    }
  }

  /// <summary>
  /// Gets the camera.
  /// </summary>
  /// <value>The camera.</value>
  public static Camera BackgroundCamera
  {
    get
    {
      return ApplicationManager.instance ? ApplicationManager.instance.backgroundCamera : null;
    }
  }

  /// <summary>
  /// Gets the object camera.
  /// </summary>
  /// <value>The object camera.</value>
  public static Camera ObjectCamera
  {
    get
    {
      return ApplicationManager.instance ? ApplicationManager.instance.objectCamera : null;
    }
  }

  /// <summary>
  /// Gets the GUI camera.
  /// </summary>
  /// <value>The GUI camera.</value>
  public static Camera GUICamera
  {
    get
    {
      return ApplicationManager.instance ? ApplicationManager.instance.guiCamera : null;
    }
  }
    
  /// <summary>
  /// Gets the default light.
  /// </summary>
  /// <value>The default light.</value>
  public static Light DefaultLight
  {
    get
    {
      return ApplicationManager.instance ? ApplicationManager.instance.defaultLight : null;
    }
  }
  #endregion
  
  #region Public methods
  /// <summary>
  /// Gets the IOManager instance.
  /// </summary>
  /// <returns>The IO manager.</returns>
  public IOManager GetIOManager()
  {
    return ioManager;
  }
 
  /// <summary>
  /// Gets the card manager.
  /// </summary>
  /// <returns>The card manager.</returns>
  public UI.Cards.CardManager GetCardManager()
  {
    return cardManager;
  }

  /// <summary>
  /// Gets the error system.
  /// </summary>
  /// <returns>The error system.</returns>
  public ErrorSystem GetErrorSystem()
  {
    return errorSystem;
  }
  
  /// <summary>
  /// Gets the analytics manager.
  /// </summary>
  /// <returns>The analytics manager.</returns>
  public IAnalyticsManager GetAnalyticsManager()
  {
    return analyticsManager;
  }
  
  /// <summary>
  /// Gets the analytics wrapper (AnalyticsReporter).
  /// </summary>
  /// <returns>AnalyticsReporter.</returns>
  public AnalyticsReporter GetAnalyticsWrapper()
  {
    return analyticsReporter;
  }

  /// <summary>
  /// Refreshs the server config.
  /// </summary>
  public static void RefreshServerConfig()
  {
    if (instance != null && instance.configurationManager != null)
    {
        instance.configurationManager.SetConfigurationToServer();
    }
    else
    {
      Utilities.Log.Error("ApplicationManager: RefreshServerConfig: configurationManager is null.");
    }
  }
  
  /// <summary>
  /// Changes the state.
  /// </summary>
  /// <param name="newState">New state.</param>
  public void ChangeState(ApplicationState newState)
  {
    State = newState;
  }

  /// <summary>
  /// Reloads the configuration.
  /// </summary>
  public void ReloadConfiguration()
  {
    configurationManager.ReloadConfiguration();
  }

  /// <summary>
  /// Applies the configuration.
  /// </summary>
  /// <param name="localConfigurationPath">LocalConfigurationPath.</param>
  public void ApplyConfiguration(string localConfigurationPath = null)
  {
    // A null or empty path means use the server configuration.
    if (string.IsNullOrEmpty(localConfigurationPath))
    {
      configurationManager.SetConfigurationToServer();
    }
    else
    {
      configurationManager.ApplyConfiguration(localConfigurationPath);
    }
  }
  
  /// <summary>
  /// Quit.
  /// </summary>
  public void Quit()
  {
    PlayerPrefs.Save();
    
    if (IOManager.KillProcessOnBack)
    {
      // PlayerPrefs are saved first so they are written before the process dies. Without
      // KillProcessOnBack, Quit only saves.
      System.Diagnostics.Process.GetCurrentProcess().Kill();
    }
  }
  #endregion
  
  #region Events
  private void OnDestroy()
  {
    ApplicationManager.instance = null;
  }

  private void OnApplicationQuit()
  {
    ProfileReport.Report(ProfileReport.ProfileType.ApplicationManagerAwake, ProfileReport.ProfileFlag.End, "App");
    // Loom.ShutDown runs here as one of the quit handlers, because Awake registered it.
    doOnApplicationQuit();
    DoOnApplicationQuit -= Loom.ShutDown;
  }
  
  private void OnApplicationWillPause()
  {
    ProfileReport.Report(ProfileReport.ProfileType.ApplicationManagerAwake, ProfileReport.ProfileFlag.End, "App");
    doOnApplicationWillPause();
  }
  
  private void Awake()
  {
    ProfileReport.Report(ProfileReport.ProfileType.ApplicationManagerAwake, ProfileReport.ProfileFlag.Begin, "App");
    // Registered in Awake so it is on the static list before any quit can happen.
    DoOnApplicationQuit += Loom.ShutDown;
    
    // Set in Awake so other components' Start methods can use the static camera and light
    // accessors.
    instance = this;
    VWSScanner.RegisterForGlobal();
    DoOnApplicationPause += CheckRechabilityOnPause;

    splashUI.Init();

    // init the flashlight
    UI.AppMenu.ArMenu.TierButtonFlashlight.Init();
    
    //hold off on completely enabling global coroutine and screen on,
    //but we need a publisher of these calls
    Utilities.Core core = gameObject.AddComponent<Utilities.Core>();
    // Core gets the will-pause callback now. InitAnalytics later gives it the analytics reporter
    // through a second Init.
    core.Init(OnApplicationWillPause);
    
    Utilities.Log.Debug(string.Format("persistentDataPath: '{0}'", Application.persistentDataPath));
    Utilities.Log.Debug(string.Format("ApplicationCachePath: '{0}'", Utilities.DeviceData.ApplicationCachePath));
  }

  private void Start()
  {
    System.AppDomain.CurrentDomain.UnhandledException += ReportException;


    View preloadSplash = View.FromElements(preloadUI);
    ViewTransition.Prepare(preloadSplash, ViewTransition.Intent.Immediate).Play(false);
    
    changedApplicationState += RespondStateChanged;
    // The subscription above must come first, because this set invokes the event. The field starts
    // at None (0), so StartUp always counts as a change and runs Init.
    State = ApplicationState.StartUp;
    PluginFactory.CertificateValidator.AddRemoteTrustedCertificates("https://certificates.example/Trusted.pem");

    DontDestroyObjects();
  }
  
  private void OnApplicationPause(bool pause)
  {
    if (!pause) {
      ProfileReport.Report(ProfileReport.ProfileType.ApplicationManagerAwake, ProfileReport.ProfileFlag.Begin, this.name);
    }
    if (pause) {
      // Will-pause listeners always fire before the pause listeners below.
      OnApplicationWillPause();
    }
    doOnApplicationPause(pause);
  }
  #endregion
  
  #region Private methods
  private void Init()
  {
    PluginFactory.CertificateValidator.InitializeCertificates("System Roots.pem", "Trusted.pem");
    // Certificates and the global validation callback are set before IOManager and
    // ConfigurationManager are created. This assignment replaces any earlier global callback.
    System.Net.ServicePointManager.ServerCertificateValidationCallback = PluginFactory.CertificateValidator.ValidateServerCertificate;
    //Global coroutine for multiple IE coroutine and repeated tasks etc.
    gameObject.AddComponent<BehaviorController>();
    
    ioManager = gameObject.AddComponent<IOManager>();
    
    //One way load of localization data
    LocalizationConfig.Data.LoadLocalization(false);
    
    cardManager = gameObject.AddComponent<UI.Cards.CardManager>();
    
    analyticsManager = new AnalyticsManager(5d);
    
    // From here on, ConfigurationManager drives the rest of startup through the three callbacks.
    configurationManager = new ConfigurationManager(InitAnalytics, LoadLocalization, UpdatedConfiguration, useLocalConfig);
  }
  
  /// <summary>
  /// Multiple localization calls possible for swtiching locale
  /// at run time without changing out scenes.
  /// </summary>
  private void LoadLocalization()
  {
    LocalizationConfig.Data.LoadLocalization(true);
  }
  
  /// <summary>
  /// Called later or in reloading state after the configuration is set.
  /// </summary>
  private void InitAnalytics()
  {
    analyticsReporter = new AnalyticsReporter(analyticsManager.EnqueueEvent, analyticsManager.ForceEventFlush,
      GlobalDataKeys.AnalyticKeys.OUTSIDE_EVENT_COUNT_KEY, GlobalDataKeys.AnalyticKeys.SHARE_EVENT_COUNT_KEY,
      GlobalDataKeys.AnalyticKeys.TARGET_ACQUISITION_COUNTER_KEY, () => { return Utilities.Core.Coordinates; }, () => { return Utilities.Core.ipAddress; });
    // Errors raised before this point sit in the static queue until the next raise.
    errorSystem = new ErrorSystem(analyticsReporter);
    
    GetComponent<Utilities.Core>().Init(analyticsReporter);
    
    //After UI is ready log initial session
    UIManager.DoAfterInit(LogInitialSession);
    
    //if this is the first application open or a new one, log it and save to the prefs.
    string appVerFromPref = PlayerPrefs.GetString(GlobalDataKeys.PlayerPrefKeys.APP_VERSION_KEY, string.Empty);
    string appVerFromBundle = ConfigurationManager.CurrentIdentity.AppVersion;
    // The stored version is saved before logging. An empty stored version counts as an install, a
    // different one as an upgrade, and an equal one logs nothing.
    if (appVerFromBundle != appVerFromPref)
    {
      PlayerPrefs.SetString(GlobalDataKeys.PlayerPrefKeys.APP_VERSION_KEY, appVerFromBundle);
      if (appVerFromPref == string.Empty)
      {
        analyticsReporter.LogAppInstalled();
      }
      else
      {
        analyticsReporter.LogAppUpgraded(appVerFromPref, appVerFromBundle);
      }
    }
  }
  #endregion
  
  #region IEnumerator
  /// <summary>
  /// After configuration is loaded or reloaded
  /// go through all managers including reloads
  /// and begins the last state or the default
  /// </summary>
  private void UpdatedConfiguration()
  {
    // While in ReInit, further configuration updates are ignored, so only one continuation
    // coroutine runs at a time.
    if (State != ApplicationState.ReInit)
    {
      ApplicationState lastState = State;
      // StartUp stays as it is. Only a reload passes through ReInit, and lastState is restored
      // afterwards.
      if (lastState != ApplicationState.StartUp)
      {
        State = ApplicationState.ReInit;
      }
      
      //new instance of UI management in reinit
      changedApplicationState = RespondStateChanged;
      
      StartCoroutine(ContinueUpdatedConfiguration(lastState));
    }
  }

  /// <summary>
  /// Continues the updated configuration after any old managers are cleaned up
  /// In reloading will call this as there are not any known other calls that will
  /// need to be/coded for prior to a reload.
  /// </summary>
  /// <param name="lastState">Last state.</param>
  /// <param name="localConfigurationPath">Local configuration path.<see cref="System.String"/></param>
  private IEnumerator ContinueUpdatedConfiguration(ApplicationState lastState, string localConfigurationPath = null)
  {
    //wait for the managers to finish quitting if they still exist
    while(managers != null && managers.Count > 0){
      //don't remove the previous managers as they will need to function until the new managers have been initialized
      //in the push model way, they are removing themselves.
      //in the polling way, the onAllManagersShutDown is called below and the old managers are removed and the references set to null
      //and it is upt to the new managers to remove the shutdown event / clear the old managers out
      managers.RemoveAll(item => item == null);

      string resultForLog = "Application Manager: Waiting on Managers to Quit: ";

      for(int i = 0; i < managers.Count; ++i)
      {
        if(i > 0){
          resultForLog += ", ";
        }
        resultForLog += managers[i].GetType().Name;
      }

      Utilities.Log.Debug(resultForLog, "ManagerShutdown", 5);

      yield return null;
    }

    //initialize the new managers
    //base configs now have all of their configuration coroutines finished and are at the same state as before
    //this is important to remember when deciding how to clean up the managers and refer to the local variables
    managers = configurationManager.GetManagers(this);

    // A missing key reads as 1, so the first launch counts as a first run. The flag is cleared
    // only after the initial cache requests are made.
    bool firstRun = PlayerPrefs.GetInt(GlobalDataKeys.PlayerPrefKeys.FIRST_RUN_KEY, 1) != 0;
    Utilities.Log.Debug("firstRun: " + firstRun.ToString());
    if (firstRun)
    {
      // Cache first run cached assets
      IOManager.EvaluateInitialCacheRequests();
      PlayerPrefs.SetInt(GlobalDataKeys.PlayerPrefKeys.FIRST_RUN_KEY, 0);
    }
    
    if(configurationManager.UseSystemSleepTimeout())
    {
      Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }
    else
    {
      Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    //reload the config on activation and play the initial view state
    State = lastState == ApplicationState.StartUp ? configurationManager.GetDefaultState() : lastState;
  }
  #endregion

  private void CheckRechabilityOnPause(bool pause)
  {
    // Checked only on resume, and only when there is no network at all.
    if (!pause &&
      Application.internetReachability == NetworkReachability.NotReachable)
    {
      ErrorSystem.RaiseHardError(new System.Exception("Application Manager: CheckRechabilityOnPause: " + Application.internetReachability), 
        GlobalDataKeys.ErrorKeys.NO_CONNECTIVITY_ERROR);
    }
  }

  private void DontDestroyObjects()
  {
    DontDestroyOnLoad(gameObject);

    // GameObject.Find only sees active objects, and names it does not find are skipped.
    string[] dontDestroyNames = { "BackgroundCamera", "View Manager", "Directional light" };
    foreach (var name in dontDestroyNames)
    {
      GameObject obj = GameObject.Find(name);
      if (obj != null)
      {
        GameObject.DontDestroyOnLoad(obj);
      }
    }
  }

  private void LogInitialSession()
  {
    // A session start is logged only if the UI's current state is none of Splash, StandardMenu or
    // AR.
    if(UIManager.CurrentState != "Splash" && UIManager.CurrentState != "StandardMenu" && UIManager.CurrentState != "AR")
    {
      analyticsReporter.LogSessionStarted();
    }
  }

  private void ReportException(System.Object sender, System.UnhandledExceptionEventArgs args)
  {
    System.Exception e = (System.Exception) args.ExceptionObject;

    Utilities.Log.Error(string.Format("Unhandled Exception ({0}): {1}", e.GetType().ToString(), e.Message),
      null, 0, e.StackTrace);

    if (e.InnerException != null)
    {
      Utilities.Log.Error(string.Format("(innerException: ({0}): {1})", e.InnerException.GetType().ToString(),
        e.InnerException.Message), null, 0, e.InnerException.StackTrace);
    }

    Utilities.Log.ReportCrash();
  }

  /// <summary>
  /// None is the default value (0) and is the state before Start runs.
  /// </summary>
  public enum ApplicationState { None, StartUp, Ready, Menu, AR, ReInit }
  public delegate void ApplicationStateChanged(ApplicationState oldState, ApplicationState currentState);
  public delegate void ChangedApplicationStateRegister(ApplicationStateChanged callback);
}
