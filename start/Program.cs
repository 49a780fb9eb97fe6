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
    gui.AddComponent<UICamera>();
    new GameObject(ViewTransition.default_element_root_name).transform.parent = uiRoot.transform;
    var splash = new GameObject("Splash UI");
    splash.transform.parent = uiRoot.transform;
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
  /// placeholder holding the components the prefab carries and the code looks up.</summary>
  static void RegisterPlaceholders()
  {
    string config = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "appconfig.json"));
    foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(config, "\"(_(?:AppMenu|ArMenu)/[^\"]+)\""))
      if (Resources.Load(m.Groups[1].Value) == null)
      {
        var placeholder = Placeholder(m.Groups[1].Value);
        Resources.Register(m.Groups[1].Value, placeholder);
        placeholder.SetActive(true);
      }
  }

  static GameObject Placeholder(string path)
  {
    var go = new GameObject(Path.GetFileName(path));
    go.SetActive(false);
    go.AddComponent<ViewElement>();
    return go;
  }

  static void Set(object target, string field, object value)
  {
    target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
  }
}
