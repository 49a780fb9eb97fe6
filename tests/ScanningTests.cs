/*
 * Tests of scanning in the booted app: image-target data sets, shipped and preloaded data sets, QR
 * decoding, cloud recognition, the target manager's limits, the AR manager's state changes, touch
 * focus, camera copying and scanner data equality. Most tests start the content server first,
 * since the helpers write files under Server.Root and URLs from Server.BaseUrl. They then rewrite
 * the appconfig scanners before Boot, switch the app to AR and drive the engine with
 * EngineHost.RunUntil, RunFrame and RunFor. Tracker statuses are pushed by hand through
 * OnTrackerUpdate, and results are read back through Trackable, TargetOf and the static
 * TargetManager events.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using ZXing;
using ZXing.Common;

public class ScanningTests
{
  /// <summary>A gray camera frame showing a QR code of the text.</summary>
  static Image QRFrame(string text)
  {
    // Encodes the text into a 200 by 200 QR BitMatrix, in which a set bit is a dark module.
    var writer = new BarcodeWriterGeneric { Format = BarcodeFormat.QR_CODE, Options = new EncodingOptions { Width = 200, Height = 200 } };
    BitMatrix m = writer.Encode(text);
    // The buffer is row-major, one byte per pixel: index y * Width + x, with a set bit giving 0
    // (black) and a clear one 255 (white).
    var pixels = new byte[m.Width * m.Height];
    for (int y = 0; y < m.Height; y++)
      for (int x = 0; x < m.Width; x++)
        pixels[y * m.Width + x] = m[x, y] ? (byte)0 : (byte)255;
    return new Image(Image.PIXEL_FORMAT.GRAYSCALE, m.Width, m.Height, pixels);
  }

  /// <summary>
  /// Counts exact matches only, so a test can tell "opened at all" (&gt; 0) from "opened exactly
  /// once" (== 1). The list is locked while it is read.
  /// </summary>
  static int Opened(string url) { lock (Application.openedURLs) return Application.openedURLs.Count(u => u == url); }

  /// <summary>Replaces the scanners of the StreamingAssets appconfig copy (before Boot).</summary>
  static void SetScanners(string scannersJson, string targetManagerJson = null)
  {
    // Edits the StreamingAssets copy that TestApp refills for each test, so it only has an effect
    // if called before Boot reads the config.
    string path = Path.Combine(Application.streamingAssetsPath, "appconfig.json");
    var config = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(path));
    // Takes the first managersData entry whose $type contains "ARData"; First throws if there is
    // none.
    var ar = config["managersData"].First(m => ((string)m["$type"]).Contains("ARData"));
    ar["scannersData"] = Newtonsoft.Json.Linq.JArray.Parse(scannersJson);
    // When targetManagerJson is null, the existing targetManager settings are left as they were.
    if (targetManagerJson != null) ar["targetManager"] = Newtonsoft.Json.Linq.JObject.Parse(targetManagerJson);
    File.WriteAllText(path, config.ToString());
  }

  /// <summary>A Target JSON whose chapter 0 redirects to the page.</summary>
  static string TargetJson(string id, string page, bool extendedTracking = false)
  {
    // Built by plain concatenation with no escaping, so id and page must not contain quotes.
    // bool.ToString gives "True", hence ToLower. With a null page, experienceKeys is empty and the
    // redirect is "".
    return "{ \"extendedTracking\": " + extendedTracking.ToString().ToLower() + ", \"projectID\": \"1\", \"targetID\": \"" + id + "\", \"contentID\": \"1\"," +
      " \"chapters\": [ { \"experienceKeys\": [" + (page == null ? "" : "\"page\"") + "], \"trackingLossAction\": \"Disable\" } ]," +
      " \"experiences\": { \"page\": { \"$type\": \"RedirectExperience, Assembly-CSharp\", \"id\": \"page\", \"redirect\": \"" + page + "\" } } }";
  }

  /// <summary>A Vuforia data set (xml + dat) with the named image targets and one Target JSON per target, on the server;
  /// the QCARData entry that names them.</summary>
  static string ImageTargets(TestApp t, bool pages, params string[] names)
  {
    // The folder and its URL name the same place: files written under Root/qcar are served at
    // BaseUrl/qcar/.
    string dir = Path.Combine(t.Server.Root, "qcar"), url = t.Server.BaseUrl + "/qcar/";
    Directory.CreateDirectory(dir);
    // One ImageTarget per name, each with size 1 1. Other tests rewrite this size attribute after
    // the call.
    File.WriteAllText(Path.Combine(dir, "Book.xml"), "<?xml version=\"1.0\"?><QCARConfig><Tracking>" +
      string.Concat(names.Select(n => "<ImageTarget name=\"" + n + "\" size=\"1 1\"/>")) + "</Tracking></QCARConfig>");
    File.WriteAllBytes(Path.Combine(dir, "Book.dat"), new byte[] { 1, 2, 3 });
    var paths = new Newtonsoft.Json.Linq.JObject();
    for (int i = 0; i < names.Length; i++)
    {
      // Each target gets its own JSON named after it, redirecting to BaseUrl/page/<name> when
      // pages is true and to nothing otherwise.
      File.WriteAllText(Path.Combine(dir, names[i] + ".json"), TargetJson(names[i], pages ? t.Server.BaseUrl + "/page/" + names[i] : null));
      // Keys are 1-based indexes as strings: names "Cover", "Back" give {"1":
      // ".../qcar/Cover.json", "2": ".../qcar/Back.json"}.
      paths[(i + 1).ToString()] = url + names[i] + ".json";
    }
    // JObject.ToString() yields the JSON text of the paths map, spliced in as the
    // targetDataPathsAndroid value.
    return "{ \"$type\": \"QCARData, Assembly-CSharp\", \"datPath\": \"" + url + "Book.dat\", \"xmlPath\": \"" + url + "Book.xml\", \"targetDataPathsAndroid\": " + paths + " }";
  }

  static TrackableBehaviour Trackable(string name)
  {
    // Looks up the behaviour by trackable name among those the state manager knows; null until the
    // data set has loaded.
    return TrackerManager.Instance.GetStateManager().GetTrackableBehaviours().FirstOrDefault(tb => tb.Trackable.Name == name);
  }

  static Target TargetOf(string name)
  {
    var handler = Trackable(name)?.GetComponent<CoreTrackableEventHandler>();
    // Reads the handler's non-public instance field "target" by reflection. The result is null
    // while the trackable or its handler does not exist yet, which the tests poll on.
    return handler == null ? null : (Target)typeof(CoreTrackableEventHandler).GetField("target", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(handler);
  }

  /// <summary>
  /// Back's JSON is overwritten with extendedTracking true and no page, so only Cover redirects.
  /// Cover's page leaves AR; Back then shows the tracking, extended-tracking and tracking sequence,
  /// and finally loses its place to Cover at the target limit.
  /// </summary>
  [Fact]
  public void AFoundImageTargetPresentsItsFirstChapterLostDeactivatesAndExtendedTrackingIsKept()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      SetScanners("[" + ImageTargets(t, true, "Cover", "Back") + "]");
      File.WriteAllText(Path.Combine(t.Server.Root, "qcar", "Back.json"), TargetJson("Back", null, true));
      var app = t.Boot();
      app.ChangeState(ApplicationManager.ApplicationState.AR);
      // Both targets must exist before any tracker update is sent, or TargetOf would return null.
      Assert.True(EngineHost.RunUntil(() => TargetOf("Cover") != null && TargetOf("Back") != null, 20f), "one target per trackable");
      EngineHost.RunFrame();
      Assert.True(Trackable("Cover").OnTrackerUpdate(TrackableBehaviour.Status.TRACKED));
      Assert.Equal(TrackingStatus.Tracking, TargetOf("Cover").CurrentTrackingStatus);
      // The redirect of chapter 0 shows up as Cover's page URL in Application.openedURLs.
      Assert.True(EngineHost.RunUntil(() => Opened(t.Server.BaseUrl + "/page/Cover") > 0, 20f), "chapter 0 presented");
      // The page leaves AR: the tracker stops and the target is lost.
      Assert.Equal(TrackingStatus.Untracked, TargetOf("Cover").CurrentTrackingStatus);
      EngineHost.Pause(false);
      Assert.True(Trackable("Back").OnTrackerUpdate(TrackableBehaviour.Status.TRACKED));
      // Because Back's JSON sets extendedTracking, NOT_FOUND leaves it in ExtendedTracking rather
      // than Untracked.
      Trackable("Back").OnTrackerUpdate(TrackableBehaviour.Status.NOT_FOUND);
      Assert.Equal(TrackingStatus.ExtendedTracking, TargetOf("Back").CurrentTrackingStatus);
      Trackable("Back").OnTrackerUpdate(TrackableBehaviour.Status.TRACKED);
      Assert.Equal(TrackingStatus.Tracking, TargetOf("Back").CurrentTrackingStatus);
      // At the limit (1), a new target takes the place of the extended-tracking one.
      Trackable("Back").OnTrackerUpdate(TrackableBehaviour.Status.NOT_FOUND);
      Trackable("Cover").OnTrackerUpdate(TrackableBehaviour.Status.TRACKED);
      // Trace: Back in ExtendedTracking, then Cover TRACKED gives Cover Tracking and Back
      // Unloaded.
      Assert.Equal(new[] { TrackingStatus.Tracking, TrackingStatus.Unloaded }, new[] { "Cover", "Back" }.Select(n => TargetOf(n).CurrentTrackingStatus));
    }
  }

  /// <summary>
  /// The xml path is replaced by "#QCAR/Book" and the xml and dat files are copied into
  /// StreamingAssets/QCAR. The target must still be made from that path, while datPath keeps its
  /// server URL.
  /// </summary>
  [Fact]
  public void ADataSetShippedWithTheAppLoadsFromQCAR()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      string data = ImageTargets(t, false, "Shipped");
      Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "QCAR"));
      foreach (string ext in new[] { ".xml", ".dat" })
        File.Copy(Path.Combine(t.Server.Root, "qcar", "Book" + ext), Path.Combine(Application.streamingAssetsPath, "QCAR", "Book" + ext));
      // The Replace matches the exact xml URL that ImageTargets wrote, so only xmlPath changes.
      SetScanners("[" + data.Replace(t.Server.BaseUrl + "/qcar/Book.xml", "#QCAR/Book") + "]");
      t.Boot();
      Assert.True(EngineHost.RunUntil(() => TargetOf("Shipped") != null, 20f), "target made");
    }
  }

  /// <summary>
  /// With preload set, chapter 0 must be fetched while the app is still in Menu, before any
  /// tracking. The video plane must span the data set's 4 by 3 size rather than 1 by 1.
  /// </summary>
  [Fact]
  public void APreloadedImageTargetFetchesItsChaptersWhenTheDataSetLoadsAndLaysItsVideoOverItsDataSetSize()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      // Inserts a preload flag ahead of the datPath key, giving "preload": true, "datPath": ... in
      // the scanner entry.
      string data = ImageTargets(t, false, "Poster").Replace("\"datPath\"", "\"preload\": true, \"datPath\"");
      string dir = Path.Combine(t.Server.Root, "qcar");
      // Rewrites the size ImageTargets wrote for every target; here the only target is Poster.
      File.WriteAllText(Path.Combine(dir, "Book.xml"), File.ReadAllText(Path.Combine(dir, "Book.xml")).Replace("size=\"1 1\"", "size=\"4 3\""));
      File.WriteAllBytes(Path.Combine(dir, "v.mp4"), new byte[64]);
      // Written with single quotes and turned into double quotes afterwards; this works only
      // because no value contains an apostrophe.
      File.WriteAllText(Path.Combine(dir, "Poster.json"), ("{'targetID':'Poster','chapters':[{'experienceKeys':['v']}],'experiences':{'v':" +
        "{'$type':'Targets.Chapters.Experiences.VideoExperience, Assembly-CSharp','url':'" + t.Server.BaseUrl + "/qcar/v.mp4','startOptions':{'option':'TapToPlay'}}}}").Replace("'", "\""));
      SetScanners("[" + data + "]");
      var app = t.Boot();
      // Waits in Menu state; ChangeState to AR comes only after the chapter is ready.
      Assert.True(EngineHost.RunUntil(() => TargetOf("Poster") != null && TargetOf("Poster").IsChapterReady(0), 20f), "chapter 0 fetched before the poster is seen");
      app.ChangeState(ApplicationManager.ApplicationState.AR);
      Assert.True(Trackable("Poster").OnTrackerUpdate(TrackableBehaviour.Status.TRACKED));
      var video = TargetOf("Poster").Experiences["v"];
      MeshFilter plane = null;
      // The lambda assigns plane as a side effect, so after RunUntil succeeds it holds the found
      // MeshFilter; transitionGameObject may be null until the video is shown.
      Assert.True(EngineHost.RunUntil(() => (plane = video.transitionGameObject?.GetComponentInChildren<MeshFilter>()) != null, 20f), "video shown");
      Vector3[] corners = plane.mesh.vertices;
      // Width and height are the spans of the vertex bounding box: corners from x -2 to 2 and y
      // -1.5 to 1.5 give 4 and 3.
      Assert.Equal(new[] { 4f, 3f }, new[] { corners.Max(c => c.x) - corners.Min(c => c.x), corners.Max(c => c.y) - corners.Min(c => c.y) });
    }
  }

  /// <summary>
  /// The QR frame is set before entering AR. The URL must open within 20 seconds, and three more
  /// seconds with the same frame in view must not open it a second time.
  /// </summary>
  [Fact]
  public void AQRCodeInViewIsDecodedAndItsURLOpenedOnce()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      var app = t.Boot();
      string url = t.Server.BaseUrl + "/mobile/v1/about.html";
      CameraDevice.Instance.CameraImage = QRFrame(url);
      app.ChangeState(ApplicationManager.ApplicationState.AR);
      Assert.True(EngineHost.RunUntil(() => Opened(url) > 0, 20f), "QR URL opened");
      EngineHost.RunFor(3f);
      Assert.Equal(1, Opened(url));
    }
  }

  /// <summary>
  /// A cloud scanner entry with an error timeout of 5 seconds. Tests add it to the scanners array
  /// beside or instead of image data sets.
  /// </summary>
  const string CloudScanner = "{ \"$type\": \"VWSData, Assembly-CSharp\", \"accessKey\": \"access\", \"secretKey\": \"secret\", \"errorTimeoutSeconds\": 5 }";

  /// <summary>A poster the cloud knows (its reference image, its Target JSON on the server), with the query URL pointed
  /// at the server; the camera frame that shows it.</summary>
  static Image CloudPoster(TestApp t)
  {
    // A QR image of arbitrary text, used only as a recognisable picture; its contents are never
    // decoded here.
    Image frame = QRFrame("a poster");
    // The reference as the poster looks: a PNG's rows run from the top, as the camera's do.
    Directory.CreateDirectory(Path.Combine(t.Server.Root, "vws", "targets"));
    // Stores the frame's own pixels as a one-channel PNG of BufferWidth by BufferHeight, so the
    // reference matches the camera frame exactly.
    using (var png = File.Create(Path.Combine(t.Server.Root, "vws", "targets", "poster.png")))
      new StbImageWriteSharp.ImageWriter().WritePng(frame.Pixels, frame.BufferWidth, frame.BufferHeight, StbImageWriteSharp.ColorComponents.Grey, png);
    // The Target JSON sits where the app looks for a cloud target's data:
    // mobile/v1/target/vws_target/<id>/android.
    string targetDir = Path.Combine(t.Server.Root, "mobile", "v1", "target", "vws_target", "poster");
    Directory.CreateDirectory(targetDir);
    File.WriteAllText(Path.Combine(targetDir, "android"), TargetJson("poster", null));
    // Points the cloud query at the server through PlayerPrefs. This must happen before Boot,
    // since the callers boot afterwards.
    PlayerPrefs.SetString("VWSQueryURL", t.Server.BaseUrl + "/v1/query");
    return frame;
  }

  [Fact]
  public void ACloudRecognisedTargetIsFetchedFromTheServerAndActivated()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      SetScanners("[" + CloudScanner + "]");
      Image frame = CloudPoster(t);
      IARTarget found = null;
      System.Action<IARTarget> onFound = x => found = x;
      // A static event; the finally removes the handler so it does not outlive this test's app.
      SelvoZa.ORE.Modules.Targets.TargetManager.TrackingFoundEvent += onFound;
      try
      {
        var app = t.Boot();
        app.ChangeState(ApplicationManager.ApplicationState.AR);
        // The frame is set only after the switch to AR.
        CameraDevice.Instance.CameraImage = frame;
        Assert.True(EngineHost.RunUntil(() => found != null, 20f), "cloud target found");
        Assert.Equal("poster", ((Target)found).TargetID);
        Assert.Equal(TrackingStatus.Tracking, found.CurrentTrackingStatus);
        // A different picture in view loses the poster, which must then report Untracked.
        CameraDevice.Instance.CameraImage = QRFrame("something else");
        Assert.True(EngineHost.RunUntil(() => found.CurrentTrackingStatus == TrackingStatus.Untracked, 20f), "lost when out of view");
      }
      finally { SelvoZa.ORE.Modules.Targets.TargetManager.TrackingFoundEvent -= onFound; }
    }
  }

  [Fact]
  public void ACloudTargetPassedOverWhileAnImageTargetTracksIsMadeOnceTheImageTargetIsLost()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      // The only targetManager setting this test depends on is maximumTrackingScanners 1: while
      // the image scanner tracks, the cloud scanner must not produce a target.
      SetScanners("[" + ImageTargets(t, false, "Cover") + "," + CloudScanner + "]", "{ \"maximumTargets\": -1, \"maximumTrackingScanners\": 1, \"targetCache\": -1 }");
      Image frame = CloudPoster(t);
      string json = Path.Combine(t.Server.Root, "mobile", "v1", "target", "vws_target", "poster", "android");
      // The target's JSON is moved aside, so once Cover is lost the server still has nothing for
      // the poster. The test checks that no target appears until the file is back.
      File.Move(json, json + ".later");
      var found = new System.Collections.Generic.List<string>();
      // This handler is not removed here; TestApp resets the static event when the test ends.
      SelvoZa.ORE.Modules.Targets.TargetManager.TrackingFoundEvent += x => found.Add(((Target)x).TargetID);
      var app = t.Boot();
      app.ChangeState(ApplicationManager.ApplicationState.AR);
      Assert.True(EngineHost.RunUntil(() => TargetOf("Cover") != null, 20f), "image target made");
      EngineHost.RunFrame();
      Assert.True(Trackable("Cover").OnTrackerUpdate(TrackableBehaviour.Status.TRACKED));
      CameraDevice.Instance.CameraImage = frame;
      // Three seconds with the poster in view while Cover tracks must add nothing to found.
      EngineHost.RunFor(3f);
      Assert.Equal(new[] { "Cover" }, found);
      Trackable("Cover").OnTrackerUpdate(TrackableBehaviour.Status.NOT_FOUND);
      EngineHost.RunFor(3f);
      Assert.Equal(new[] { "Cover" }, found); // the server has no target for it yet
      File.Move(json + ".later", json);
      // The poster was never taken off the camera, so with the JSON restored it must become a
      // target without being shown again.
      Assert.True(EngineHost.RunUntil(() => found.Contains("poster"), 20f), "the poster still in view becomes a target");
    }
  }

  [Fact]
  public void TheTargetManagerLimitsTrackingTargetsDisposesTheOldestInactiveAndTracksOnlyInAR()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      // With maximumTargets 1 only one target tracks at a time, and with targetCache 2 a third
      // loaded target disposes the oldest inactive one.
      SetScanners("[" + ImageTargets(t, false, "A", "B", "C") + "]", "{ \"maximumTargets\": 1, \"maximumTrackingScanners\": 1, \"targetCache\": 2 }");
      var events = new System.Collections.Generic.List<string>();
      System.Action<IARTarget> onFound = x => events.Add("found " + ((Target)x).TargetID), onLost = x => events.Add("lost " + ((Target)x).TargetID);
      SelvoZa.ORE.Modules.Targets.TargetManager.TrackingFoundEvent += onFound;
      SelvoZa.ORE.Modules.Targets.TargetManager.TrackingLostEvent += onLost;
      try
      {
        var app = t.Boot();
        Assert.True(EngineHost.RunUntil(() => new[] { "A", "B", "C" }.All(n => TargetOf(n) != null), 20f), "targets made");
        EngineHost.RunFrame();
        Trackable("A").OnTrackerUpdate(TrackableBehaviour.Status.TRACKED);
        // Before the app is in AR, a TRACKED update leaves the target Unloaded.
        Assert.Equal(TrackingStatus.Unloaded, TargetOf("A").CurrentTrackingStatus);
        Trackable("A").OnTrackerUpdate(TrackableBehaviour.Status.NOT_FOUND);
        app.ChangeState(ApplicationManager.ApplicationState.AR);
        Trackable("A").OnTrackerUpdate(TrackableBehaviour.Status.TRACKED);
        Assert.Equal("A", SelvoZa.ORE.Modules.Targets.TargetManager.AllActiveTargetTransforms().Single().Key);
        // The active transform map holds A alone, keyed by target id, and its value is the
        // trackable's own transform.
        Assert.Same(Trackable("A").transform, SelvoZa.ORE.Modules.Targets.TargetManager.AllActiveTargetTransforms()["A"]);
        Trackable("B").OnTrackerUpdate(TrackableBehaviour.Status.TRACKED);
        // With A still tracking and the limit at 1, B stays Unloaded.
        Assert.Equal(TrackingStatus.Unloaded, TargetOf("B").CurrentTrackingStatus);
        Trackable("B").OnTrackerUpdate(TrackableBehaviour.Status.NOT_FOUND);
        Trackable("A").OnTrackerUpdate(TrackableBehaviour.Status.NOT_FOUND);
        Trackable("B").OnTrackerUpdate(TrackableBehaviour.Status.TRACKED);
        Trackable("B").OnTrackerUpdate(TrackableBehaviour.Status.NOT_FOUND);
        Trackable("C").OnTrackerUpdate(TrackableBehaviour.Status.TRACKED);
        // Trace: A and B both became Untracked, then C was tracked. That makes three targets
        // against a cache of 2, so A, the older inactive one, is Unloaded; B stays Untracked and C
        // is Tracking.
        Assert.Equal(new[] { TrackingStatus.Unloaded, TrackingStatus.Untracked, TrackingStatus.Tracking }, new[] { "A", "B", "C" }.Select(n => TargetOf(n).CurrentTrackingStatus));
        // B's first TRACKED, made while A tracked, raised no event; each tracked-then-lost pair
        // raises found then lost.
        Assert.Equal(new[] { "found A", "lost A", "found B", "lost B", "found C" }, events);
        // The handler reports its status as a string.
        Assert.Equal("Tracking", Trackable("C").GetComponent<CoreTrackableEventHandler>().GetTrackingStatus());
      }
      finally
      {
        SelvoZa.ORE.Modules.Targets.TargetManager.TrackingFoundEvent -= onFound;
        SelvoZa.ORE.Modules.Targets.TargetManager.TrackingLostEvent -= onLost;
      }
    }
  }

  /// <summary>
  /// The AR manager and the QR scanner must be Inactive in Menu and Active in AR, with the cameras
  /// set to match. ReInit must destroy both.
  /// </summary>
  [Fact]
  public void TheARManagerFollowsTheAppStateWithItsScannersAndIsDestroyedOnReInit()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      var app = t.Boot();
      var ar = app.GetComponent<SelvoZa.ORE.Modules.CalleNo.Scanners.ARManager>();
      var qr = app.GetComponent<QRScanner>();
      Assert.Equal(new[] { ObjectStatus.Inactive, ObjectStatus.Inactive }, new[] { ar.Status, qr.Status });
      app.ChangeState(ApplicationManager.ApplicationState.AR);
      Assert.Equal(new[] { ObjectStatus.Active, ObjectStatus.Active }, new[] { ar.Status, qr.Status });
      Assert.True(ApplicationManager.ObjectCamera.enabled);
      // A mask with only the BackgroundCamera layer's bit set.
      Assert.Equal(1 << LayerMask.NameToLayer("BackgroundCamera"), ApplicationManager.BackgroundCamera.cullingMask);
      app.ChangeState(ApplicationManager.ApplicationState.Menu);
      Assert.Equal(new[] { ObjectStatus.Inactive, ObjectStatus.Inactive }, new[] { ar.Status, qr.Status });
      Assert.False(ApplicationManager.ObjectCamera.enabled);
      app.ChangeState(ApplicationManager.ApplicationState.ReInit);
      // Right after ReInit the QR scanner is still Destroying; both objects are gone only after
      // another frame.
      Assert.Equal(ObjectStatus.Destroying, qr.Status);
      EngineHost.RunFrame();
      // UnityEngine.Object converts to false once destroyed, even though the C# references are
      // still held.
      Assert.False(ar);
      Assert.False(qr);
    }
  }

  /// <summary>
  /// Runs without a server or Boot. A released mouse button acts as a tap, which must switch to
  /// triggered autofocus and return to continuous autofocus within 2 seconds.
  /// </summary>
  [Fact]
  public void ATapTriggersAFocusAndThenReturnsToContinuousFocus()
  {
    using (var t = new TestApp())
    {
      new GameObject("ARCamera").AddComponent<QCARBehaviour>();
      new GameObject("Focus").AddComponent<TouchFocus>();
      EngineHost.RunFrame();
      Input.ReleaseMouseButton(0);
      EngineHost.RunFrame();
      Assert.Equal(CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO, CameraDevice.Instance.CurrentFocusMode);
      // Triggered autofocus must revert to continuous autofocus by itself within 2 seconds.
      Assert.True(EngineHost.RunUntil(() => CameraDevice.Instance.CurrentFocusMode == CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO, 2f));
    }
  }

  [Fact]
  public void TheObjectCameraFollowsTheARCameraAndRaycastersUseTheGUICameraUnderUIRoots()
  {
    using (var t = new TestApp())
    {
      new GameObject("ARCamera").AddComponent<QCARBehaviour>();
      var from = new GameObject("AR").AddComponent<Camera>();
      var to = new GameObject("Objects").AddComponent<Camera>();
      from.fieldOfView = 42f;
      from.nearClipPlane = 0.5f;
      var render = new GameObject("Render").AddComponent<RenderCamera>();
      render.fromCam = from;
      render.toCam = to;
      // RunUntil's result is not asserted here; the assertion below checks both copied values.
      EngineHost.RunUntil(() => to.fieldOfView == 42f, 1f);
      Assert.Equal(new[] { 42f, 0.5f }, new[] { to.fieldOfView, to.nearClipPlane });

      var gui = new GameObject("GUI Camera").AddComponent<Camera>();
      // Only the Button is under the root with the raycaster's default element-root name. The test
      // expects it to use the camera named "GUI Camera", and the Model outside it to use the
      // camera tagged MainCamera.
      var root = new GameObject(FixScreenRaycasterCamera.default_element_root_name);
      var inUI = new GameObject("Button");
      inUI.transform.parent = root.transform;
      var outside = new GameObject("Model");
      Camera main = new GameObject("Main").AddComponent<Camera>();
      main.tag = "MainCamera";
      foreach (var go in new[] { inUI, outside })
      {
        go.AddComponent<ScreenRaycaster>();
        go.AddComponent<FixScreenRaycasterCamera>();
      }
      EngineHost.RunFrame();
      Assert.Same(gui, inUI.GetComponent<ScreenRaycaster>().Cameras.Single());
      Assert.Same(main, outside.GetComponent<ScreenRaycaster>().Cameras.Single());
    }
  }

  /// <summary>
  /// QCARData and ARData must compare by value, not by reference.
  /// </summary>
  [Fact]
  public void ScannerDataCompareByValue()
  {
    var paths = new System.Collections.Generic.Dictionary<string, string> { { "1", "a.json" } };
    System.Func<System.Collections.Generic.Dictionary<string, string>, QCARData> qcar = p => new QCARData(false, "b.dat", "b.xml", p);
    // Two distinct dictionaries with the same entries must compare equal; a different key, even
    // with the same value, must not.
    Assert.True(qcar(paths).Equals(qcar(new System.Collections.Generic.Dictionary<string, string>(paths))));
    Assert.False(qcar(paths).Equals(qcar(new System.Collections.Generic.Dictionary<string, string> { { "2", "a.json" } })));
    var none = new SelvoZa.ORE.Modules.CalleNo.Scanners.ScannerData[0];
    Assert.True(new SelvoZa.ORE.Modules.CalleNo.Scanners.ARData(none, null).Equals(new SelvoZa.ORE.Modules.CalleNo.Scanners.ARData(none, null)));
    // A null target manager and a default-constructed one must make the ARData values unequal.
    Assert.False(new SelvoZa.ORE.Modules.CalleNo.Scanners.ARData(none, null).Equals(new SelvoZa.ORE.Modules.CalleNo.Scanners.ARData(none, new SelvoZa.ORE.Modules.Targets.TargetManager())));
  }
}
