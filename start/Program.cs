// The start program: does the host's part of the app's scene (what Unity and the scene file would do) and
// runs the frame loop for the seconds given on the command line (default 5), then quits.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Program
{
  public static int Main(string[] args)
  {
    float seconds = args.Length > 0 ? float.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture) : 5f;
    BuildScene(true);
    EngineHost.RunFor(seconds);
    EngineHost.Quit();
    return 0;
  }

  /// <summary>Builds what the scene holds: the cameras, the light, the NGUI root with Localization and its camera,
  /// the placeholders of the view elements the shipped configuration names, and the ApplicationManager.</summary>
  public static ApplicationManager BuildScene(bool useLocalConfig)
  {
    var arCamera = new GameObject("ARCamera").AddComponent<QCARBehaviour>();
    var background = new GameObject("BackgroundCamera").AddComponent<Camera>();
    var objects = new GameObject("ObjectCamera").AddComponent<Camera>();
    var light = new GameObject("Directional light").AddComponent<Light>();

    var uiRoot = new GameObject("UI Root");
    uiRoot.AddComponent<Localization>();
    var gui = new GameObject("Camera");
    gui.transform.parent = uiRoot.transform;
    var guiCamera = gui.AddComponent<Camera>();
    guiCamera.isOrthoGraphic = true;
    guiCamera.orthographicSize = 1;
    gui.AddComponent<UICamera>();
    new GameObject(ViewTransition.default_element_root_name).transform.parent = uiRoot.transform;
    var splash = new GameObject("Splash UI");
    splash.transform.parent = uiRoot.transform;
    uiRoot.transform.localScale = Vector3.one * (2f / Screen.height);
    splash.SetActive(false);
    var splashUI = splash.AddComponent<UI.AppMenu.SplashUI>();
    Set(splashUI, "guiCamera", guiCamera);

    RegisterPlaceholders();

    var app = new GameObject("Application Manager");
    app.SetActive(false);
    var manager = app.AddComponent<ApplicationManager>();
    Set(manager, "arCamera", arCamera);
    Set(manager, "backgroundCamera", background);
    Set(manager, "objectCamera", objects);
    Set(manager, "guiCamera", guiCamera);
    Set(manager, "defaultLight", light);
    Set(manager, "preloadUI", new string[0]);
    Set(manager, "useLocalConfig", useLocalConfig);
    Set(manager, "splashUI", splashUI);
    app.SetActive(true);
    return manager;
  }

  /// <summary>Prefabs are engine assets: each view element the shipped configuration names is registered as a
  /// placeholder holding the components the prefab carries and the code looks up (Parts adds what the start and the
  /// main menu need beyond the ViewElement, the clip events the code is reached from included).</summary>
  static void RegisterPlaceholders()
  {
    string config = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "appconfig.json"));
    var paths = System.Text.RegularExpressions.Regex.Matches(config, "\"(_(?:AppMenu|ArMenu|TrackingEffects)/[^\"]+)\"").Select(m => m.Groups[1].Value);
    foreach (string path in paths.Concat(Parts.Keys).Distinct())
      if (Resources.Load(path) == null)
      {
        var placeholder = Placeholder(path);
        Action<GameObject> part;
        if (Parts.TryGetValue(path, out part)) part(placeholder);
        Resources.Register(path, placeholder);
        placeholder.SetActive(true);
      }
  }

  static readonly string[] IntroPages = { "_AppMenu/_Intro/Intro Page 1", "_AppMenu/_Intro/Intro Page 2" };

  static readonly Dictionary<string, Action<GameObject>> Parts = new Dictionary<string, Action<GameObject>>
  {
    // The intro pages show one at a time under the intro (a disabled queue its page filter enables); each can skip.
    { "_AppMenu/_Intro/Intro", go => { var q = go.AddComponent<UI.AppMenu.Intro.DraggableViewQueue>(); q.enabled = false;
      q.views = IntroPages.Select(p => new UI.AppMenu.Intro.ViewQueueEntry { elements = new[] { p } }).ToArray();
      go.AddComponent<UI.AppMenu.Intro.IntroPageFilter>(); } },
    { IntroPages[0], go => go.AddComponent(Type.GetType("IntroSkipButton, Assembly-CSharp")) },
    { IntroPages[1], go => { go.AddComponent(Type.GetType("IntroSkipButton, Assembly-CSharp")); go.AddComponent<UI.AppMenu.Intro.ShownIntroButtonSetter>(); } },
    // The standard menu builds its headers and buttons from its intro clip's Activate event.
    { "_AppMenu/_Main/Standard Menu", go => { go.AddComponent<UI.AppMenu.StandardMenu.MenuBehavior>(); Clip(go, "intro", 0.5f, "Activate"); } },
    { "_StandardMenuElements/Element Header", go => { go.AddComponent<UI.AppMenu.StandardMenu.Elements.Header>(); MenuElement(go); } },
    { "_StandardMenuElements/Element Button", go => { var button = go.AddComponent<UI.AppMenu.StandardMenu.Elements.Button>();
      go.AddComponent<UIButtonColor>(); go.AddComponent<BoxCollider>(); Set(button, "_iconTexture", Child(MenuElement(go), "Icon").AddComponent<UITexture>()); } },
    // The tracking effects: the effect, its bars (a bar sprite in its area) and the chapter-change spinner (a logo
    // that fades in and holds while shown).
    { "_TrackingEffects/Tracking Effect", go => go.AddComponent<TrackingEffects.Galdarix.GaldarixTrackingEffect>() },
    { "_TrackingEffects/Scanning Bar", Bar },
    { "_TrackingEffects/Loading Bar", Bar },
    { "_TrackingEffects/Chapter Change Spinner", go => {
      var state = Activator.CreateInstance(typeof(TrackingEffects.EffectBehaviors.LogoEffect).GetNestedType("State", BindingFlags.NonPublic), true);
      Set(state, "waitForScanEffectFinished", true);
      Set(state, "duration", 0.2f);
      var states = Array.CreateInstance(state.GetType(), 1);
      states.SetValue(state, 0);
      Set(go.AddComponent<TrackingEffects.EffectBehaviors.LogoEffect>(), "states", states); } },
  };

  static void Bar(GameObject go)
  {
    var area = go.AddComponent<UIWidget>();
    area.width = 200;
    var effect = go.AddComponent<TrackingEffects.Galdarix.BarEffectBehavior>();
    Set(effect, "barArea", area);
    Set(effect, "bar", Child(go, "bar").AddComponent<UISprite>());
  }

  /// <summary>A standard menu element: its Animation, the "Menu Anchor" and the "Element" widget with a localized
  /// label; returns the element.</summary>
  static GameObject MenuElement(GameObject go)
  {
    go.AddComponent<Animation>();
    Child(go, "Menu Anchor").AddComponent<UIWidget>();
    var element = Child(go, "Element");
    element.AddComponent<UIWidget>();
    var label = Child(element, "Label");
    label.AddComponent<UILabel>();
    label.AddComponent<UILocalize>();
    return element;
  }

  static void Clip(GameObject go, string name, float length, string eventFunction)
  {
    var clip = new AnimationClip { name = name };
    clip.SetCurve("", typeof(Transform), "localPosition.z", AnimationCurve.EaseInOut(0f, 0f, length, 0f));
    clip.AddEvent(new AnimationEvent { functionName = eventFunction, time = length / 2 });
    go.AddComponent<Animation>().AddClip(clip, name);
  }

  static GameObject Child(GameObject parent, string name)
  {
    var go = new GameObject(name);
    go.transform.parent = parent.transform;
    return go;
  }

  static GameObject Placeholder(string path)
  {
    var go = new GameObject(Path.GetFileName(path));
    go.SetActive(false);
    if (!path.StartsWith("_TrackingEffects/")) go.AddComponent<ViewElement>();
    return go;
  }

  static void Set(object target, string field, object value)
  {
    target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
  }
}
