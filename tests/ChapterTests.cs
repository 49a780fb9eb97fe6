/*
 * Tests the AR chapter flow end to end, using a local server that serves target JSON and media
 * files, plus the tracking effects and transitions on their own. ARRun does the boot in a fixed
 * order: it starts the server, runs an optional hook, registers placeholder effect prefabs, then
 * boots and enters AR. Show must run before InView, Idle, Chapter or Experience, because it sets
 * the target and tracking data those members read. Each test polls the engine with
 * EngineHost.RunUntil and checks shown experiences, the chapter index and the logged "prev>next"
 * changes. The last tests build effects and transitions directly, with no AR run.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using SelvoZa.ORE.Modules.CalleNo.Scanners;
using Targets.Chapters;
using TrackingEffects.EffectBehaviors;
using TrackingEffects.Galdarix;
using UnityEngine;
using Xunit;

/// <summary>The app booted into AR with a target that the content server holds as target JSON, brought into view
/// the way the cloud scanner brings one (VWSTargetData through the TargetManager).</summary>
sealed class ARRun
{
  public readonly TestApp T;
  public readonly ApplicationManager App;
  /// <summary>
  /// Assigned inside Show's polling lambda once the download has made the target, and null until
  /// then.
  /// </summary>
  public Target Target;
  /// <summary>Chapter changes as the controller starts them, "prev>next".</summary>
  public readonly System.Collections.Generic.List<string> Changes = new System.Collections.Generic.List<string>();
  /// <summary>
  /// The tracking data that Show hands to the ARManager, which InView later drives; null before
  /// Show.
  /// </summary>
  VWSTargetData data;

  /// <summary>
  /// The server starts before Boot so the booted app can reach it. beforeBoot runs before Boot so a
  /// hook can edit configuration files that boot reads. The placeholder effects are registered
  /// before Boot so they are already in Resources when the app looks them up. The constructor fails
  /// if AR is not reached within 10 seconds.
  /// </summary>
  public ARRun(TestApp t, Action beforeBoot = null)
  {
    T = t;
    t.StartServer();
    if (beforeBoot != null) beforeBoot();
    RegisterTrackingEffects();
    App = t.Boot();
    App.ChangeState(ApplicationManager.ApplicationState.AR);
    Assert.True(EngineHost.RunUntil(() => App.State == ApplicationManager.ApplicationState.AR, 10f));
  }

  /// <summary>A file the server serves at /mobile/v1/name; returns its URL.</summary>
  public string Serve(string name, byte[] bytes)
  {
    // The name may contain slashes, e.g. "target/vws_target/x/android", so the file lands in
    // nested folders under the server root and CreateDirectory makes every folder on that path.
    string path = Path.Combine(T.Server.Root, "mobile", "v1", name);
    Directory.CreateDirectory(Path.GetDirectoryName(path));
    File.WriteAllBytes(path, bytes);
    return T.Server.BaseUrl + "/mobile/v1/" + name;
  }

  /// <summary>Stores the target JSON (with {base} standing for the server's URL) and brings the target into view.</summary>
  public Target Show(string targetID, string json)
  {
    // Single quotes become double quotes so JSON can sit inside C# strings, which means test JSON
    // cannot hold a literal apostrophe. "{base}/a.mp4" becomes the URL Serve("a.mp4", ...)
    // returns.
    Serve("target/vws_target/" + targetID + "/android", System.Text.Encoding.UTF8.GetBytes(json.Replace("'", "\"").Replace("{base}", T.Server.BaseUrl + "/mobile/v1")));
    data = new VWSTargetData(targetID);
    // Single throws unless exactly one ARManager exists in the scene.
    UnityEngine.Object.FindObjectsOfType<ARManager>().Single().AddTarget(data);
    // The lambda reads the private "target" field of the tracking data on every poll, which stores
    // it in Target once the download fills it, for up to 20 seconds.
    Assert.True(EngineHost.RunUntil(() => (Target = (Target)Field(data, "target")) != null, 20f), "target downloaded");
    // Where tracking would put it: in front of the camera.
    Target.TargetGameObject.transform.position = ApplicationManager.ObjectCamera.transform.forward * 10f;
    // The handler is added after the target exists, so only changes that start after this point
    // reach Changes.
    var controller = Field(Target, "chapterController");
    controller.GetType().GetEvent("OnChangeChaptersStart").AddEventHandler(controller, (Action<int, int>)((p, n) => Changes.Add(p + ">" + n)));
    return Target;
  }

  /// <summary>
  /// Calls the tracking data's non-public InView to act as tracking finding or losing the target;
  /// needs Show first.
  /// </summary>
  public void InView(bool inView)
  {
    typeof(VWSTargetData).GetMethod("InView", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(data, new object[] { inView });
  }

  /// <summary>No change running or waiting.</summary>
  public bool Idle { get { var c = Field(Target, "chapterController"); return Field(c, "transitionController") == null && (int)Field(c, "transitionToIndex") == -1; } }

  /// <summary>
  /// The controller is read through IChapterChanger so the current index comes from the interface,
  /// not a private field.
  /// </summary>
  public int Chapter { get { return ((IChapterChanger)Field(Target, "chapterController")).index; } }

  public AExperience Experience(string key) { return Target.Experiences[key]; }

  /// <summary>
  /// Uses activeInHierarchy, so an experience also counts as hidden when a parent is inactive;
  /// false when it has no transition object.
  /// </summary>
  public bool Shown(string key) { var go = Experience(key).transitionGameObject; return go != null && go.activeInHierarchy; }

  public void Run(Func<bool> until, string what, float seconds = 10f) { Assert.True(EngineHost.RunUntil(until, seconds), what); }

  /// <summary>
  /// Walks up the base types because GetField with NonPublic does not return private fields
  /// declared on a base class. Throws MissingFieldException when no type in the chain has the
  /// field.
  /// </summary>
  public static object Field(object o, string name)
  {
    for (var type = o.GetType(); type != null; type = type.BaseType)
    {
      var f = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
      if (f != null) return f.GetValue(o);
    }
    throw new MissingFieldException(o.GetType().Name, name);
  }

  public static void Set(object o, string name, object value)
  {
    // Unlike Field, this searches only the runtime type's own non-public fields, so the field must
    // be declared there and must not be public.
    o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, value);
  }

  /// <summary>The tracking-effect prefabs the configuration names, as placeholders with the components the prefabs
  /// carry and the code looks up.</summary>
  static void RegisterTrackingEffects()
  {
    // Only the first entry gets GaldarixTrackingEffect; the bars and the spinner are built below.
    Register("_TrackingEffects/Tracking Effect", go => go.AddComponent<GaldarixTrackingEffect>());
    foreach (string bar in new[] { "Scanning Bar", "Loading Bar" })
      Register("_TrackingEffects/" + bar, go =>
      {
        // The widget is the bar area and the child sprite is the bar, wired into the private
        // fields BarEffectBehavior reads. The 200 width gives the bar room to fill, which the
        // tests measure through the sprite's width.
        var area = go.AddComponent<UIWidget>();
        area.width = 200;
        var sprite = new GameObject("bar").AddComponent<UISprite>();
        sprite.transform.parent = go.transform;
        var effect = go.AddComponent<BarEffectBehavior>();
        Set(effect, "barArea", area);
        Set(effect, "bar", sprite);
      });
    // The spinner fades in and holds while shown (a LogoEffect state that waits for the scan effect to finish).
    Register("_TrackingEffects/Chapter Change Spinner", go =>
    {
      // State is a private nested type, so it is made through reflection with nonPublic true. The
      // array is built with Array.CreateInstance because its element type cannot be named in code.
      var state = Activator.CreateInstance(typeof(LogoEffect).GetNestedType("State", BindingFlags.NonPublic), true);
      Set(state, "waitForScanEffectFinished", true);
      Set(state, "duration", 0.2f);
      var states = Array.CreateInstance(state.GetType(), 1);
      states.SetValue(state, 0);
      Set(go.AddComponent<LogoEffect>(), "states", states);
    });
  }

  static void Register(string path, Action<GameObject> build)
  {
    // The object stays inactive while components are added and fields set, so Unity does not run
    // their Awake or OnEnable before the private fields exist. It is activated only after
    // registration.
    var go = new GameObject(Path.GetFileName(path));
    go.SetActive(false);
    build(go);
    Resources.Register(path, go);
    go.SetActive(true);
  }
}

public class ChapterTests
{
  /// <summary>
  /// A video experience template. "{0}" becomes the key, used as both name and file name, and
  /// "{base}" is left for Show to replace.
  /// </summary>
  const string Video = "{'$type':'Targets.Chapters.Experiences.VideoExperience, Assembly-CSharp','name':'{0}','url':'{base}/{0}.mp4','startOptions':{'option':'TapToPlay'}}";

  static string Experiences(params string[] keys)
  {
    // Experiences("a", "b") gives "'experiences':{'a':{...},'b':{...}}", with each entry's URL set
    // to "{base}/a.mp4" or "{base}/b.mp4".
    return "'experiences':{" + string.Join(",", keys.Select(k => "'" + k + "':" + Video.Replace("{0}", k))) + "}";
  }

  [Fact]
  public void GotoAndBackChangeChaptersInQueueOrderAndApplyTheChaptersLight()
  {
    using (var t = new TestApp())
    {
      var run = new ARRun(t);
      // Every key needs a served file so its video experience can be fetched.
      foreach (var k in new[] { "a", "b", "c" }) run.Serve(k + ".mp4", new byte[64]);
      run.Show("chapters", "{'targetID':'chapters','chapters':[" +
        "{'experienceKeys':['a'],'defaultLighting':true}," +
        "{'experienceKeys':['a','b'],'defaultLighting':false}," +
        "{'experienceKeys':['c'],'defaultLighting':true}]," + Experiences("a", "b", "c") + "}");
      run.Run(() => run.Shown("a") && run.Chapter == 0, "chapter 0 shows a");
      // Chapter 0 sets defaultLighting to true, so the default light is on.
      Assert.True(ApplicationManager.DefaultLight.enabled);

      run.Target.ChangeChapterIndex(1);
      run.Run(() => run.Chapter == 1 && run.Shown("b") && !ApplicationManager.DefaultLight.enabled, "chapter 1, its light off");
      // Key "a" is in chapters 0 and 1, so moving to 1 keeps it running instead of replacing it.
      Assert.True(run.Shown("a"), "a is shared and keeps running");
      run.Target.ChangeChapterIndex(2);
      run.Run(() => run.Chapter == 2 && run.Shown("c") && !run.Shown("a") && !run.Shown("b"), "chapter 2");
      Assert.True(ApplicationManager.DefaultLight.enabled);

      run.Target.Back();
      run.Run(() => run.Chapter == 1 && run.Shown("a") && run.Shown("b") && !run.Shown("c"), "back to chapter 1");
      run.Target.Back();
      run.Run(() => run.Chapter == 0 && run.Shown("a") && !run.Shown("b"), "back to chapter 0");
      // Chapter 0 is the start of the history, so there is nowhere further back to go.
      Assert.False(run.Target.CanGoBack());

      // A request made while a change runs waits in the queue.
      run.Target.ChangeChapterIndex(2);
      // The second request is made in the same frame, while the change to 2 is still running.
      run.Target.ChangeChapterIndex(1);
      run.Run(() => run.Chapter == 1 && run.Shown("b") && !run.Shown("c"), "queued changes ran");
      // "-1>0" is the first chapter shown. The rest are the two gotos, the two Backs, then the
      // queued 0>2 and 2>1, in request order.
      Assert.Equal(new[] { "-1>0", "0>1", "1>2", "2>1", "1>0", "0>2", "2>1" }, run.Changes);
    }
  }

  [Fact]
  public void EachTransitionTypePlaysItsExperiencesOutThenIn()
  {
    using (var t = new TestApp())
    {
      var run = new ARRun(t);
      foreach (var k in new[] { "a", "b" }) run.Serve(k + ".mp4", new byte[64]);
      run.Show("transitions", "{'targetID':'transitions','chapters':[" +
        "{'experienceKeys':['a'],'transition':{'start':'Slide','end':'Scale'}}," +
        "{'experienceKeys':['b'],'transition':{'start':'Flip','end':'Slide'}}," +
        "{'experienceKeys':['a'],'transition':{'start':'Scale','end':'Flip'}}," +
        "{'experienceKeys':['b'],'transition':{'start':'None','end':'None'}}]," + Experiences("a", "b") + "}");
      var slid = new System.Collections.Generic.List<Vector3>();
      // Records a's position on each poll while it is shown, until the change is idle, to show the
      // slide moved it.
      run.Run(() => { if (run.Shown("a")) slid.Add(run.Experience("a").transitionGameObject.transform.position); return run.Idle && run.Shown("a"); }, "a slid in");
      // At least one sampled position must lie more than 1 unit from where a ended, so a travelled
      // rather than appearing in place.
      Assert.True(slid.Count > 3 && slid.Max(p => (p - slid.Last()).magnitude) > 1f, "a slid from the camera's edge to the target: " + string.Join(" ", slid));
      for (int chapter = 1; chapter <= 3; chapter++)
      {
        // Odd chapters bring in b and even ones bring back a, matching the alternating keys in the
        // JSON.
        string leaving = chapter % 2 == 1 ? "a" : "b", entering = chapter % 2 == 1 ? "b" : "a";
        var scales = new System.Collections.Generic.List<float>();
        run.Target.ChangeChapterIndex(chapter);
        run.Run(() =>
        {
          if (run.Shown(entering)) scales.Add(run.Experience(entering).transitionGameObject.transform.localScale.x);
          return run.Idle;
        }, "change to " + chapter + " finished");
        Assert.True(run.Shown(entering) && !run.Shown(leaving), "chapter " + chapter + " shows only " + entering);
        // Chapter 2 starts with Scale, so a is sampled here while it scales in.
        if (chapter == 2)
        {
          Assert.True(scales.Count > 3 && scales[0] < 0.5f, "Scale In starts small: " + string.Join(",", scales));
          // Each sample pairs with the next one, so the scale must never shrink between polls.
          Assert.True(scales.Zip(scales.Skip(1), (x, y) => y >= x).All(up => up), "Scale In grows: " + string.Join(",", scales));
        }
      }
    }
  }

  [Fact]
  public void TrackingLossDisablesOrKeepsTheChapterAndFindingAgainResumesIt()
  {
    using (var t = new TestApp())
    {
      var run = new ARRun(t);
      foreach (var k in new[] { "a", "b" }) run.Serve(k + ".mp4", new byte[64]);
      run.Show("loss", "{'targetID':'loss','chapters':[" +
        "{'experienceKeys':['a'],'trackingLossAction':'Disable'},{'experienceKeys':['b'],'trackingLossAction':'Persist'}]," + Experiences("a", "b") + "}");
      run.Run(() => run.Idle && run.Shown("a"), "chapter 0 shown");

      // Chapter 0 uses Disable, so losing tracking should hide a and leave the target untracked.
      run.InView(false);
      run.Run(() => run.Idle && !run.Shown("a"), "Disable hides a");
      Assert.Equal(TrackingStatus.Untracked, run.Target.CurrentTrackingStatus);
      run.InView(true);
      run.Run(() => run.Idle && run.Shown("a"), "found again shows a");

      run.Target.ChangeChapterIndex(1);
      run.Run(() => run.Idle && run.Shown("b"), "chapter 1 shown");
      // Moves the target off the camera's line so its position differs from the centre of the
      // screen.
      run.Target.TargetGameObject.transform.position += new Vector3(3f, 2f, 0f);
      // The video is the first child of b's transition wrapper, and its world position on the
      // target is saved for the check after tracking returns.
      Transform wrapper = run.Experience("b").transitionGameObject.transform, video = wrapper.GetChild(0);
      Vector3 onTarget = video.position;
      run.InView(false);
      EngineHost.RunFor(0.5f);
      Assert.True(run.Idle && run.Shown("b"), "Persist keeps b");
      // Under Persist, losing tracking moves the video under the AR camera.
      Assert.Same(((Component)ApplicationManager.ARCamera).transform, video.parent);
      Assert.Equal(Vector2.zero, (Vector2)video.localPosition); // the middle of the screen
      run.InView(true);
      run.Run(() => run.Idle && run.Chapter == 1 && run.Shown("b"), "found again resumes chapter 1");
      // Finding the target again puts the video back under its wrapper at the same world position
      // as before the loss, within 1e-4.
      Assert.Same(wrapper, video.parent);
      Assert.True((video.position - onTarget).magnitude < 1e-4f, "back on the target");
    }
  }

  static BarEffectBehavior Bar(string name)
  {
    // Matches only activated bars, by name prefix, so instantiated copies with a changed name
    // still match.
    return UnityEngine.Object.FindObjectsOfType<BarEffectBehavior>().FirstOrDefault(b => b.name.StartsWith(name) && b.IsActivated);
  }

  [Fact]
  public void TheScanningBarShowsInARAndTheLoadingBarFillsWhileTheFoundTargetDownloads()
  {
    using (var t = new TestApp())
    {
      var run = new ARRun(t);
      run.Run(() => Bar("Scanning Bar") != null, "scanning bar shown in AR");
      var scan = Bar("Scanning Bar").GetComponentInChildren<UISprite>();
      int first = scan.width;
      // The scanning bar only has to grow at some point after it first appears.
      run.Run(() => scan.width > first, "scanning bar fills");

      // 8 << 20 is 8 MiB, so the download lasts long enough to sample several loading widths.
      run.Serve("big.mp4", new byte[8 << 20]);
      var widths = new System.Collections.Generic.List<int>();
      run.Show("effects", "{'targetID':'effects','chapters':[{'experienceKeys':['big']}]," + Experiences("big") + "}");
      run.Run(() =>
      {
        var loading = Bar("Loading Bar");
        if (loading != null) widths.Add(loading.GetComponentInChildren<UISprite>().width);
        return run.Idle && run.Shown("big");
      }, "chapter shown");
      // The first and last recorded widths must differ upward, so the loading bar grew during the
      // download.
      Assert.True(widths.Count > 1 && widths.Last() > widths.First(), "loading bar filled while downloading: " + string.Join(",", widths));
      EngineHost.RunFor(0.1f);
      // Once the chapter is shown, no GaldarixTrackingEffect may remain.
      Assert.Empty(UnityEngine.Object.FindObjectsOfType<GaldarixTrackingEffect>());

      run.InView(false);
      run.Run(() => Bar("Scanning Bar") != null, "scanning again after tracking loss");
      run.App.ChangeState(ApplicationManager.ApplicationState.Menu);
      EngineHost.RunFor(0.1f);
      // Leaving AR for the menu after a tracking loss must also leave no GaldarixTrackingEffect.
      Assert.Empty(UnityEngine.Object.FindObjectsOfType<GaldarixTrackingEffect>());
    }
  }

  [Fact]
  public void TheChapterChangeIndicatorShowsAfterItsDelayWhileAChangeTakesLongerAndGoesWhenItEnds()
  {
    using (var t = new TestApp())
    {
      // The configuration's delay, made shorter than preparing the robot's bundle takes.
      var run = new ARRun(t, () =>
      {
        string config = Path.Combine(Application.streamingAssetsPath, "appconfig.json");
        // Replace only changes the text if it matches exactly, so the check below also depends on
        // the file holding that string with that spacing.
        File.WriteAllText(config, File.ReadAllText(config).Replace("\"ChapterChangeMilliSecondDelay\": 500", "\"ChapterChangeMilliSecondDelay\": 100"));
      });
      run.Serve("a.mp4", new byte[64]);
      // Unpacking 1 MB of noise takes a few hundred ms.
      var noise = new byte[1 << 20]; new System.Random(1).NextBytes(noise);
      run.Serve("robot.unity3d", TestApp.Lzma(noise));
      // Experiences("a") ends with "}}}". TrimEnd removes all three, "}}" closes a's start options
      // and a again, and the experiences object stays open for the robot entry. Its closing "}}}"
      // then closes robot, experiences and the root.
      run.Show("slow", "{'targetID':'slow','chapters':[{'experienceKeys':['a']},{'experienceKeys':['robot']}]," + Experiences("a").TrimEnd('}') + "}}" +
        ",'robot':{'$type':'ARExperience, Assembly-CSharp','id':'robot','name':'Robot','bundleURL':'{base}/robot.unity3d'}}}");
      // Waiting for chapter 1 to be fetched keeps download time out of the delay measured below.
      run.Run(() => run.Idle && run.Shown("a") && run.Target.IsChapterReady(1), "chapter 0 shown, chapter 1 fetched");
      // The indicator keeps its effect in a private static field named "effect".
      var spinner = (LogoEffect)typeof(TrackingEffects.ChapterChangingIndicator).GetField("effect", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
      Assert.False(spinner.IsActivated);
      // The indicator is shown by the on-screen effect, which is there while no target is tracked.
      run.InView(false);
      run.Run(() => run.Idle && Bar("Scanning Bar") != null, "scanning after tracking loss");
      var start = DateTime.Now;
      var on = new System.Collections.Generic.List<double>();
      run.Target.ChangeChapterIndex(1);
      // Records the ms since the request on each poll where the spinner is active, for up to 20
      // seconds.
      run.Run(() => { if (spinner.IsActivated) on.Add((DateTime.Now - start).TotalMilliseconds); return run.Idle; }, "change to the robot's chapter finished", 20f);
      // The first activation must come at least 100 ms after the request, the shortened delay.
      Assert.True(on.Count > 0 && on[0] >= 100, "indicator shown after its delay: " + string.Join(",", on));
      Assert.False(spinner.IsActivated || spinner.gameObject.activeSelf, "indicator gone when the change ended");
      Assert.Equal(1, run.Chapter);
    }
  }

  /// <summary>
  /// A red material with the given alpha, for tests that read its colour back.
  /// </summary>
  static Material Faded(float alpha) { var m = new Material((Shader)null); m.color = new Color(1, 0, 0, alpha); return m; }

  [Fact]
  public void TheLogoEffectFadesThroughItsStatesHoldsUntilTheScanEffectIsDoneThenGoes()
  {
    using (var t = new TestApp())
    {
      var m = Faded(1f);
      var stateType = typeof(LogoEffect).GetNestedType("State", BindingFlags.NonPublic);
      var states = Array.CreateInstance(stateType, 2);
      // State 0 fades 0 to 1 over 0.3 s and holds. State 1 fades 1 to 0.2 over 0.3 s and does not
      // hold. Both share material m.
      foreach (var (i, duration, from, to, hold) in new[] { (0, 0.3f, 0f, 1f, true), (1, 0.3f, 1f, 0.2f, false) })
      {
        var state = Activator.CreateInstance(stateType, true);
        ARRun.Set(state, "duration", duration); ARRun.Set(state, "startAlpha", from); ARRun.Set(state, "targetAlpha", to);
        ARRun.Set(state, "waitForScanEffectFinished", hold); ARRun.Set(state, "materials", new[] { m });
        states.SetValue(state, i);
      }
      var logo = new GameObject("logo").AddComponent<LogoEffect>();
      ARRun.Set(logo, "states", states);
      logo.Activate();
      var alphas = new System.Collections.Generic.List<float>();
      // Polls until alpha reaches exactly 1, keeping each value to show the fade passed through
      // values in between.
      Assert.True(EngineHost.RunUntil(() => { alphas.Add(m.color.a); return m.color.a == 1f; }, 2f), "faded in");
      Assert.True(alphas.Any(a => a > 0f && a < 1f), "gradually: " + string.Join(",", alphas));
      Assert.Equal(new Color(1, 0, 0, 1), m.color);
      EngineHost.RunFor(0.3f);
      // Unity's == treats a destroyed object as null, so logo != null means it still exists after
      // 0.3 s more while state 0 holds.
      Assert.True(logo != null && m.color.a == 1f, "holds while the scan effect runs");

      // Releasing the hold lets state 1 run. The logo then destroys itself, leaving alpha at 0.2,
      // checked to 3 decimal places.
      logo.doneWithOnScreenEffect = true;
      Assert.True(EngineHost.RunUntil(() => logo == null, 2f), "gone after its last state");
      Assert.Equal(0.2f, m.color.a, 3);
    }
  }

  [Fact]
  public void TheParticleEffectEmitsThenFadesItsOwnMaterialAndGoes()
  {
    using (var t = new TestApp())
    {
      var shared = Faded(1f);
      var go = new GameObject("particles");
      var emitter = go.AddComponent<ParticleSystem>();
      go.AddComponent<MeshRenderer>().sharedMaterial = shared;
      var effect = go.AddComponent<ParticleEffect>();
      ARRun.Set(effect, "startFadingTime", 0.3f);
      ARRun.Set(effect, "fadeLength", 0.3f);
      effect.Activate();
      // Activate, DeActivate and Activate are called in turn to show that deactivating
      // mid-emission stops the emitter and that it can start again.
      Assert.True(emitter.isPlaying);
      effect.DeActivate();
      Assert.False(emitter.isPlaying, "deactivated while emitting, it stops");
      effect.Activate();
      Assert.True(emitter.isPlaying);
      // Reading renderer.material gives the renderer its own material instance, separate from
      // shared, which is checked last.
      var own = go.GetComponent<Renderer>().material;
      // Reads "_Alpha" from the material's private "floats" dictionary, and returns NaN while
      // fading has not yet set it.
      Func<float> alpha = () => { var f = (System.Collections.Generic.Dictionary<string, float>)ARRun.Field(own, "floats"); return f.TryGetValue("_Alpha", out float a) ? a : float.NaN; };
      EngineHost.RunFor(0.2f);
      // At 0.2 s, still before the 0.3 s startFadingTime, nothing has set alpha yet.
      Assert.True(emitter.isPlaying && float.IsNaN(alpha()), "emits before fading");
      var alphas = new System.Collections.Generic.List<float>();
      // A destroyed effect converts to false, which ends the poll and stops the alpha samples.
      Assert.True(EngineHost.RunUntil(() => { if (effect) alphas.Add(alpha()); return !effect; }, 2f), "gone after fading");
      Assert.False(emitter.isPlaying);
      // NaN samples from before the fade are allowed. Every later sample must be no higher than
      // the one before it, ending below 0.2.
      Assert.True(alphas.Count > 2 && alphas.Last() < 0.2f && alphas.Zip(alphas.Skip(1), (x, y) => y <= x || float.IsNaN(x)).All(b => b), "faded: " + string.Join(",", alphas));
      Assert.Empty((System.Collections.Generic.Dictionary<string, float>)ARRun.Field(shared, "floats"));
    }
  }

  [Fact]
  public void AChapterWithoutKeysNeedsNothingAndAChangeWhoseDownloadFailsIsDropped()
  {
    using (var t = new TestApp())
    {
      var run = new ARRun(t);
      foreach (var k in new[] { "a", "c" }) run.Serve(k + ".mp4", new byte[64]);
      run.Show("nokeys", "{'targetID':'nokeys','chapters':[{'experienceKeys':null},{'experienceKeys':['a']}," +
        "{'experienceKeys':['b']},{'experienceKeys':['c']}]," + Experiences("a", "b", "c") + "}");
      // Chapter 0 has null keys and shows nothing; chapter 1 being fetched proves the target is
      // fully set up.
      run.Run(() => run.Idle && run.Chapter == 0 && run.Target.IsChapterReady(1), "chapter 0 shown, chapter 1 fetched");
      run.Target.ChangeChapterIndex(2); // b is not on the server
      run.Target.ChangeChapterIndex(3);
      run.Run(() => run.Idle && run.Chapter == 3 && run.Shown("c"), "chapter 3 shown");
      run.Target.ChangeChapterIndex(0); // refused: it has nothing to show
      Assert.Equal(new[] { "0>3" }, run.Changes); // chapter 0 started as the target was made
    }
  }

  /// <summary>A transitionable that is ready at once and logs what the transitions do to it.</summary>
  sealed class Item : Targets.Chapters.Transitions.ITransitionable
  {
    readonly System.Collections.Generic.List<string> log;
    /// <summary>
    /// The transition object is created here and kept, so each item always hands out the same
    /// GameObject.
    /// </summary>
    public Item(string name, System.Collections.Generic.List<string> log) { this.name = name; this.log = log; transitionGameObject = new GameObject(name); }
    public string name { get; }
    public GameObject transitionGameObject { get; }
    /// <summary>
    /// Calls back straight away, so a transition using this item never waits on preparation.
    /// </summary>
    public void PrepareToActivate(Action<Targets.Chapters.Transitions.ITransitionable, GameObject> done) { done(this, transitionGameObject); }
    public void Activate(Targets.Chapters.Transitions.ExperienceLocation location) { log.Add("in " + name); }
    public void Deactivate(AExperience.DeactivationReason reason) { log.Add("out " + name); }
  }

  [Fact]
  public void ATransitionPlaysEachItemOnceAndFinishesWhenATransitionCannotBeMade()
  {
    using (var t = new TestApp())
    {
      var log = new System.Collections.Generic.List<string>();
      int finished = 0;
      var x = new Item("x", log);
      // Builds and activates a controller with one leaving item and one entering item. The null
      // argument is passed as is, and each finish adds one to finished.
      Action<Targets.Chapters.Data.TransitionType, Item, Targets.Chapters.Data.TransitionType, Item> play = (outType, leaving, inType, entering) =>
        new Targets.Chapters.Transitions.TransitionController(new[] { leaving }, outType, new[] { entering }, inType,
          Targets.Chapters.Transitions.ExperienceLocation.Target, AExperience.DeactivationReason.EndChapter, null, () => finished++).Activate();
      // The same item leaving and entering again.
      play(Targets.Chapters.Data.TransitionType.None, x, Targets.Chapters.Data.TransitionType.None, x);
      // One item on both sides is deactivated and then activated, each exactly once.
      Assert.Equal(new[] { "out x", "in x" }, log);
      Assert.Equal(1, finished);
      // A type with no transition.
      log.Clear();
      play((Targets.Chapters.Data.TransitionType)9, x, Targets.Chapters.Data.TransitionType.None, new Item("y", log));
      // No "out x" is logged, and y still comes in through None.
      Assert.Equal(new[] { "in y" }, log);
      play((Targets.Chapters.Data.TransitionType)9, x, (Targets.Chapters.Data.TransitionType)9, x);
      // Both the earlier plays finished, so finished went from 1 to 3.
      Assert.Equal(3, finished);
      // A slide with no camera to slide out of is not built and finishes as it plays.
      var slide = new Targets.Chapters.Transitions.Procedural.ProceduralTransition(new Targets.Chapters.Transitions.Procedural.SlideTransition());
      Assert.False(slide.PrepareTransition(x.transitionGameObject, x.transitionGameObject, Targets.Chapters.Transitions.Direction.In));
      slide.Play(() => finished++);
      // Play runs its callback at once even though preparing failed, so finished reaches 4 without
      // any frame running.
      Assert.Equal(4, finished);
    }
  }

  static GameObject Box(string name, Transform parent, Vector3 min, Vector3 max)
  {
    var go = new GameObject(name);
    go.transform.parent = parent;
    // Two vertices are enough to give the mesh bounds from min to max; it has no triangles.
    go.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { min, max } };
    go.AddComponent<MeshRenderer>();
    return go;
  }

  [Fact]
  public void TheFlipTurnsItsContentAQuarterAboutThePivotUnderItAndBoundsFollowARotatedTarget()
  {
    using (var t = new TestApp())
    {
      var target = new GameObject("target");
      // A 2×1×2 box whose bottom sits on the target's origin.
      var content = Box("content", target.transform, new Vector3(-1, 0, -1), new Vector3(1, 1, 1));
      var clip = new Targets.Chapters.Transitions.Animations.FlipTransitionOld().BuildAnimation(content, content, target, Targets.Chapters.Transitions.Direction.In);
      // Only content's own renderer remains, so building the clip left none of its helper objects
      // in the scene.
      Assert.Single(UnityEngine.Object.FindObjectsOfType<MeshRenderer>()); // no markers left in the scene
      content.SampleAnimation(clip, clip.length);
      // The pivot lies 1 under the bottom centre; a quarter turn about x takes the origin from (0, 1, 0) above it to (0, 0, 1).
      Assert.True((content.transform.localPosition - new Vector3(0, -1, 1)).magnitude < 1e-3f, "ends turned about the pivot: " + content.transform.localPosition);
      Quaternion q = content.transform.localRotation, end = Quaternion.AngleAxis(90, Vector3.right);
      // |dot| of two unit quaternions is the cosine of half the angle between them, and abs treats
      // q and -q as the same rotation. Above cos 3° means within 6° of a quarter turn.
      Assert.True(Math.Abs(q.x * end.x + q.y * end.y + q.z * end.z + q.w * end.w) > Math.Cos(3 * Mathf.Deg2Rad), "ends a quarter turn about x: " + q);

      // Spans 2×1×1 in the target's axes. Once the target turns 90° about z, its world box would
      // be 1×2×1.
      Box("wide", target.transform, new Vector3(-1, -0.5f, -0.5f), new Vector3(1, 0.5f, 0.5f));
      target.transform.localRotation = Quaternion.AngleAxis(90, Vector3.forward);
      // Removes content so that only the wide box counts toward the bounds.
      UnityEngine.Object.DestroyImmediate(content);
      Targets.Chapters.Transitions.TransitionUtility.GetRenderingBounds(target, target, out Bounds? bounds, Space.Self);
      // Space.Self must give the size in the target's own axes, (2,1,1), not the world size.
      Assert.True((bounds.Value.size - new Vector3(2, 1, 1)).magnitude < 1e-4f, "in the target's own axes: " + bounds.Value.size);
    }
  }

  [Fact]
  public void TheAnimatedSlideTakesTheWholeObjectOffScreen()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      t.Boot();
      Camera camera = ApplicationManager.ObjectCamera;
      var target = new GameObject("target");
      // The target sits 10 units in front of the camera, facing the same way, so the box starts
      // inside the view.
      target.transform.position = camera.transform.position + camera.transform.forward * 10f;
      target.transform.rotation = camera.transform.rotation;
      var content = Box("content", target.transform, new Vector3(-1, -1, -1), new Vector3(1, 1, 1));
      var clip = new Targets.Chapters.Transitions.Animations.SlideTransition().BuildAnimation(content, content, target, Targets.Chapters.Transitions.Direction.Out);
      content.SampleAnimation(clip, 0f); // Out starts off screen
      Bounds b = content.GetComponent<Renderer>().bounds;
      // Each bit of i selects min or max on one axis: bit 0 for x, bit 1 for y, bit 2 for z. This
      // gives all 8 corners.
      var corners = Enumerable.Range(0, 8).Select(i => new Vector3((i & 1) == 0 ? b.min.x : b.max.x, (i & 2) == 0 ? b.min.y : b.max.y, (i & 4) == 0 ? b.min.z : b.max.z));
      // Unity's frustum planes face inward. If every corner lies behind one plane, within 1e-3,
      // the whole box is out of view.
      Assert.Contains(GeometryUtility.CalculateFrustumPlanes(camera), p => corners.All(c => Vector3.Dot(p.normal, c) + p.distance < 1e-3f));
    }
  }
}
