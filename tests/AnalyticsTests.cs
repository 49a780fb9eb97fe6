/*
 * Tests that boot the app against the local test server and check the analytics events it posts.
 * Each test drives the engine through EngineHost (boot, frames, pause, quit), forces flushes, and
 * reads back the JSON batches the server recorded. Posted parses each recorded body as an array of
 * events and filters them by name. Flushed runs frames, forcing a flush in each one, until enough
 * events of a name have arrived. Config edits appconfig.json in the streaming assets folder as
 * plain text, and the tests call it before Boot.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using Xunit;

public class AnalyticsTests
{
  /// <summary>The properties of every event of that name the Mixpanel stand-in received, oldest first.</summary>
  internal static JsonElement[] Posted(TestApp t, string name)
  {
    // Posts with null Data are skipped. Each other body must be a JSON array of objects with an
    // "event" string and a "properties" object, or GetProperty throws and the test fails.
    // SelectMany keeps post order and then array order, so Last() in Flushed gives the newest
    // event.
    return t.Server.AnalyticsPosts.Where(p => p.Data != null).SelectMany(p => JsonDocument.Parse(p.Data).RootElement.EnumerateArray())
      .Where(e => e.GetProperty("event").GetString() == name).Select(e => e.GetProperty("properties")).ToArray();
  }

  /// <summary>Flushes each frame until an event of that name has reached the Mixpanel stand-in; its properties.</summary>
  internal static JsonElement Flushed(TestApp t, ApplicationManager app, string name, int count = 1)
  {
    // The lambda forces a flush before counting, so queued events go out without waiting for the
    // periodic send. The count lets a caller wait for a later event of the same name, such as the
    // second session_started after a restart.
    Assert.True(EngineHost.RunUntil(() => { app.GetAnalyticsManager().ForceEventFlush(); return Posted(t, name).Length >= count; }, 10f), name + " posted");
    return Posted(t, name).Last();
  }

  /// <summary>
  /// JsonElement.ToString gives the raw text of a number and the value of a string, so a
  /// session_count of 1 reads as "1" either way.
  /// </summary>
  static string Prop(JsonElement e, string key) { return e.GetProperty(key).ToString(); }

  static void Config(TestApp t, string from, string to)
  {
    string file = Path.Combine(Application.streamingAssetsPath, "appconfig.json");
    // Replace is plain text, so if the `from` text is absent the file stays as it was and no error
    // is raised.
    File.WriteAllText(file, File.ReadAllText(file).Replace(from, to));
  }

  [Fact]
  public void FirstStartLogsAnInstallANewVersionAnUpgradeTheSameVersionNothing()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      var app = t.Boot();
      Flushed(t, app, "session_started");
      // The first boot, with no stored version, logs exactly one app_installed and stores the
      // running version.
      Assert.Equal("1.0.0", Prop(Assert.Single(Posted(t, "app_installed")), "app_version"));
      Assert.Equal("1.0.0", PlayerPrefs.GetString("appVersion"));

      PlayerPrefs.SetString("appVersion", "1.0.0");
      // The following checks depend on PlayerPrefs keeping its values across Quit and Reset, while
      // the scene and static state are cleared.
      EngineHost.Quit(); EngineHost.Reset();
      app = t.Boot();
      // Waiting for the second session_started means the second boot's events have arrived before
      // the test checks that nothing new was logged.
      Flushed(t, app, "session_started", 2);
      Assert.Single(Posted(t, "app_installed"));
      Assert.Empty(Posted(t, "app_upgraded"));

      PlayerPrefs.SetString("appVersion", "0.9");
      EngineHost.Quit(); EngineHost.Reset();
      app = t.Boot();
      // The stored version is older, so the boot logs an upgrade from it and stores the running
      // version.
      var upgrade = Flushed(t, app, "app_upgraded");
      Assert.Equal(new[] { "0.9", "1.0.0" }, new[] { Prop(upgrade, "old_version"), Prop(upgrade, "new_version") });
      Assert.Equal("1.0.0", PlayerPrefs.GetString("appVersion"));
    }
  }

  [Fact]
  public void SessionsEndOnWillPauseAndQuitAndStartAgainOnResume()
  {
    var t = new TestApp();
    // t is declared outside the using so that the check after Dispose can still read the server's
    // recorded posts.
    using (t)
    {
      t.StartServer();
      var clock = System.Diagnostics.Stopwatch.StartNew();  // durations are real time: a loaded machine's frames take longer
      var app = t.Boot();
      Assert.Equal("1", Prop(Flushed(t, app, "session_started"), "session_count"));
      EngineHost.RunFor(1.2f);
      EngineHost.Pause(true);
      // Upper bound for the duration: 3 seconds, or the real elapsed seconds rounded up if that is
      // larger. For example, 4.3 s elapsed gives 5.
      int most = Math.Max(3, (int)Math.Ceiling(clock.Elapsed.TotalSeconds));
      Assert.InRange(int.Parse(Prop(Flushed(t, app, "session_ended"), "duration")), 1, most);
      EngineHost.Pause(false);
      // Resuming starts a new session whose count has gone up to 2.
      Assert.Equal("2", Prop(Flushed(t, app, "session_started", 2), "session_count"));
      // A page shown notifies will-pause: the session ends once, however often it is notified.
      Utilities.Presentations.PresentYoutubeWithURL("https://youtu.be/abc123", "", "", "", "");
      Flushed(t, app, "session_ended", 2);
      // Resuming again starts the third session, which Dispose then quits.
      EngineHost.Pause(false);
    }
    // Quitting ends the session resumed last and delivers it before the app is gone.
    Assert.Equal(3, Posted(t, "session_ended").Length);
  }

  [Fact]
  public void QuittingWhileTheIpLookupNeverAnswersEndsTheWorkerAndSendsItsEvents()
  {
    // Port 0 lets the system pick a free loopback port. The listener is started but never accepts
    // or answers, so a request sent through it hangs.
    var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
    silent.Start();
    var t = new TestApp();
    try
    {
      t.StartServer();
      // The proxy points at the silent port. The true argument turns on bypass for local
      // addresses.
      System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://127.0.0.1:" + ((System.Net.IPEndPoint)silent.LocalEndpoint).Port, true);
      var app = t.Boot();
      EngineHost.RunFor(1f);
      app.GetAnalyticsManager().ForceEventFlush();
      // While the lookup hangs, no session_started is delivered, even after a forced flush.
      Assert.Empty(Posted(t, "session_started"));
      Utilities.Core.UpdateIP(true);  // a new lookup: the request's own timeout is 5 s
      // Quit runs on a worker and has to return within 3000 ms. That is shorter than the request's
      // timeout, so quitting cannot wait for the lookup to time out.
      Assert.True(System.Threading.Tasks.Task.Run(EngineHost.Quit).Wait(3000), "quit returned");
      Assert.Single(Posted(t, "session_started"));
      Assert.Single(Posted(t, "session_ended"));
    }
    finally { t.Dispose(); silent.Stop(); }
  }

  [Fact]
  public void EventsNameThePlatformTheAppRunsOn()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      var app = t.Boot();
      var reporter = app.GetAnalyticsWrapper();
      reporter.LogMenuButtonPressed("Button", "a");
      // With the platform left at its default, Android, events report "android".
      Assert.Equal("android", Prop(Flushed(t, app, "menu_button_pressed"), "platform"));
      Application.platform = RuntimePlatform.IPhonePlayer;
      try
      {
        reporter.LogMenuButtonPressed("Button", "b");
        Assert.Equal("ios", Prop(Flushed(t, app, "menu_button_pressed", 2), "platform"));
      }
      finally { Application.platform = RuntimePlatform.Android; }
    }
  }

  [Fact]
  public void PressesOnTheButtonsAndSlidersOfALoadedViewElementAreLogged()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      var app = t.Boot();
      var template = new GameObject("Panel");
      new GameObject("Play").AddComponent<UIButton>().transform.parent = template.transform;
      new GameObject("Volume").AddComponent<UISlider>().transform.parent = template.transform;
      var element = ViewElement.Load(template, ViewTransition.default_element_root_name);
      element.gameObject.SetActive(true);

      // A click on a button and a press on a slider each log a menu_button_pressed, with the
      // component's kind as the type and the object's name as the name, in the order they
      // happened.
      UICamera.Click(element.transform.Find("Play").gameObject);
      UICamera.Press(element.transform.Find("Volume").gameObject, true);
      Flushed(t, app, "menu_button_pressed", 2);
      Assert.Equal(new[] { "Button Play", "Slider Volume" }, Posted(t, "menu_button_pressed").Select(e => Prop(e, "button_type") + " " + Prop(e, "button_name")));
    }
  }

  [Fact]
  public void FavouritesTargetsExperiencesAndMediaAreLoggedWithTheirTimes()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      var app = t.Boot();
      var reporter = app.GetAnalyticsWrapper();
      // The stream must be loaded before there is a discover card to favourite. Its first card has
      // id 1.
      Assert.True(EngineHost.RunUntil(() => UI.Cards.CardManager.discover.cards.Count > 0, 20f));
      UI.Cards.CardManager.favorites.Add(UI.Cards.CardManager.discover.cards[0]);
      Assert.Equal("1", Prop(Flushed(t, app, "favorite"), "card_id"));

      var target = new AnalyticsDefaultTargetParameters("t1", "1", "p1", "c1");
      var experience = new AnalyticsDefaultExperienceParameters("e1", "video", "Film", "a,b", "Share", "t1", "p1", "c1");
      var clock = System.Diagnostics.Stopwatch.StartNew();  // durations are real time: a loaded machine's frames take longer
      reporter.LogTargetAcquired(target);
      reporter.LogExperienceStarted(experience, 0);
      reporter.LogTargetChapterChange(target, 0, 1);
      EngineHost.RunFor(1.2f);
      reporter.LogExperienceEnded(experience, 1, "lost");
      reporter.LogTargetLost(target);
      int most = Math.Max(3, (int)Math.Ceiling(clock.Elapsed.TotalSeconds));
      // The same target is lost a second time, and the Single check below shows that only one
      // target_lost is posted.
      reporter.LogTargetLost(target);
      // The 9.6 s duration is posted as "10", and the pause count 2 is passed through.
      reporter.LogVideoPlayed(new AnalyticsDefaultVideoParameters("e1", true), "ended", 2, 1, 0.5f, 9.6f);
      reporter.LogAudioPlayed(new AnalyticsDefaultAudioParameters("e1", false), "stopped", 0, 0, 1f, 3f);
      // Only the last event is waited for. The checks below rely on the earlier events having
      // arrived by then.
      Flushed(t, app, "audio_played");

      Assert.Equal("t1", Prop(Assert.Single(Posted(t, "target_acquired")), "target_id"));
      Assert.InRange(int.Parse(Prop(Assert.Single(Posted(t, "target_lost")), "duration")), 1, most);
      Assert.Equal("1", Prop(Assert.Single(Posted(t, "target_chapter_change")), "destination_chapter"));
      Assert.Equal("e1", Prop(Assert.Single(Posted(t, "experience_started")), "experience_id"));
      var ended = Assert.Single(Posted(t, "experience_ended"));
      Assert.InRange(int.Parse(Prop(ended, "duration")), 1, most);
      Assert.Equal("lost", Prop(ended, "reason_ended"));
      var video = Assert.Single(Posted(t, "video_played"));
      Assert.Equal(new[] { "ended", "2", "10" }, new[] { Prop(video, "reason_stopped"), Prop(video, "pause_count"), Prop(video, "duration") });
    }
  }

  [Fact]
  public void ErrorsFromTheErrorSystemAreLoggedToTheFileAndAHardErrorAlertsTheUser()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      var app = t.Boot();
      ErrorSystem.RaiseHardError(new InvalidOperationException("boom"), "downloadError");
      // The error_message is "Error: " followed by the exception's type and message.
      Assert.Equal("Error: System.InvalidOperationException: boom", Prop(Flushed(t, app, "error"), "error_message"));
      Assert.Contains("boom", File.ReadAllText(Path.Combine(Application.persistentDataPath, "analytics.log")));
      // The alert shows up as an opened URL containing SimulatedAlert and the URL-encoded message
      // text.
      Assert.True(EngineHost.RunUntil(() => Application.openedURLs.Any(u => u.Contains("SimulatedAlert") && u.Contains("could%20not%20be%20downloaded")), 10f));
    }
  }

  [Fact]
  public void EventsReachTheBackEndsWhoseFlagsMatchEveryFiveSecondsAndOnAForcedFlush()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      // The debug interface and the interface keyed flurryInterfaces now receive only
      // TargetAnalytics events. The file receives AppAnalytics events instead of ErrorAnalytics
      // events.
      Config(t, "\"debugInterfaces\": \"All\"", "\"debugInterfaces\": \"TargetAnalytics\"");
      Config(t, "\"flurryInterfaces\": \"All\"", "\"flurryInterfaces\": \"TargetAnalytics\"");
      Config(t, "\"fileInterfaces\": \"ErrorAnalytics\"", "\"fileInterfaces\": \"AppAnalytics\"");
      // Lowers the size setting to 1500; the file assertions below keep the analytics log within
      // 1500 characters.
      Config(t, "1048576", "1500");
      var app = t.Boot();
      // Captures the log so far, so that only lines written after boot are checked below.
      string logged = Utilities.Log.GetLog();
      // Periodic delivery, with the IP address from the lookup (sent by way of the proxy setting).
      Assert.True(EngineHost.RunUntil(() => Posted(t, "session_started").Length > 0, 7f));
      Assert.Equal("127.0.0.1", Prop(Posted(t, "session_started")[0], "ip_address"));
      // The server recorded the GET of the IP lookup, which reached it through the proxy setting.
      Assert.Contains("GET http://checkip.dyndns.org/", t.Server.Requests);

      var reporter = app.GetAnalyticsWrapper();
      // Eight app events go into the file. With the 1500 limit the oldest ones drop out, so b7
      // stays and b0 is gone.
      for (int i = 0; i < 8; i++) reporter.LogMenuButtonPressed("Button", "b" + i);
      reporter.LogTargetAcquired(new AnalyticsDefaultTargetParameters("t9", "1", "p", "c"));
      Flushed(t, app, "target_acquired");
      EngineHost.RunFrame();
      string file = File.ReadAllText(Path.Combine(Application.persistentDataPath, "analytics.log"));
      Assert.InRange(file.Length, 1, 1500);
      Assert.Contains("\"b7\"", file);
      Assert.DoesNotContain("\"b0\"", file);
      // The file takes only AppAnalytics, so the target event is not written there.
      Assert.DoesNotContain("target_acquired", file);
      string log = Utilities.Log.GetLog().Substring(logged.Length);
      // target_acquired reaches the debug back end (lines starting "Analytics:") and the
      // flurryInterfaces back end (lines starting "Flurry Log:"), while the menu presses reach
      // neither.
      Assert.Contains("Analytics: target_acquired", log);
      Assert.DoesNotContain("Analytics: menu_button_pressed", log);
      Assert.Contains("Flurry Log: target_acquired", log);
      Assert.DoesNotContain("Flurry Log: menu_button_pressed", log);
    }
  }
}
