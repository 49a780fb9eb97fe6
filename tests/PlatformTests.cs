/*
 * xUnit tests for the app's platform features: share panels, web and video pages, alerts, mail and
 * SMS, screenshots, HTTP headers and URL handlers, logging, GPS consent, the IP lookup, intro
 * timers and orientation watchers. Most tests boot the app inside a disposed TestApp with its
 * local server running. They then check what reached Application.openedURLs, which analytics
 * events were posted (through Posted and Flushed from AnalyticsTests), and what landed in
 * PlayerPrefs and files. Config edits are made between StartServer and Boot, so the booted app
 * sees them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GlobalDataKeys;
using UnityEngine;
using Utilities;
using Xunit;
using static AnalyticsTests;

public class PlatformTests
{
  /// <summary>
  /// Returns true if any URL the app opened contains the fragment, holding the list's lock while
  /// scanning. Fragments are URL-escaped, so spaces must be written as %20.
  /// </summary>
  static bool Opened(string part) { lock (Application.openedURLs) return Application.openedURLs.Any(u => u.Contains(part)); }

  /// <summary>
  /// Does a plain text replace in the streaming-assets appconfig.json. If `from` is not found
  /// exactly, spacing included, the file is left unchanged and nothing reports it.
  /// </summary>
  static void Config(string from, string to)
  {
    string file = Path.Combine(Application.streamingAssetsPath, "appconfig.json");
    File.WriteAllText(file, File.ReadAllText(file).Replace(from, to));
  }

  [Fact]
  public void SharePanelsShowTheTextAndTheShareEventEndsOnTheClosedCallbackOrIsCancelled()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      var app = t.Boot();
      SharePanels.ShowSharePanelForMessage("Hello", "Subj", ShareType.ALL, null);
      SharePanels.ShowSharePanelForURL("http://x/card", "Look", "Subj2", ShareType.EMAIL, null, 7, "http://x/m.png");
      // Only the screenshot share is a coroutine, so its URL is the one the next line waits for.
      Core.Instance.StartCoroutine(SharePanels.ShowSharePanelForScreenshot("Shot", "Subj3", ShareType.TWITTER, null));
      Assert.True(EngineHost.RunUntil(() => Opened("imagePath"), 10f));
      // A shared message opens as "Share <text> Subject <subject>"; the URL share also adds an
      // escaped &url= parameter.
      Assert.True(Opened("Share%20Hello%20Subject%20Subj"));
      Assert.True(Opened("Share%20Look%20Subject%20Subj2&url=http%3A%2F%2Fx%2Fcard"));
      string shot = Path.Combine(Application.temporaryCachePath, "screenshot.png");
      // The screenshot is saved under temporaryCachePath, and its full path is escaped with
      // Uri.EscapeDataString inside the opened URL.
      Assert.True(Opened("Share%20Shot%20Subject%20Subj3%20imagePath%20" + Uri.EscapeDataString(shot)));
      Assert.True(File.Exists(shot));
      // Facebook alone is not offered: nothing is shown or tracked.
      SharePanels.ShowSharePanelForMessage("No", "FB", ShareType.FACEBOOK, null);

      // The binding closes each panel at once; a cancelled share is dropped.
      int cancelled;
      // The out value is the tracking id; both callbacks pass it back as the second element of
      // their JSON array.
      Core.StartTrackingShareEvent(ShareCardType.app, null, out cancelled);
      Core.Instance.sharePanelCancelled("[\"cancelled\",\"" + cancelled + "\"]");
      Core.Instance.sharePanelClosed("[\"twitter\",\"" + cancelled + "\"]");
      // Each poll forces a flush, and waits for at least three share events to be posted.
      Assert.True(EngineHost.RunUntil(() => { app.GetAnalyticsManager().ForceEventFlush(); return Posted(t, "share").Length >= 3; }, 10f));
      // A further half second and flush let any extra event arrive, so the exact three-item check
      // below would catch it.
      EngineHost.RunFor(0.5f);
      app.GetAnalyticsManager().ForceEventFlush();
      var posted = Posted(t, "share");
      // The exact events, in order; 7 is the card id given to the URL share, and -1 appears where
      // no card id was passed.
      Assert.Equal(new[] { "-1 facebook", "7 facebook", "-1 " }, posted.Select(e => e.GetProperty("card_id") + " " + e.GetProperty("share_service")));
      Assert.All(posted, e => Assert.Equal("app", e.GetProperty("share_type").GetString()));
      // The Facebook-only message opened no URL at all.
      Assert.False(Opened("FB"));
    }
  }

  [Fact]
  public void PagesAndVideosOpenAndTheirVisitsAreLogged()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      var app = t.Boot();
      int closed = 0;
      // Counts closings; exactly one is expected from the four presentations below.
      Core.Instance.webViewClosedEvent += () => closed++;
      Presentations.PresentWebPage("http://example.org/page", "msg", ShareType.ALL, false, "e1", "t1", "p1", "c1");
      Presentations.PresentYoutubeWithURL("https://www.youtube.com/watch?feature=x&v=abc123&t=4", "e2", "t2", "p2", "c2");
      Presentations.PresentVimeoWithURL("https://vimeo.com/channels/x/76979871", "e3", "t3", "p3", "c3");
      // A YouTube call with no video id opens nothing, so only three http URLs appear.
      Presentations.PresentYoutubeWithURL("https://example.org/novideo", "e4", "t4", "p4", "c4");
      // Only entries starting with http are compared, so share and alert URLs opened earlier do
      // not disturb the order.
      Assert.Equal(new[] { "http://example.org/page", "http://www.youtube.com/watch?v=abc123", "http://vimeo.com/76979871" }, Application.openedURLs.Where(u => u.StartsWith("http")));
      Assert.Equal(1, closed);
      var visit = Flushed(t, app, "url_visited");
      Assert.Equal("http://example.org/page e1 t1", visit.GetProperty("url") + " " + visit.GetProperty("experience_id") + " " + visit.GetProperty("target_id"));
      // The count 2 matches the two video events that should be posted; the no-video call adds
      // none.
      Flushed(t, app, "outside_video_played", 2);
      // The event's url holds only the video id, next to the service name.
      Assert.Equal(new[] { "abc123 youtube", "76979871 vimeo" }, Posted(t, "outside_video_played").Select(e => e.GetProperty("url") + " " + e.GetProperty("video_service")));
    }
  }

  [Fact]
  public void AlertsPromptsMailAndSmsReachTheBindingAndItsCallbacksReachCore()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      t.Boot();
      // Handlers are attached before the calls because the binding's results arrive synchronously;
      // no waiting happens before the check.
      var results = new List<string>();
      Core.Instance.alertPromptCancelledEvent += () => results.Add("prompt");
      Core.Instance.mailComposerFinishedWithResultEvent += s => results.Add("mail " + s);
      Core.Instance.smsComposerFinishedWithResultEvent += s => results.Add("sms " + s);

      AlertViews.ShowAlertWithTitleAndMessage("Title", "Body");
      AlertViews.ShowAlertWithTitleMessageAndButtons("T2", "B2", "OK,Cancel");
      AlertViews.ShowPromptWithOneField("P", "M", "name", false);
      AlertViews.ShowPromptWithTwoFields("P", "M", "user", "pass", true);
      // Alerts open SimulatedAlert.html with the title and body joined by a space in the message
      // parameter.
      Assert.True(Opened("SimulatedAlert.html?message=Title%20Body"));
      Assert.True(Opened("message=T2%20B2"));
      MailAndSMS.ShowMailComposer("a@b.c", "S", "Body", false);
      MailAndSMS.ShowMailComposerWithAttachment("/tmp/f.png", "image/png", "f.png", "a@b.c", "S", "Body", false);
      MailAndSMS.ShowSMSComposer("Text");
      // Only the two prompts raise the prompt event, and the plain alerts add nothing. Both mail
      // composers and the SMS composer report "Cancelled".
      Assert.Equal(new[] { "prompt", "prompt", "mail Cancelled", "mail Cancelled", "sms Cancelled" }, results);
    }
  }

  [Fact]
  public void TakeScreenShotWritesAPngUnderPersistentDataAndCallsBack()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      t.Boot();
      string name = Core.GetTimestampedScreenshotFilename();
      // The name starts with "screenshot", ends in ".png" and has no space, slash or colon, so it
      // works as a single path segment.
      Assert.Matches("^screenshot[^ /:]+\\.png$", name);
      bool called = false;
      Core.Instance.StartCoroutine(Core.TakeScreenShot(name, () => called = true));
      Assert.True(EngineHost.RunUntil(() => called, 10f));
      var png = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, name));
      // Checks the first four bytes of the standard PNG signature.
      Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
    }
  }

  [Fact]
  public void HeadersAndUrlHandlersComeFromTheBinding()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      t.Boot();
      Dictionary<string, string> headers = null;
      // The callback must run on this test thread, not on the request's worker thread.
      int thread = Environment.CurrentManagedThreadId;
      int handledOn = 0;
      Utilities.Network.AsyncGetHeaders(t.Server.BaseUrl + "/mobile/v1/localText.json", h => { headers = h; handledOn = Environment.CurrentManagedThreadId; });
      Assert.True(EngineHost.RunUntil(() => headers != null, 20f));
      Assert.Equal(thread, handledOn);
      // Content-Length must equal the size on disk of the file the local server serves.
      Assert.Equal(new FileInfo(Path.Combine(t.Folder, "content", "mobile", "v1", "localText.json")).Length.ToString(), headers["Content-Length"]);
      headers = null;
      Utilities.Network.AsyncGetHeaders(t.Server.BaseUrl + "/nothing", h => headers = h);
      Assert.True(EngineHost.RunUntil(() => headers != null, 20f));
      // A missing resource still calls back, with statusCode "NotFound" instead of normal headers,
      // so the wait ends.
      Assert.Equal("NotFound", headers["statusCode"]);

      string opened = null;
      Utilities.Network.RegisterURLHandler("demo://", u => opened = u);
      Utilities.Network.RegisterURLHandler("demo2://", u => opened = "wrong");
      Core.Instance.invokeURLHandler("{\"id\":\"1\",\"url\":\"demo://card/5\"}");
      Assert.Equal("demo://card/5", opened);
    }
  }

  [Fact]
  public void LoggingHonoursTheConfiguredLevelAndTheThrottleGroups()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      // Lowers the configured level from 2 to 1 before boot.
      Config("\"loggingLevel\": 2", "\"loggingLevel\": 1");
      t.Boot();
      string before = Log.GetLog();
      Log.Debug("dbg-1");
      Log.Verbose("verb-1");
      Log.Warning("warn-1", "grp", 60);
      Log.Warning("warn-2", "grp", 60);
      Log.Warning("warn-3", "other", 60);
      Log.Error("err-1", "egrp", 60);
      Log.Error("err-2", "egrp", 60);
      Log.Error("err-3");
      Log.ReportEvent("purchase", "coins");
      // Only log text written after `before` is compared.
      string log = Log.GetLog().Substring(before.Length);
      // Debug and Verbose are dropped at this level. A second warning or error in the same group
      // within the 60 window is suppressed, while other groups, an ungrouped error and ReportEvent
      // are unaffected.
      Assert.Equal(new[] { "warn-1", "warn-3", "err-1", "err-3" }, log.Split('\n').Where(l => l.Length > 0));
      Log.ReportCrash();
      EngineHost.RunFrame();
      // ReportCrash quits the app; after one frame Core.Instance is gone.
      Assert.True(Core.Instance == null, "the app quit");
    }
  }

  [Fact]
  public void AllowGpsIsKeptPerAppAndRestoredAndItsCoordinatesGoWithTheEvents()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      Config("\"allowGPS\": false", "\"allowGPS\": true");
      Input.location.isEnabledByUser = true;
      Input.location.lastData = new LocationInfo(52.5f, 13.25f);
      var app = t.Boot();
      // With GPS allowed in config, no coordinates are taken until the user agrees.
      Assert.False(Core.Coordinates.acquired);
      var button = new GameObject("Allow").AddComponent<AllowGPSButton>();
      UICamera.Click(button.gameObject);
      // The choice is stored under the prefixed key "DemoallowGPS".
      Assert.Equal(1, PlayerPrefs.GetInt("DemoallowGPS"));
      Assert.Equal(new Vector2(52.5f, 13.25f), Core.Coordinates.coordinates);
      app.GetAnalyticsWrapper().LogMenuButtonPressed("Button", "geo");
      var e = Flushed(t, app, "menu_button_pressed");
      // The coordinates travel with events as latitude and longitude strings.
      Assert.Equal("52.5 13.25", e.GetProperty("latitude").GetString() + " " + e.GetProperty("longitude").GetString());

      // Quit then Reset simulate a restart; PlayerPrefs survive it.
      EngineHost.Quit(); EngineHost.Reset();
      app = t.Boot();
      // The stored consent alone restores acquisition after boot, with no click.
      Assert.True(EngineHost.RunUntil(() => Core.Coordinates.acquired, 10f), "restored");
      button = new GameObject("Deny").AddComponent<AllowGPSButton>();
      button.allow = false;
      UICamera.Click(button.gameObject);
      Assert.Equal(0, PlayerPrefs.GetInt("DemoallowGPS"));

      EngineHost.Quit(); EngineHost.Reset();
      app = t.Boot();
      // After a stored denial, half a second passes with no acquisition.
      EngineHost.RunFor(0.5f);
      Assert.False(Core.Coordinates.acquired);
      Assert.False(Core.AllowGPS);
    }
    // Resets the static location flag so the second app starts without a location service.
    Input.location.isEnabledByUser = false;
    // Allowed before, denied before the stored choice is read (spoofed coordinates read no service): the denial is kept.
    using (var t = new TestApp())
    {
      t.StartServer();
      Config("\"allowGPS\": false", "\"allowGPS\": true");
      PlayerPrefs.SetInt("DemoallowGPS", 1);
      Core.spoofedCoords = new CoordinateResult { acquired = true, coordinates = new Vector2(1, 2) };
      t.Boot();
      var deny = new GameObject("Deny").AddComponent<AllowGPSButton>();
      deny.allow = false;
      UICamera.Click(deny.gameObject);
      Assert.False(Core.AllowGPS);
      Assert.Equal(0, PlayerPrefs.GetInt("DemoallowGPS"));
    }
  }

  [Fact]
  public void AFailedIpLookupDoesNotHoldBackEventsAndIsRetriedOnResume()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      // Routes web requests through an unreachable local port so the IP lookup fails.
      System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://127.0.0.1:1", true);
      var app = t.Boot();
      Assert.True(EngineHost.RunUntil(() => Core.ipAddress.acquired, 10f));
      // A failed lookup still counts as acquired, with ip "error", so the session event can be
      // flushed below.
      Assert.Equal("error", Core.ipAddress.ip);
      Flushed(t, app, "session_started");
      System.Net.WebRequest.DefaultWebProxy = System.Net.Http.HttpClient.DefaultProxy;
      // Backgrounding and resuming triggers a new lookup, which now reaches the local server.
      EngineHost.Pause(true); EngineHost.Pause(false);
      Assert.True(EngineHost.RunUntil(() => Core.ipAddress.ip == "127.0.0.1", 10f));
    }
  }

  [Fact]
  public void IntroSkipsToTheMenuAtOnceAndItsTimersAllowGpsOnce()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      Config("\"allowGPS\": false", "\"allowGPS\": true");
      Config("\"splashEnabled\": true", "\"splashEnabled\": false");
      t.Boot();
      // The failure message shows the state actually reached.
      Assert.True(EngineHost.RunUntil(() => UIManager.CurrentState == "Intro" && !UIManager.Transitioning, 20f), UIManager.CurrentState);
      // With the splash off the scene's skip button goes to the main menu; the intro leaves at once.
      var intro = GameObject.Find("Intro(Clone)");
      // IntroSkipButton is found by name in UIManager's assembly through reflection, and its
      // splashIntroView is pointed at the main menu background.
      var skip = GameObject.Find("Intro Page 1(Clone)").GetComponent(typeof(UIManager).Assembly.GetType("IntroSkipButton"));
      skip.GetType().GetField("splashIntroView").SetValue(skip, new[] { "_AppMenu/_Main/Background" });
      Assert.True(UICamera.Click(skip.gameObject));
      // The state switches during the click; the transition begins on the next frame, by which
      // time the intro object is destroyed.
      Assert.Equal("StandardMenu", UIManager.CurrentState);
      EngineHost.RunFrame();
      Assert.True(UIManager.Transitioning);
      Assert.False(intro);
      Assert.True(EngineHost.RunUntil(() => !UIManager.Transitioning, 10f));
      var timed = new GameObject("Timed").AddComponent<AllowGPSTimed>();
      // Grants GPS once 0.5 seconds have passed: not at 0.2, within the next 2, and never again
      // after being cleared.
      timed.time = 0.5f;
      EngineHost.RunFor(0.2f);
      Assert.False(Core.AllowGPS);
      Assert.True(EngineHost.RunUntil(() => Core.AllowGPS, 2f));
      Core.AllowGPS = false;
      EngineHost.RunFor(0.5f);
      Assert.False(Core.AllowGPS, "it grants once");

      var hidden = new GameObject("Hidden");
      var handler = new GameObject("Location").AddComponent<IntroLocationHandler>();
      // Hides its objects at once; after `time` it switches to menuState, grants GPS and stores
      // the consent.
      handler.menuState = "Splash"; handler.hideObjects = new[] { hidden }; handler.time = 0.5f;
      EngineHost.RunFor(0.2f);
      Assert.False(hidden.activeSelf);
      Assert.False(Core.AllowGPS);
      Assert.Equal("StandardMenu", UIManager.CurrentState);
      Assert.True(EngineHost.RunUntil(() => Core.AllowGPS, 2f));
      Assert.Equal("Splash", UIManager.CurrentState);
      Assert.Equal(1, PlayerPrefs.GetInt("DemoallowGPS"));
    }
  }

  [Fact]
  public void OrientationWatchersTellTheirListenersOfAChange()
  {
    using (new TestApp())
    {
      Input.deviceOrientation = DeviceOrientation.Portrait; Screen.orientation = ScreenOrientation.Portrait;
      var seen = new List<string>();
      var go = new GameObject("Watchers");
      go.AddComponent<DeviceOrientationWatcher>(); go.AddComponent<ScreenOrientationWatcher>();
      DeviceOrientationWatcher.Register(o => seen.Add("device " + o));
      Action<ScreenOrientation> screen = o => seen.Add("screen " + o);
      ScreenOrientationWatcher.Register(screen);
      // Two frames let both watchers report the starting Portrait values to their listeners.
      EngineHost.RunFrame(); EngineHost.RunFrame();
      Input.deviceOrientation = DeviceOrientation.LandscapeLeft; Screen.orientation = ScreenOrientation.LandscapeLeft;
      EngineHost.RunFrame(); EngineHost.RunFrame();
      Assert.Equal(DeviceOrientation.LandscapeLeft, DeviceOrientationWatcher.Current);
      // After unregistering, screen changes still update Current but reach no listener, so only
      // "device FaceUp" is added.
      ScreenOrientationWatcher.Unregister(screen);
      Input.deviceOrientation = DeviceOrientation.FaceUp; Screen.orientation = ScreenOrientation.Portrait;
      EngineHost.RunFrame();
      Assert.Equal(ScreenOrientation.Portrait, ScreenOrientationWatcher.Current);
      Assert.Equal(new[] { "device Portrait", "screen Portrait", "device LandscapeLeft", "screen LandscapeLeft", "device FaceUp" }, seen);
    }
    // Resets the static input state so later tests start in portrait.
    Input.deviceOrientation = DeviceOrientation.Portrait; Screen.orientation = ScreenOrientation.Portrait;
  }
}
