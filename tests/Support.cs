using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>A fresh engine scene for each test: own folders, own StreamingAssets copy, own content server.</summary>
public sealed class TestApp : IDisposable
{
  /// <summary>The folders of this process's tests, deleted by the next test process: a download the app left running
  /// when a test ended may still write to its folder (on the phone nothing deletes the app's files under it).</summary>
  static readonly string Run = Path.Combine(Path.GetTempPath(), "app-tests", Environment.ProcessId.ToString());
  public readonly string Folder = Path.Combine(Run, Guid.NewGuid().ToString("N"));
  public Server.ContentServer Server;
  static readonly string Assets = Path.Combine(Run, "StreamingAssets");

  /// <summary>One proxy for the process, pointed at each test's server: HttpClients (the stand-ins' static ones too) and
  /// WebRequest keep the proxy object they saw first, so a new one per test would not reach them.</summary>
  static readonly System.Net.WebProxy Proxy = new System.Net.WebProxy { BypassProxyOnLocal = true };
  /// <summary>Where the proxy points outside a test's server: a port of this machine that nothing listens on, so a
  /// request the app makes then stays here.</summary>
  static readonly Uri NoServer;
  static TestApp()
  {
    System.Net.Http.HttpClient.DefaultProxy = Proxy;
    var closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
    closed.Start();
    NoServer = new Uri("http://127.0.0.1:" + ((System.Net.IPEndPoint)closed.LocalEndpoint).Port);
    closed.Stop();
    Proxy.Address = NoServer;
    foreach (var dir in Directory.GetDirectories(Directory.CreateDirectory(Path.GetDirectoryName(Run)).FullName))
      if (int.TryParse(Path.GetFileName(dir), out var pid) && !Running(pid)) Directory.Delete(dir, true);
  }

  static bool Running(int pid)
  {
    try { System.Diagnostics.Process.GetProcessById(pid).Dispose(); return true; } catch (ArgumentException) { return false; }
  }

  /// <summary>The phone's main thread has no name until Core gives it the one the code checks; a runner's thread has one.</summary>
  readonly string runnerThreadName = System.Threading.Thread.CurrentThread.Name;

