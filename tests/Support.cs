using System;
using System.IO;
using UnityEngine;

/// <summary>A fresh engine scene for each test: own folders, own StreamingAssets copy, own content server.</summary>
public sealed class TestApp : IDisposable
{
  public readonly string Folder = Path.Combine(Path.GetTempPath(), "app-tests", Guid.NewGuid().ToString("N"));
  public Server.ContentServer Server;

  public TestApp()
  {
    EngineHost.Reset();
    Application.persistentDataPath = Dir("persistent");
    Application.temporaryCachePath = Dir("cache");
    Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
    Application.streamingAssetsPath = Dir("StreamingAssets");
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
    System.Net.Http.HttpClient.DefaultProxy = new System.Net.WebProxy(Server.BaseUrl);
    return Server;
  }

  /// <summary>The scene as the start program builds it, run until the app reaches the state.</summary>
  public ApplicationManager Boot(ApplicationManager.ApplicationState until = ApplicationManager.ApplicationState.Menu, bool useLocalConfig = true)
  {
    var app = Program.BuildScene(useLocalConfig);
    Assert(EngineHost.RunUntil(() => app.State == until, 60f), "app reached " + until + ", is " + app.State);
    return app;
  }

  static void Assert(bool ok, string what) { if (!ok) throw new Exception("expected: " + what); }

  static void Copy(string from, string to)
  {
    foreach (var dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
      Directory.CreateDirectory(dir.Replace(from, to));
    foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
      File.Copy(file, file.Replace(from, to), true);
  }

  public void Dispose()
  {
    EngineHost.Quit();
    EngineHost.Reset();
    Server?.Dispose();
    System.Net.Http.HttpClient.DefaultProxy = new System.Net.WebProxy();
    try { Directory.Delete(Folder, true); } catch (IOException) { }
  }
}
