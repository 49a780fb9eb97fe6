/*
 * xUnit tests that boot the app through TestApp, edit the bundled JSON files under the streaming
 * assets path and pump frames with EngineHost, then check where configuration comes from, which
 * listeners hear of state changes, how managers are rebuilt, how localization is picked, how
 * errors are reported and how state changes are gated. Private state is read through the
 * reflection helper Field. Alerts shown to the user are read back from the URLs the app opens.
 * Each test edits files before the boot or reload call that should read them, and disposes its
 * TestApp through a using block even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Configuration, identity, localization, errors and the app state (issue 5).</summary>
public class CoreTests
{
  /// <summary>
  /// Reads a non-public field by name. Passing a Type reads a static field of that type; any other
  /// object is read through its runtime type. GetField does not return private fields declared on
  /// base classes, so the field must be declared on that exact type.
  /// </summary>
  internal static T Field<T>(object o, string name)
  {
    var type = o as Type ?? o.GetType();
    return (T)type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).GetValue(o is Type ? null : o);
  }

  /// <summary>
  /// Path of a file in the bundled streaming assets folder. CurrentConfiguration takes this form
  /// whenever the bundled file is the one in use.
  /// </summary>
  static string Local(string file) { return Path.Combine(Application.streamingAssetsPath, file); }

  /// <summary>
  /// Plain text replacement over the whole file. If the search text is absent, the file is written
  /// back unchanged and nothing fails, so the search strings must match the fixture's spacing
  /// exactly.
  /// </summary>
  static void Edit(string file, string from, string to) { File.WriteAllText(file, File.ReadAllText(file).Replace(from, to)); }

  /// <summary>The state changes the app tells its listeners of from now on.</summary>
  static List<ApplicationManager.ApplicationState> Listen(ApplicationManager app)
  {
    // Only the new state is kept. The returned list keeps growing as the app keeps notifying, and
    // each call registers one more listener.
    var seen = new List<ApplicationManager.ApplicationState>();
    app.RegisterChangedApplicationState((old, now) => seen.Add(now));
    return seen;
  }

  /// <summary>
  /// Copies under a lock on the shared list, and unescapes each URL so alert titles and messages
  /// can be matched as plain substrings.
  /// </summary>
  static string[] Alerts() { lock (Application.openedURLs) return Application.openedURLs.Select(Uri.UnescapeDataString).ToArray(); }

  static string[] Managers(ApplicationManager app)
  {
    // Empty slots are reported as "null" so expected arrays can state their positions in order.
    return Field<List<ConfigurationBase>>(app, "managers").Select(m => m == null ? "null" : m.GetType().Name).ToArray();
  }

  [Fact]
  public void LocalConfigurationBuildsTheManagersInOrderAndTheSameOneAgainNotifiesNoOne()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      var app = t.Boot();
      Assert.Equal(Local("appconfig.json"), ConfigurationManager.CurrentConfiguration);
      Assert.Equal("Demo", ConfigurationManager.CurrentIdentity.AppBrand);
      // Under the bundled configuration the first three manager slots stay empty, and the AR and
      // UI managers follow in that order.
      Assert.Equal(new[] { "null", "null", "null", "ARManager", "UIManager" }, Managers(app));
      Assert.Equal(2, IOManager.LoggingLevel);

      var seen = Listen(app);
      // Applying the same path that is already current must reach no listener, even after 1.5
      // seconds of frames.
      app.ApplyConfiguration(Local("appconfig.json"));
      EngineHost.RunFor(1.5f);
      Assert.Empty(seen);
    }
  }

  [Fact]
  public void ServerConfigurationIsAppliedAndABrokenMissingOrSilentOneFallsBackToTheBundledFile()
  {
    using (var t = new TestApp())
    {
      var server = t.StartServer();
      var app = t.Boot(useLocalConfig: false);
      string serverFile = Path.Combine(server.Root, "mobile/v1/configuration/1");
      Assert.Equal(server.BaseUrl + "/mobile/v1/configuration/1", ConfigurationManager.CurrentConfiguration);

      // Broken on the server (a newer file), the bundled file differs: hard error, then the bundled file applies.
      File.WriteAllText(serverFile, "{ broken");
      // The bundled file is changed as well, so the fallback can be seen through
      // PostTargetRequests turning true.
      File.SetLastWriteTimeUtc(serverFile, DateTime.UtcNow.AddMinutes(1));
      Edit(Local("appconfig.json"), "\"postTargetRequests\": false", "\"postTargetRequests\": true");
      ApplicationManager.RefreshServerConfig();
      // Both conditions are needed: the bundled path is current and the app has returned to Menu
      // after reinitialising.
      Assert.True(EngineHost.RunUntil(() => ConfigurationManager.CurrentConfiguration == Local("appconfig.json") && app.State == ApplicationManager.ApplicationState.Menu, 20f));
      Assert.True(IOManager.PostTargetRequests);
      Assert.Contains(Alerts(), a => a.Contains("Error The settings could not be loaded."));
    }
    using (var t = new TestApp())
    {
      // With the server's configuration file removed, the boot must still settle on the bundled
      // file.
      File.Delete(Path.Combine(t.StartServer().Root, "mobile/v1/configuration/1"));
      t.Boot(useLocalConfig: false);
      Assert.Equal(Local("appconfig.json"), ConfigurationManager.CurrentConfiguration);
    }
    // A server that takes the request and never answers: the timeout cancels it and the bundled file applies.
    var silent = new TcpListener(IPAddress.Loopback, 0);
    silent.Start();
    try
    {
      using (var t = new TestApp())
      {
        t.StartServer();
        string url = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/configuration";
        // The identity's empty AppConfigURL is pointed at the listener that accepts connections
        // but never replies.
        Edit(Local("identity.json"), "\"AppConfigURL\": \"\"", "\"AppConfigURL\": \"" + url + "\"");
        // Every "10000" in the identity file becomes "1000", not just one key's value.
        Edit(Local("identity.json"), "10000", "1000");
        t.Boot(useLocalConfig: false);
        Assert.Equal(Local("appconfig.json"), ConfigurationManager.CurrentConfiguration);
      }
    }
    finally { silent.Stop(); }
  }

  [Fact]
  public void ResumeReloadsAndOnlyAChangedConfigurationReachesListenersReloadRebuildsTheManagers()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      var app = t.Boot();
      var seen = Listen(app);
      // A pause and resume with the file unchanged must reach no listener.
      EngineHost.Pause(true);
      EngineHost.Pause(false);
      EngineHost.RunFor(1.5f);
      Assert.Empty(seen);

      Edit(Local("appconfig.json"), "\"postTargetRequests\": false", "\"postTargetRequests\": true");
      // Only a resume is sent here, with no pause before it. The edited file alone is expected to
      // cause a reload and exactly one ReInit notification.
      EngineHost.Pause(false);
      Assert.True(EngineHost.RunUntil(() => IOManager.PostTargetRequests && app.State == ApplicationManager.ApplicationState.Menu, 20f));
      Assert.Equal(new[] { ApplicationManager.ApplicationState.ReInit }, seen);

      // Snapshot of the live managers before the reload, used to check that each is destroyed and
      // replaced.
      var old = Field<List<ConfigurationBase>>(app, "managers").Where(m => m != null).ToArray();
      seen = Listen(app);
      app.ReloadConfiguration();
      Assert.Equal(new[] { ApplicationManager.ApplicationState.ReInit }, seen);
      Assert.True(EngineHost.RunUntil(() => app.State == ApplicationManager.ApplicationState.Menu, 20f));
      // Unity's overloaded == makes a destroyed object compare equal to null, while GetType still
      // works on its managed wrapper for the message.
      Assert.All(old, m => Assert.True(m == null, m.GetType().Name + " destroyed"));
      Assert.Equal(old.Length, Field<List<ConfigurationBase>>(app, "managers").Count(m => m != null));
    }
  }

  [Fact]
  public void TheServerConfigurationTimeoutFiresOnceAResumeWithoutIdentityLoadsNothing()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      // Shortens the value that the timer read below is built from, so it fires within the test's
      // one-second sleeps.
      Edit(Local("identity.json"), "10000", "500");
      var app = t.Boot(useLocalConfig: false);
      // Re-read on each use, because a resume is expected to replace the timer instance.
      Func<System.Timers.Timer> timer = () => Field<System.Timers.Timer>(Field<ConfigurationManager>(app, "configurationManager"), "getConfigurationTimeout");
      var first = timer();
      // A real thread sleep rather than engine frames, because a System.Timers.Timer fires on its
      // own thread whatever the frame loop does.
      System.Threading.Thread.Sleep(1000);
      Assert.False(first.Enabled, "stopped once it fired");
      EngineHost.Pause(true); EngineHost.Pause(false);
      Assert.NotSame(first, timer());
      System.Threading.Thread.Sleep(1000);
      Assert.False(timer().Enabled, "stopped once it fired");
    }
    // No identity (a missing file): resuming tries no server configuration.
    using (var t = new TestApp())
    {
      t.StartServer();
      File.Delete(Local("identity.json"));
      Program.BuildScene(false);
      EngineHost.RunFor(1f);
      // Console.Error is swapped so that an exception logged during the resume can be searched
      // for. It is restored in finally so later tests write to the real stream.
      var was = Console.Error;
      var log = new StringWriter();
      Console.SetError(log);
      try { EngineHost.Pause(true); EngineHost.Pause(false); } finally { Console.SetError(was); }
      Assert.DoesNotContain("NullReferenceException", log.ToString());
      Assert.Null(ConfigurationManager.CurrentConfiguration);
    }
  }

  [Fact]
  public void LocalizationFromFileAndServerTakesTheDeviceLanguageElseTheDefaultAndRefreshesEveryLabel()
  {
    using (var t = new TestApp())
    {
      var server = t.StartServer();
      string serverFile = Path.Combine(server.Root, "mobile/v1/localText.json");
      Edit(serverFile, "Something went wrong.", "Something broke.");
      // The device language is set to one the fixtures do not cover at first, so English is
      // expected as the default. It is reset in finally because the setting is process-wide.
      Application.systemLanguage = SystemLanguage.Afrikaans;
      try
      {
        var app = t.Boot();
        // The boot's server text lands after the menu shows, and would replace the bundled file's edit below.
        Assert.True(EngineHost.RunUntil(() => Localization.instance.Get("internalError") == "Something broke.", 10f));
        Assert.Equal("English", Localization.instance.currentLanguage);
        var go = new GameObject("label");
        var label = go.AddComponent<UILabel>();
        go.AddComponent<UILocalize>().key = "noConnectivity";

        // Adds an Afrikaans section holding a single key to the bundled file, and reloads from
        // that file rather than from the server.
        Edit(Local("localText.json"), "\"localizedText\": {", "\"localizedText\": { \"Afrikaans\": { \"noConnectivity\": \"Geen netwerk nie.\" },");
        LocalizationConfig.Data.LoadLocalization(false);
        Assert.True(EngineHost.RunUntil(() => label.text == "Geen netwerk nie.", 10f), label.text);
        Assert.Equal("Afrikaans", Localization.instance.currentLanguage);
        // A key that is missing from the Afrikaans section still resolves to the default
        // language's text.
        Assert.Equal("The settings could not be loaded.", Localization.instance.Get("localConfigurationError"));

        Edit(serverFile, "No network connection.", "Offline.");
        // The newer timestamp makes the edited server file count as changed. The server text has
        // no Afrikaans section, so the language falls back to English and the label updates.
        File.SetLastWriteTimeUtc(serverFile, DateTime.UtcNow.AddMinutes(1));
        LocalizationConfig.Data.LoadLocalization(true);
        Assert.True(EngineHost.RunUntil(() => label.text == "Offline.", 10f), label.text);
        Assert.Equal("English", Localization.instance.currentLanguage);
      }
      finally { Application.systemLanguage = SystemLanguage.English; }
    }
  }

  sealed class Reporter : IAnalyticsError
  {
    public readonly List<string> Errors = new List<string>();
    /// <summary>
    /// Records only each error's message, in the order the errors are logged.
    /// </summary>
    public void LogError(AnalyticsDefaultErrorParameters error) { Errors.Add(error.message); }
  }

  [Fact]
  public void ErrorsAreSentToAnalyticsHardOnesAlsoShownThoseRaisedBeforeAnalyticsExistAreQueued()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      t.Boot();
      // Clears the static instance, so the next hard error is raised while no analytics reporter
      // exists.
      typeof(ErrorSystem).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
      ErrorSystem.RaiseHardError(new IOException("early"), GlobalDataKeys.ErrorKeys.DOWNLOAD_ERROR);
      var reporter = new Reporter();
      new ErrorSystem(reporter);
      // (The boot's own download from the placeholder certificates host fails at its own time: its error is left out.)
      Func<string[]> raised = () => reporter.Errors.Where(e => !e.Contains("File Download")).ToArray();
      // Creating the ErrorSystem sends nothing at once. The queued error arrives only after frames
      // run, ahead of the later soft one.
      Assert.Empty(raised());
      ErrorSystem.RaiseSoftError(new IOException("soft"));
      EngineHost.RunFor(0.2f);
      Assert.Equal(new[] { "Error: System.IO.IOException: early", "Error: System.IO.IOException: soft" }, raised());
      // Only the hard error produces an alert. The text after the first "=" is its message
      // parameter.
      Assert.Equal(new[] { "Error The content could not be downloaded." }, Alerts().Where(a => a.Contains("?message=Error ")).Select(a => a.Substring(a.IndexOf("=") + 1)).ToArray());
    }
  }

  [Fact]
  public void StateChangesReachListenersArWithoutCameraPermissionIsRefusedFirstRunIsCleared()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      // The key is absent before the boot, so the default 1 is returned; the boot then stores 0.
      Assert.Equal(1, PlayerPrefs.GetInt("firstRun", 1));
      var app = t.Boot();
      Assert.Equal(0, PlayerPrefs.GetInt("firstRun", 1));
      Assert.Equal("1.0.0", PlayerPrefs.GetString("appVersion"));

      var changes = new List<string>();
      app.RegisterChangedApplicationState((old, now) => changes.Add(old + ">" + now));
      app.ChangeState(ApplicationManager.ApplicationState.AR);
      // With camera permission withheld, the second move to AR is refused. That is why only two
      // changes are recorded and the state stays Menu. The flag is static, so it is restored in
      // finally.
      PluginBindingsAndroid.cameraPermission = false;
      try
      {
        app.ChangeState(ApplicationManager.ApplicationState.Menu);
        app.ChangeState(ApplicationManager.ApplicationState.AR);
      }
      finally { PluginBindingsAndroid.cameraPermission = true; }
      Assert.Equal(new[] { "Menu>AR", "AR>Menu" }, changes);
      Assert.Equal(ApplicationManager.ApplicationState.Menu, app.State);
      Assert.Contains(Alerts(), a => a.Contains("Camera access needed Please allow camera access"));
    }
  }
}
