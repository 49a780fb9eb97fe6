/*
 * Tests of the IO layer and of behaviours. They cover merged downloads, HEAD-based revalidation of
 * cached files, typed readers over cached files, first-run bundle fetching, server targets, cards
 * and screenshot uploads, local loads and key storage, connectivity notices, TLS validation
 * against bundled roots, the cache manifest, download progress, and the behaviour, trigger,
 * scheduler and state-restore helpers. Callback-based APIs are driven to completion by Wait, which
 * pumps engine frames until the callback fires. Several tests open a TcpListener that accepts
 * connections but never answers, so a request hangs until it is cancelled or fails. These
 * listeners are stopped before the test ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>Downloads, the file cache, server requests, connectivity, TLS and behaviours (issue 6).</summary>
public class DownloadTests
{
  /// <summary>Runs frames until the callback has been given a value; the value.</summary>
  static T Wait<T>(Action<Action<T>> call, float seconds = 20f)
  {
    // A separate flag marks completion, so a callback that passes null or a default value still
    // counts as called.
    bool done = false; T result = default(T);
    call(r => { result = r; done = true; });
    // If the callback never fires within the given seconds, the test fails with "called back" and
    // never returns a value.
    Assert.True(EngineHost.RunUntil(() => done, seconds), "called back");
    return result;
  }


  /// <summary>
  /// Requests are logged as "METHOD url" strings, so the full URL, query included, must match
  /// exactly.
  /// </summary>
  static int Count(Server.ContentServer server, string method, string url) { return server.Requests.Count(r => r == method + " " + url); }

  /// <summary>
  /// Moving the write time a minute ahead makes the file newer than any copy fetched earlier in the
  /// test.
  /// </summary>
  static void Touch(string file, string text) { File.WriteAllText(file, text); File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(1)); }

  [Fact]
  public void DownloadsMergeRevalidateWithHeadFetchChangesAndReportMissingCancelledAndClearedFiles()
  {
    using (var t = new TestApp())
    {
      var server = t.StartServer();
      t.Boot();
      string a = server.BaseUrl + "/mobile/v1/about.html", b = server.BaseUrl + "/mobile/v1/privacy.html";
      var errors = new List<string>();
      // Two single downloads and a batch all ask for the same URL before any frame runs. The one
      // GET counted below shows they were merged into one request.
      IOManager.Download(a, e => errors.Add(e));
      IOManager.Download(a, e => errors.Add(e));
      Assert.Null(Wait<string>(done => IOManager.Download(new[] { a, b }, e => done(e))));
      Assert.True(EngineHost.RunUntil(() => errors.Count == 2, 20f));
      Assert.Equal(new string[] { null, null }, errors);
      // An empty batch must still call back, with null, within a short two-second wait.
      Assert.Null(Wait<string>(done => IOManager.Download(new string[0], e => done(e)), 2f));
      Assert.Equal(1, Count(server, "GET", a));
      Assert.Equal(File.ReadAllText(Path.Combine(server.Root, "mobile/v1/about.html")), File.ReadAllText(IOManager.GetLocalPath(a)));
      // The manifest in the cache folder records every downloaded URL, including the second one of
      // the batch.
      Assert.Contains(b, File.ReadAllText(Path.Combine(Utilities.DeviceData.ApplicationCachePath, "manifest.json")));

      // Unchanged: a HEAD, no GET. Changed (ETag and a newer Last-Modified): fetched again.
      Assert.Null(Wait<string>(done => IOManager.Download(a, e => done(e))));
      Assert.Equal(1, Count(server, "GET", a));
      // At least two, because each later download of a cached URL revalidates it with a HEAD.
      Assert.True(Count(server, "HEAD", a) >= 2);
      Touch(Path.Combine(server.Root, "mobile/v1/about.html"), "<html>new</html>");
      Assert.Null(Wait<string>(done => IOManager.Download(a, e => done(e))));
      Assert.Equal("<html>new</html>", File.ReadAllText(IOManager.GetLocalPath(a)));

      Assert.Contains("404", Wait<string>(done => IOManager.Download(server.BaseUrl + "/missing", e => done(e))));

      var silent = new TcpListener(IPAddress.Loopback, 0);
      silent.Start();
      try
      {
        string url = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/never";
        // Frames run for 0.3 seconds so the request is in flight before it is cancelled. The
        // callback then receives "CANCELED" instead of a server error.
        Assert.Equal("CANCELED", Wait<string>(done => { IOManager.Download(url, e => done(e)); EngineHost.RunFor(0.3f); IOManager.CancelDownload(url); }));
      }
      finally { silent.Stop(); }

      string local = IOManager.GetLocalPath(a);
      // Clearing the cache deletes the file and forgets the URL, so GetLocalPath returns null
      // afterwards.
      IOManager.ClearCache();
      Assert.False(File.Exists(local));
      Assert.Null(IOManager.GetLocalPath(a));
    }
  }

  [Fact]
  public void CachedFilesAreReadAsTextBytesTexturesDownscaledTo640AndAudioClips()
  {
    using (var t = new TestApp())
    {
      var server = t.StartServer();
      t.Boot();
      // A 1280 by 320 PNG is written straight into the server root.
      File.WriteAllBytes(Path.Combine(server.Root, "big.png"), new Texture2D(1280, 320).EncodeToPNG());
      File.WriteAllBytes(Path.Combine(server.Root, "tone.wav"), Wav(2f));
      string text = server.BaseUrl + "/mobile/v1/about.html", png = server.BaseUrl + "/big.png", wav = server.BaseUrl + "/tone.wav";
      Assert.Null(Wait<string>(done => IOManager.Download(new[] { text, png, wav }, e => done(e))));

      Assert.Contains("<html", Wait<string>(done => IOManager.GetText(text, (d, u, e) => done(d))));
      Assert.Equal(File.ReadAllBytes(Path.Combine(server.Root, "big.png")), Wait<byte[]>(done => IOManager.GetBytes(png, (d, u, e) => done(d))));
      var texture = Wait<Texture2D>(done => IOManager.GetTexture(png, (d, u, e) => done(d)));
      // Scaling down to a width of 640 keeps the 4:1 ratio: 1280/320 becomes 640/160.
      Assert.Equal(new[] { 640, 160 }, new[] { texture.width, texture.height });
      // Compared to two decimal places, since a clip's length is derived from its sample count and
      // rate.
      Assert.Equal(2f, Wait<AudioClip>(done => IOManager.GetAudioClip(wav, (d, u, e) => done(d))).length, 2);
    }
  }

  static byte[] Wav(float seconds)
  {
    // Builds a mono, 8-bit PCM WAV at 8000 Hz whose data is all zero bytes. Two seconds gives
    // 16000 data bytes and a RIFF size of 36 + 16000 = 16036, counting what follows the size
    // field.
    int rate = 8000, data = (int)(rate * seconds);
    var s = new MemoryStream();
    var w = new BinaryWriter(s);
    // The fmt chunk is 16 bytes long, with format 1 (PCM) and 1 channel. The byte rate equals the
    // sample rate because each sample is one byte, and the block align is 1.
    w.Write("RIFF".ToCharArray()); w.Write(36 + data); w.Write("WAVEfmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1);
    w.Write(rate); w.Write(rate); w.Write((short)1); w.Write((short)8); w.Write("data".ToCharArray()); w.Write(data); w.Write(new byte[data]);
    return s.ToArray();
  }

  [Fact]
  public void FirstRunFetchesTheMatchingDevicesBundlesDecompressesThemAndLoadsTheMainAsset()
  {
    using (var t = new TestApp())
    {
      var server = t.StartServer();
      byte[] bundle = new byte[50000];
      // A fixed seed makes the bundle bytes the same on every run. The server holds them
      // LZMA-compressed.
      new System.Random(1).NextBytes(bundle);
      File.WriteAllBytes(Path.Combine(server.Root, "a.unity3d"), TestApp.Lzma(bundle));
      string url = server.BaseUrl + "/a.unity3d";
      string config = Path.Combine(Application.streamingAssetsPath, "appconfig.json");
      // Patterns and URL lists pair by index. The first pattern matches no device, so its list
      // with b is never used; the catch-all pattern selects the list with a.
      File.WriteAllText(config, File.ReadAllText(config)
        .Replace("\"initialCacheDevicePatterns\": []", "\"initialCacheDevicePatterns\": [\"^NoSuchPhone$\", \".*\"]")
        .Replace("\"initialCacheDeviceURLs\": []", "\"initialCacheDeviceURLs\": [[\"" + server.BaseUrl + "/b.unity3d\"], [\"" + url + "\"]]"));
      t.Boot();
      // The cached file must equal the uncompressed bytes, which shows it was decompressed. The ??
      // "" covers the time before the URL is cached at all.
      Assert.True(EngineHost.RunUntil(() => File.Exists(IOManager.GetLocalPath(url) ?? "") && File.ReadAllBytes(IOManager.GetLocalPath(url)).SequenceEqual(bundle), 20f));
      Assert.Equal(0, Count(server, "GET", server.BaseUrl + "/b.unity3d"));
      var asset = Wait<UnityEngine.Object>(done => IOManager.GetAssetBundle(url, (d, u, e) => done(d), false));
      Assert.NotNull(asset);
    }
  }

  [Fact]
  public void TargetsCardsAndScreenshotsComeFromTheServer()
  {
    using (var t = new TestApp())
    {
      var server = t.StartServer();
      t.Boot();
      // The same target is reached by ID, by lookup from its ID, and by the full server URL.
      Assert.Equal("1", Wait<Target>(done => IOManager.DownloadTarget("1", (d, u, e) => done(d))).TargetID);
      Assert.Equal("1", Wait<Target>(done => IOManager.GetTargetFromID("1", (d, u, e) => done(d))).TargetID);
      Assert.Equal("1", Wait<Target>(done => IOManager.GetTarget(server.BaseUrl + "/mobile/v1/target/vws_target/1/android?mobile_app_id=1", (d, u, e) => done(d))).TargetID);
      Assert.Equal("Welcome", Wait<UI.Cards.CardBase>(done => IOManager.DownloadCard(1, (d, u, e) => done(d))).Title);
      Assert.True(Wait<UI.Cards.CardBase[]>(done => IOManager.GetCardStream((d, u, e) => done(d), 20)).Length >= 2);

      // The three callback values are packed into an array, so a null third entry means the upload
      // reported no error.
      var shot = Wait<string[]>(done => IOManager.UploadScreenshot((share, image, error) => done(new[] { share, image, error }), "1", "2", "3"));
      Assert.Null(shot[2]);
      // The returned image URL must serve the same bytes as the local temp.png.
      Assert.Equal(File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "temp.png")), new WebClient().DownloadData(shot[1]));
      Assert.Contains("screenshots/", shot[0]);
      string temp = Path.Combine(Application.persistentDataPath, "temp.png");
      // Opening temp.png with FileShare.None stops the upload from reading it, so its callback
      // must report "ERROR".
      using (File.Open(temp, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
        Assert.Equal("ERROR", Wait<string>(done => IOManager.UploadScreenShotAtPath((s, i, e) => done(e), temp)));
      // With the server stopped, an upload of a readable file must also report "ERROR".
      server.Stop();
      Assert.Equal("ERROR", Wait<string>(done => IOManager.UploadScreenShotAtPath((s, i, e) => done(e), Path.Combine(Application.persistentDataPath, "temp.png"))));
    }
    using (var t = new TestApp())
    {
      var server = t.StartServer();
      string config = Path.Combine(Application.streamingAssetsPath, "appconfig.json");
      // With postTargetRequests switched on, a target is expected to be fetched by POST to the
      // target endpoint.
      File.WriteAllText(config, File.ReadAllText(config).Replace("\"postTargetRequests\": false", "\"postTargetRequests\": true"));
      t.Boot();
      Assert.Equal("1", Wait<Target>(done => IOManager.DownloadTarget("1", (d, u, e) => done(d))).TargetID);
      Assert.Contains("POST " + server.BaseUrl + "/mobile/v1/target", server.Requests);
    }
  }

  sealed class Responder : IConnectivityResponder
  {
    public readonly List<ConnectivityStatus> Heard = new List<ConnectivityStatus>();
    /// <summary>
    /// Records each status in the order it arrives.
    /// </summary>
    public void GotConnectionResponse(ConnectivityStatus status) { Heard.Add(status); }
  }

  [Fact]
  public void LocalFilesKeysAndConnectivity()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      string config = Path.Combine(Application.streamingAssetsPath, "appconfig.json");
      // A 100 ms check interval lets the reachability changes below be noticed within the waits.
      File.WriteAllText(config, File.ReadAllText(config).Replace("\"checkConnectivityInterval\": 5000", "\"checkConnectivityInterval\": 100"));
      t.Boot();
      string[] loaded = Wait<string[]>(done => IOManager.LocalLoad(Path.Combine(Utilities.DeviceData.StreamingAssetsPath, "localText.json"), (p, e) => done(new[] { p, e })));
      Assert.Equal("file://" + Path.Combine(Application.temporaryCachePath, "localText.json"), loaded[0]);
      Assert.Equal(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "localText.json")), File.ReadAllText(loaded[0].Substring(7)));

      var cards = Wait<UI.Cards.CardBase[]>(done => IOManager.GetCardStream((d, u, e) => done(d), 20)).ToList();
      IOManager.WriteToKey("favorites", cards);
      var read = IOManager.ReadFromKey<List<UI.Cards.CardBase>>("favorites");
      // Comparing type name plus title checks that the concrete card subclasses survive the write
      // and read.
      Assert.Equal(cards.Select(c => c.GetType().Name + c.Title), read.Select(c => c.GetType().Name + c.Title));

      var responder = new Responder();
      IOManager.RegisterConnectivityResponder(responder);
      Assert.True(IOManager.IsConnected());
      var silent = new TcpListener(IPAddress.Loopback, 0);
      silent.Start();
      string cancelled = null;
      // A download that hangs on the silent listener is in flight when reachability is lost. It
      // must be cancelled while the responder hears NotReachable.
      IOManager.Download("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/never", e => cancelled = e);
      EngineHost.RunFor(0.3f);
      Application.internetReachability = NetworkReachability.NotReachable;
      Assert.True(EngineHost.RunUntil(() => responder.Heard.Count == 1 && cancelled != null, 10f));
      silent.Stop();
      Assert.Equal("CANCELED", cancelled);
      Assert.Equal(ConnectivityStatus.NotReachable, responder.Heard[0]);
      Assert.False(IOManager.IsConnected());
      Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
      // Restoring reachability must produce a second notice and IsConnected true again.
      Assert.True(EngineHost.RunUntil(() => responder.Heard.Count == 2, 10f));
      Assert.True(IOManager.IsConnected());
    }
  }

  [Fact]
  public void TlsAcceptsAChainToABundledRootForItsHostAndRejectsOtherNamesAndRoots()
  {
    using (var t = new TestApp())
    {
      using (var root = Authority("Test Root"))
      using (var other = Authority("Other Root"))
      {
        // Only the first root is bundled; the second authority stays unknown to the validator.
        File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "roots.pem"), root.ExportCertificatePem());
        var validator = new MonoCertificateValidator();
        validator.InitializeCertificates("roots.pem", "Trusted.pem");
        // An empty chain is passed together with RemoteCertificateChainErrors, so the result rests
        // on the validator's own check against the bundled roots. The host comes from the
        // request's URI.
        Func<X509Certificate2, string, bool> valid = (cert, host) =>
          validator.ValidateServerCertificate(WebRequest.Create("https://" + host + "/"), cert, new X509Chain(), SslPolicyErrors.RemoteCertificateChainErrors);
        Assert.True(valid(Leaf(root, "content.test"), "content.test"));
        Assert.False(valid(Leaf(root, "content.test"), "evil.test"));
        Assert.False(valid(Leaf(other, "content.test"), "content.test"));
        var wildcard = Leaf(root, "*.content.test");
        // A wildcard covers exactly one extra label, so it matches a.content.test but not the bare
        // content.test.
        Assert.True(valid(wildcard, "a.content.test"));
        Assert.False(valid(wildcard, "content.test"));
        Assert.False(valid(Leaf(root, "*.content.test"), "content.test"));
      }
    }
  }

  [Fact]
  public void TheCacheKeepsAFlagOverARestartAndACheckThatCannotReachTheServerKeepsTheCachedPath()
  {
    using (var t = new TestApp())
    {
      var server = t.StartServer();
      t.Boot();
      string dir = t.Dir("files"), manifest = Path.Combine(t.Dir("manifest"), "manifest.json"), url = server.BaseUrl + "/a.txt", file = Path.Combine(dir, "a.txt");
      var cache = new FileCacheManager(dir, manifest, new SerializationHandler());
      cache.Load();
      File.WriteAllText(file, "a");
      cache.AddFile(url, new CacheData("e", 1, DateTime.UtcNow, DateTime.UtcNow, file));
      cache.SetCacheFlag(url, "DECOMPRESSED", "True");
      // A new manager loading the same manifest shows that the flag was persisted, not just held
      // in memory.
      cache = new FileCacheManager(dir, manifest, new SerializationHandler());
      cache.Load();
      Assert.Equal("True", cache.GetCacheFlag(url, "DECOMPRESSED"));
      // With the server stopped, the check cannot revalidate, yet it must still report the file as
      // cached and return its path.
      server.Stop();
      Assert.Equal(file, Wait<string>(done => cache.CheckCache(url, (inCache, path) => done(inCache ? path : null))));
    }
  }

  [Fact]
  public void ProgressNeedsNoListenerAndCountsAFileOnceWhenItsSizeArrivesAfterItsFirstBytes()
  {
    using (var t = new TestApp())
    {
      var server = t.StartServer();
      t.Boot();
      string folder = t.Dir("direct");
      // A downloader with no progress listener attached must still finish a download without
      // error.
      Assert.Null(Wait<string>(done => new FileDownloader(10000, 100).CreateDownload(server.BaseUrl + "/mobile/v1/about.html", Path.Combine(folder, "about.html"),
        (u, d, e) => done(e), CoreWebClient.HTTPMethod.NONE, null)));

      var downloader = new FileDownloader(10000, 100);
      float percent = 0;
      downloader.DownloadProgressChanged += p => percent = p;
      var headSent = new ManualResetEventSlim();
      var clients = new List<TcpClient>();
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      // Each accepted client is served by Half on its own background thread. Stopping the listener
      // makes AcceptTcpClient throw a SocketException, which ends the loop.
      new Thread(() =>
      {
        try { for (;;) { var c = listener.AcceptTcpClient(); lock (clients) clients.Add(c); new Thread(() => Half(c, () => percent > 0, headSent)) { IsBackground = true }.Start(); } }
        catch (SocketException) { }
      }) { IsBackground = true }.Start();
      string failed = null;
      downloader.CreateDownload("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/half", Path.Combine(folder, "half"), (u, d, e) => failed = e, CoreWebClient.HTTPMethod.NONE, null);
      // Half answers the HEAD only once progress is above zero. That means the file's size arrives
      // after the GET's first bytes were already counted.
      Assert.True(EngineHost.RunUntil(() => headSent.IsSet, 20f));
      EngineHost.RunFor(1f);
      // 500 of the 1000 announced bytes gives 0.5, which requires those bytes to be counted once.
      Assert.Equal(0.5f, percent);
      listener.Stop();
      // Closing the sockets makes the hanging GET fail, so its callback fires.
      lock (clients) clients.ForEach(c => c.Close());
      Assert.True(EngineHost.RunUntil(() => failed != null, 20f)); // its thread is done before the app goes
    }
  }

  /// <summary>Answers a GET with 500 of its 1000 bytes and then stays silent; a HEAD only once counted() holds.</summary>
  static void Half(TcpClient client, Func<bool> counted, ManualResetEventSlim headSent)
  {
    try
    {
      var stream = client.GetStream();
      var reader = new StreamReader(stream);
      // Reads the request line, then skips the headers up to the blank line before replying.
      bool head = (reader.ReadLine() ?? "").StartsWith("HEAD");
      while (!string.IsNullOrEmpty(reader.ReadLine())) { }
      // A HEAD is held for up to 20 seconds until counted() holds. Both methods get the same
      // header announcing 1000 bytes.
      if (head) SpinWait.SpinUntil(counted, 20000);
      var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 1000\r\n\r\n");
      stream.Write(answer, 0, answer.Length);
      // A GET receives 500 zero bytes and then nothing more, leaving the download stuck mid-body.
      if (head) headSent.Set(); else stream.Write(new byte[500], 0, 500);
    }
    catch (Exception) { } // closed at the test's end
  }

  class Counting : BehaviorBase
  {
    /// <summary>
    /// Records each lifecycle hook in call order, so tests can check both sequence and absence.
    /// </summary>
    public readonly List<string> Calls = new List<string>();
    public override void UpdateBehavior() { Calls.Add("update"); }
    public override void LateUpdateBehavior() { Calls.Add("late"); }
    public override void ResetBehavior() { Calls.Add("reset"); }
    protected override void ActivateBehavior() { Calls.Add("activate"); }
    protected override void DeactivateBehavior() { Calls.Add("deactivate"); }
  }

  /// <summary>
  /// An empty subclass, enough to be held and released as the exclusive trigger.
  /// </summary>
  class Trigger : TriggerBase { }

  /// <summary>
  /// Records 1 at once, 2 after one frame, and 3 after a further 0.1 seconds, so all three only
  /// appear if the scheduler keeps running the coroutine.
  /// </summary>
  static IEnumerator Steps(List<int> steps) { steps.Add(1); yield return null; steps.Add(2); yield return new WaitForSeconds(0.1f); steps.Add(3); }

  [Fact]
  public void BehavioursRunEachFrameResetUnderTheirRootHoldOneExclusiveTriggerCoroutinesAndStatesRestore()
  {
    using (var t = new TestApp())
    {
      new GameObject("controller").AddComponent<BehaviorController>();
      var root = new GameObject("root");
      var child = new GameObject("child");
      child.transform.parent = root.transform;
      var inside = child.AddComponent<Counting>();
      var outside = new GameObject("other").AddComponent<Counting>();
      EngineHost.RunFrame(); EngineHost.RunFrame();
      // After two frames, the first calls must be activation, then update, then late update.
      Assert.Equal(new[] { "activate", "update", "late" }, inside.Calls.Take(3));
      // Resetting a root reaches behaviours on its children but not those elsewhere in the scene.
      BehaviorController.ResetChildren(root);
      Assert.Contains("reset", inside.Calls);
      Assert.DoesNotContain("reset", outside.Calls);
      BehaviorController.Alive = false;
      int count = inside.Calls.Count;
      EngineHost.RunFrame();
      // Skip(count - 1) starts at the last call recorded before the frame. The assertion therefore
      // needs that call to be "deactivate" and the frame to add nothing.
      Assert.Equal(new[] { "deactivate" }, inside.Calls.Skip(count - 1));

      Trigger first = root.AddComponent<Trigger>(), second = child.AddComponent<Trigger>();
      Assert.True(BehaviorController.SetExclusiveTrigger(first));
      // While the first trigger holds exclusivity, the second is refused. A release by the
      // non-holder leaves the first in place.
      Assert.False(BehaviorController.SetExclusiveTrigger(second));
      BehaviorController.ReleaseExclusiveTrigger(second);
      Assert.Same(first, BehaviorController.GetExclusiveTrigger());
      BehaviorController.ReleaseExclusiveTrigger(first);
      Assert.True(BehaviorController.SetExclusiveTrigger(second));

      // The scheduler is dead once an app has quit in this process: it is brought back as a fresh process has it.
      var scheduler = Type.GetType("Scheduler, Assembly-CSharp");
      scheduler.GetField("killed", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);
      scheduler.GetField("instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
      var steps = new List<int>();
      // StartCoroutine is called as a static method through reflection, and must return a non-null
      // handle.
      Assert.NotNull(scheduler.GetMethod("StartCoroutine").Invoke(null, new object[] { Steps(steps) }));
      Assert.True(EngineHost.RunUntil(() => steps.Count == 3, 2f));

      var state = new GameObjectState(child);
      child.transform.localPosition = new Vector3(1, 2, 3);
      child.transform.parent = null;
      // Restore puts back the snapshot's local position and parent.
      state.Restore();
      Assert.Equal(Vector3.zero, child.transform.localPosition);
      Assert.Same(root.transform, child.transform.parent);

      var animation = child.AddComponent<Animation>();
      var clip = new AnimationClip { name = "spin" };
      // The clip moves x over two seconds. It plays for half a second, so the stored time sits
      // mid-clip.
      clip.SetCurve("", typeof(Transform), "localPosition.x", AnimationCurve.EaseInOut(0f, 0f, 2f, 1f));
      animation.AddClip(clip, "spin");
      animation.Play("spin");
      EngineHost.RunFor(0.5f);
      var audio = child.AddComponent<AudioSource>();
      audio.clip = AudioClipFromWav();
      audio.Play();
      var animationState = new AnimationComponentState(animation);
      var audioState = new AudioSourceComponentState(audio);
      animationState.Store();
      audioState.Store();
      float time = animation["spin"].normalizedTime;
      // Store pauses both components: the animation speed drops to 0 and the audio stops.
      Assert.Equal(0f, animation["spin"].speed);
      Assert.False(audio.isPlaying);
      // Disabling the state checks that Restore re-enables and replays the clip at its stored
      // time.
      animation["spin"].enabled = false;
      animationState.Restore();
      audioState.Restore();
      Assert.True(animation.IsPlaying("spin"));
      Assert.Equal(1f, animation["spin"].speed);
      Assert.Equal(time, animation["spin"].normalizedTime);
      Assert.True(audio.isPlaying);
    }
  }

  static AudioClip AudioClipFromWav()
  {
    string file = Path.Combine(Application.persistentDataPath, "tone.wav");
    File.WriteAllBytes(file, Wav(2f));
    var www = new WWW("file://" + file);
    EngineHost.RunUntil(() => www.isDone, 20f);
    return www.audioClip;
  }

  static X509Certificate2 Authority(string name)
  {
    var request = new CertificateRequest("CN=" + name, RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    // The basic constraints extension marks the certificate as an authority with no path-length
    // limit, and is flagged critical.
    request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
    // The validity starts a day back, so a certificate created now is already valid.
    return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
  }

  static X509Certificate2 Leaf(X509Certificate2 issuer, string host)
  {
    // The host is placed both in the subject name and as a DNS subject alternative name.
    var request = new CertificateRequest("CN=" + host, RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    var san = new SubjectAlternativeNameBuilder();
    san.AddDnsName(host);
    request.CertificateExtensions.Add(san.Build());
    // The leaf's validity must lie within its issuer's, or Create throws; 10 days fits inside the
    // authority's 30. A random 16-byte serial comes from a new Guid.
    return request.Create(issuer, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(10), Guid.NewGuid().ToByteArray());
  }
}