  public TestApp()
  {
    System.Threading.Thread.CurrentThread.Name = null;
    EngineHost.Reset();
    ClearProcessState();
    System.Net.WebRequest.DefaultWebProxy = Proxy;
    Application.persistentDataPath = Dir("persistent");
    Application.temporaryCachePath = Dir("cache");
    Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
    // The app works its StreamingAssets paths out once per process, as on the phone: one folder, refilled per test.
    if (Directory.Exists(Assets)) Directory.Delete(Assets, true);
    Directory.CreateDirectory(Assets);
    Application.streamingAssetsPath = Assets;
    foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "StreamingAssets")))
      File.Copy(file, Path.Combine(Application.streamingAssetsPath, Path.GetFileName(file)));
  }

  public string Dir(string name) { var d = Path.Combine(Folder, name); Directory.CreateDirectory(d); return d; }

  /// <summary>Starts the content server stand-in on a free port over a copy of the shipped content, and points the
  /// app's StreamingAssets (identity.json, appconfig.json) at it.</summary>
  public Server.ContentServer StartServer()
  {
    var root = Dir("content");
    Copy(Path.Combine(AppContext.BaseDirectory, "content"), root);
    Server = new Server.ContentServer();
    Server.Start(root, 0);
    foreach (var file in Directory.GetFiles(Application.streamingAssetsPath, "*.json"))
      File.WriteAllText(file, File.ReadAllText(file).Replace("http://127.0.0.1:8780", Server.BaseUrl));
    Proxy.Address = new Uri(Server.BaseUrl);
    return Server;
  }

  /// <summary>The scene as the start program builds it, run until the app reaches the state.</summary>
  public ApplicationManager Boot(ApplicationManager.ApplicationState until = ApplicationManager.ApplicationState.Menu, bool useLocalConfig = true)
  {
    var app = Program.BuildScene(useLocalConfig);
    booted.Add(app);
    Assert(EngineHost.RunUntil(() => app.State == until, 60f), "app reached " + until + ", is " + app.State);
    return app;
  }

  readonly HashSet<ApplicationManager> booted = new HashSet<ApplicationManager>();

  static void Assert(bool ok, string what) { if (!ok) throw new Exception("expected: " + what); }

  /// <summary>What the app keeps for the life of its process (singletons, static events, caches, flags), as a
  /// phone app does: a new process starts without it. Each entry is a static field of the app (Assembly-CSharp) and
  /// the value it has in a fresh process; Empty empties a collection, a Func gives the value. Not here:
  /// ConfigurationManager._localConfigurationPath (one StreamingAssets folder per process, refilled per test) and
  /// PluginFactory.utilityPluginsInstance (the phone binding; Utilities.* keep it; Core points it at each boot's object).</summary>
  static readonly object Empty = new object();
  static readonly (string type, string field, object fresh)[] ProcessState =
  {
    // Singletons and their global callbacks: handlers of destroyed objects from earlier boots would run on.
    ("ApplicationManager", "instance", null), ("ApplicationManager", "doOnApplicationQuit", (Action)(() => { })),
    ("ApplicationManager", "doOnApplicationPause", (Action<bool>)(_ => { })), ("ApplicationManager", "doOnApplicationWillPause", (Action)(() => { })),
    ("UIManager", "instance", null), ("UIManager", "appRunning", true), ("UIManager", "hasShownSplash", false),
    ("UIManager", "appMenuTransitionFinished", (Action<string>)(_ => { })), ("UIManager", "doAfterInit", null),
    ("UIManager", "activeUIRootTransition", null), ("UIManager", "elementRoot", null), ("UIManager", "experienceRoot", null),
    ("UIManager", "<splashEnabled>k__BackingField", false), ("UIManager", "<introPageFilter>k__BackingField", 0), ("UIManager", "<privacyPolicy>k__BackingField", null),
    ("IOManager", "instance", null), ("IOManager", "loggingLevel", 0), ("IORequestsHandler", "requestsHandlers", Empty),
    ("ConfigurationManager", "<CurrentConfiguration>k__BackingField", null), ("ConfigurationManager", "<CurrentIdentity>k__BackingField", null),
    ("ErrorSystem", "instance", null), ("ErrorSystem", "errors", Empty), ("Identity", "sessionTracker", null),
    ("BehaviorController", "instance", null), ("UI.Cards.CardManager", "instance", null),
    ("Scheduler", "killed", false), ("Scheduler", "instance", null),
    ("Utilities.Core", "instance", null), ("Utilities.Core", "analyticsApp", null), ("Utilities.Core", "loom", null), ("Utilities.Core", "spoofedCoords", null),
    ("Utilities.Presentations", "notifyApplicationWillPause", (Action)(() => { })),
    ("Utilities.Log", "logThrottles", Empty), ("Utilities.Log", "log", Empty),
    ("Utilities.ScreenOrientationWatcher", "instance", null), ("Utilities.DeviceOrientationWatcher", "instance", null),
    ("AnalyticsDefaultTargetParameters", "targetCounter", null), ("AnalyticsDefaultExperienceParameters", "experienceCounter", null),
    ("PluginFactory", "validator", null), ("PluginBindingsEditor", "_vendorID", null), ("NativeWebViewAndroid", "instances", Empty),
    ("PluginBindingsAndroid", "lastWebViewID", 0u), ("PluginBindingsAndroid", "cameraPermission", true),
    // Views, menus and cards.
    ("View", "activeViews", Empty), ("ViewStack", "view_stack", Empty), ("ViewElement", "OnElementLoaded", null),
    ("InputController", "blocks", 0), ("InputController", "disabledCameras", Empty), ("UI.AppMenu.CancelButton", "subscriberQueue", Empty),
    ("UI.AppMenu.StandardMenu.StandardMenuGenerator", "groups", Empty), ("UI.AppMenu.StandardMenu.StandardMenuGenerator", "iconResourcePath", null),
    ("UI.AppMenu.StandardMenu.StandardMenuGenerator", "currentElementPosition", 0f), ("UI.AppMenu.StandardMenu.StandardMenuGenerator", "currentElementDelay", 0f),
    ("UI.AppMenu.WebView.MenuBehavior", "webViewSettings", (Func<object>)(() => UI.AppMenu.WebView.WebViewSettings.GetDefault())),
    ("UI.AppMenu.Carousel.ElementSpawner", "startingCardColumn", UI.Cards.CardColumnType.Discover),
    ("UI.AppMenu.ArMenu.TierButtonFlashlight", "state", "Off"), ("UI.AppMenu.ArMenu.TierButtonFlashlight", "_flashLightAvailable", null),
    ("UI.AppMenu.ImageReview.Button", "buttonCount", 0), ("UI.AppMenu.ImageReview.ButtonRetake", "pressedRetake", false),
    ("ReviewBehavior", "imagePath", ""), ("ReviewBehavior", "fullImagePath", ""), ("ReviewBehavior", "menuToReturnTo", ""), ("ReviewBehavior", "reviewType", "Photo"),
    ("TakeScreenshotReactorImpl", "lastScreenshotPath", ""), ("UI.Cards.Lists.ListRoot", "<guiCamera>k__BackingField", null),
    ("UI.Cards.Element.Buttons.CardSubButtons", "_buttonPrefabs", null), // prefabs of an earlier boot's Resources
    // Targets, scanners, experiences.
    ("SelvoZa.ORE.Modules.Targets.TargetManager", "targets", Empty), ("SelvoZa.ORE.Modules.Targets.TargetManager", "foundTargetData", Empty),
    ("SelvoZa.ORE.Modules.Targets.TargetManager", "pendingTargetData", Empty),
    ("SelvoZa.ORE.Modules.Targets.TargetManager", "_trackingFoundEvent", (Action<IARTarget>)(_ => { })),
    ("SelvoZa.ORE.Modules.Targets.TargetManager", "_trackingLostEvent", (Action<IARTarget>)(_ => { })),
    ("SelvoZa.ORE.Modules.CalleNo.Scanners.ARManager", "inited", false), ("SelvoZa.ORE.Modules.CalleNo.Scanners.ARManager", "initActions", Empty),
    ("QCARScanner", "nextInstanceID", 1), ("QCARScanner", "trackerActive", false),
    ("VWSScanner", "queryURL", (Func<object>)(() => typeof(VWSScanner).GetField("DefaultQueryURL", Any).GetRawConstantValue())),
    ("TrackingEffects.ChapterChangingIndicator", "subscribers", Empty), ("TrackingEffects.ChapterChangingIndicator", "effect", null),
    ("TrackingEffects.ChapterChangingIndicator", "<MilliSecondDelay>k__BackingField", 0),
    ("MediaPlayer+MediaPlayerManager", "countAllowedToBeLoaded", 1), ("MediaPlayer+MediaPlayerManager", "mediaCache", Empty),
  };
  const System.Reflection.BindingFlags Any = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public;

  static void ClearProcessState()
  {
    foreach (var (type, name, fresh) in ProcessState)
    {
      var field = typeof(ApplicationManager).Assembly.GetType(type, true).GetField(name, Any) ?? throw new MissingFieldException(type, name);
      object value = fresh is Func<object> make ? make() : fresh;
      if (value == Empty) { var c = field.GetValue(null); c.GetType().GetMethod("Clear", Type.EmptyTypes).Invoke(c, null); }
      else field.SetValue(null, value is string s && field.FieldType.IsEnum ? Enum.Parse(field.FieldType, s) : value);
    }
  }

  /// <summary>An LZMA-alone file (5 property bytes, 8-byte unpacked size, data), as the bundles are served.</summary>
  public static byte[] Lzma(byte[] data)
  {
    var packed = new MemoryStream();
    using (var lzma = new SharpCompress.Compressors.LZMA.LzmaStream(new SharpCompress.Compressors.LZMA.LzmaEncoderProperties(), false, packed))
    {
      packed.Write(lzma.Properties, 0, 5);
      packed.Write(BitConverter.GetBytes((long)data.Length), 0, 8);
      lzma.Write(data, 0, data.Length);
    }
    return packed.ToArray();
  }

  static void Copy(string from, string to)
  {
    foreach (var dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
      Directory.CreateDirectory(dir.Replace(from, to));
    foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
      File.Copy(file, file.Replace(from, to), true);
  }

  public void Dispose()
  {
    // A thread of this test's apps can outlive them (a download's late error is still logged): their reporters then
    // read the IP and position that they had here, not the Core that is cleared below.
    if (ApplicationManager.Instance != null) booted.Add(ApplicationManager.Instance);  // a set: Boot has added it already
    EngineHost.Quit();
    if ((object)Utilities.Core.Instance != null)
    {
      var (ip, at) = (Utilities.Core.ipAddress, Utilities.Core.Coordinates);
      foreach (var reporter in booted.Select(app => app.GetAnalyticsWrapper()).Where(r => r != null))
      {
        ARRun.Set(reporter, "ipAddressGetter", (Func<IPResult>)(() => ip));
        ARRun.Set(reporter, "coordinatesGetter", (Func<CoordinateResult>)(() => at));
      }
    }
    EngineHost.Reset();
    ClearProcessState();
    Server?.Dispose();
    Proxy.Address = NoServer;
    System.Net.WebRequest.DefaultWebProxy = Proxy;
    System.Threading.Thread.CurrentThread.Name = runnerThreadName;
  }
}
