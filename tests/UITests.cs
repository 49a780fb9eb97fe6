/*
 * Drives the app's UI through a simulated engine and checks the GameObjects it leaves under the
 * element root. Each test works inside a TestApp scope. It either boots the full app against a
 * local server or builds a small scene by hand from placeholder prefabs registered with Resources.
 * It then advances time with EngineHost and asserts on names, states and events. Settle is the
 * common wait point: it runs frames until UIManager reports the wanted state with no transition
 * running, then runs one frame more so destroyed elements are gone before Children reads the root.
 * UIManager state and events are read statically, so each test subscribes and reads only within
 * its own scope.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class UITests
{
  /// <summary>
  /// Looked up by name on every read, so it always reflects the current scene. It is null while no
  /// element root exists.
  /// </summary>
  static GameObject Root { get { return GameObject.Find(ViewTransition.default_element_root_name); } }

  static string[] Children(GameObject go)
  {
    // Enumerating a Transform yields only its direct children. The names are sorted so that
    // assertions do not depend on sibling order.
    return go.transform.Cast<Transform>().Select(c => c.name).OrderBy(n => n).ToArray();
  }

  /// <summary>Frames until the UI shows the state and no transition runs (and the destroyed elements are gone).</summary>
  static void Settle(string state)
  {
    // Waits at most 10 s of simulated time. On failure, the message shows the state that was
    // actually reached.
    Assert.True(EngineHost.RunUntil(() => UIManager.CurrentState == state && !UIManager.Transitioning, 10f), "UI state " + UIManager.CurrentState);
    // Unity destroys objects only after the current frame, so this extra frame removes the
    // outgoing elements before anything counts children.
    EngineHost.RunFrame();
  }

  [Fact]
  public void AppStatesShowTheIntroThenTheSplashOnceThenTheMainMenuAndARShowsAR()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      t.Boot();
      Settle("Intro");
      // After boot, the intro is the only element under the root.
      Assert.Equal(new[] { "Intro(Clone)" }, Children(Root));
      var intro = GameObject.Find("Intro(Clone)");
      Assert.Equal(new[] { "Intro Page 1(Clone)" }, Children(intro));

      // Clicking the first intro page is what moves the UI on to the splash.
      Assert.True(UICamera.Click(GameObject.Find("Intro Page 1(Clone)")));
      Settle("Splash");
      // Unity's bool conversion makes a destroyed object false, so this checks that the intro
      // element was removed.
      Assert.False(intro);
      Assert.Equal(new[] { "Background(Clone)", "Splash(Clone)" }, Children(Root));

      UIManager.ChangeApplicationState(ApplicationManager.ApplicationState.AR);
      Settle("AR");
      Assert.Equal(new[] { "AR Menu(Clone)" }, Children(Root));

      var finished = new List<string>();
      // Subscribed only now, so transitions that finished earlier are not recorded.
      UIManager.AppMenuTransitionFinished += s => finished.Add(s);
      UIManager.ChangeApplicationState(ApplicationManager.ApplicationState.Menu);
      // The transition begins inside the ChangeApplicationState call itself, with no frame run in
      // between.
      Assert.True(UIManager.Transitioning, UIManager.CurrentState + " " + string.Join(",", Children(Root)));
      EngineHost.RunFor(0.3f);
      // After 0.3 s of frames the AR-to-menu transition is still running, so it lasts longer than
      // that.
      Assert.True(UIManager.Transitioning);
      Settle("StandardMenu");
      // Exactly one finished event was raised, named after the menu state, for the single
      // transition since subscribing.
      Assert.Equal(new[] { "StandardMenu" }, finished);
      Assert.Equal(new[] { "Background(Clone)", "Standard Menu(Clone)", "Top Menu(Clone)" }, Children(Root));
    }
  }

  /// <summary>
  /// Finds the cloned element inside a branch named after a menu entry. For "0:1 Button", Split('
  /// ')[1] is "Button", so it looks for "0:1 Button/Element Button(Clone)". For "1 Header", it
  /// looks for "1 Header/Element Header(Clone)". Returns null until that element exists.
  /// </summary>
  static GameObject Menu(string branch) { return GameObject.Find(branch + "/Element " + branch.Split(' ')[1] + "(Clone)"); }

  [Fact]
  public void TheStandardMenuBuildsItsElementsFromTheConfigurationAndItsButtonsOpenTheirPageColumnOrView()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      // "offers" opens a page of the StreamingAssets in the external web view.
      var config = Path.Combine(Application.streamingAssetsPath, "appconfig.json");
      // Patches the shipped configuration by exact text, so the offers entry gets a
      // StreamingAssets page and the external flag. If the configuration's wording changes, the
      // replacement silently does nothing.
      File.WriteAllText(config, File.ReadAllText(config).Replace("\"icon\": \"offers\",", "\"icon\": \"offers\", \"webViewURL\": \"#StreamingAssets/offers.html\", \"externalWebView\": true,"));
      File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "offers.html"), "<p>offers</p>");
      t.Boot();
      UIManager.ChangeMenuState("StandardMenu");
      Settle("StandardMenu");
      // The buttons appear over several frames, so this waits for the last one.
      Assert.True(EngineHost.RunUntil(() => Menu("1:0 Button") != null, 5f));
      // The menu gets 1.5 s of frames before its element positions are read and its buttons
      // clicked.
      EngineHost.RunFor(1.5f);
      var menu = GameObject.Find("Standard Menu(Clone)");
      // Headers are named by group index and buttons by group:item index. Sorting puts each
      // group's header before its buttons.
      Assert.Equal(new[] { "0 Header", "0:0 Button", "0:1 Button", "0:2 Button", "1 Header", "1:0 Button" }, Children(menu));
      Assert.Equal("Discover", Menu("0:0 Button").GetComponentInChildren<UILabel>().text);
      // The icon texture carries the name of the configuration's icon entry.
      Assert.Equal("discover", Menu("0:0 Button").GetComponent<UI.AppMenu.StandardMenu.Elements.Button>().iconTexture.mainTexture.name);
      // Stacked downwards from -50 by the element heights (100 each).
      Assert.Equal(new[] { -50f, -150f, -250f, -350f, -450f, -550f },
        new[] { "0 Header", "0:0 Button", "0:1 Button", "0:2 Button", "1 Header", "1:0 Button" }.Select(b => Menu(b).transform.Find("Element").localPosition.y).ToArray());

      // Cleared so that only URLs opened by the following click are seen.
      Application.openedURLs.Clear();
      UICamera.Click(Menu("0:1 Button"));
      Assert.True(EngineHost.RunUntil(() => Application.openedURLs.Count > 0, 20f));
      // The page is opened as a file URL under the temporary cache path, not the streaming assets
      // path.
      Assert.Equal("file://" + Path.Combine(Application.temporaryCachePath, "offers.html"), Application.openedURLs[0]);
      // An external web view does not change the menu state.
      Assert.Equal("StandardMenu", UIManager.CurrentState);

      Assert.True(UICamera.Click(Menu("1:0 Button")));
      Settle("WebView");
      // The about page URL is built from the local server's base URL.
      Assert.Equal(t.Server.BaseUrl + "/mobile/v1/about.html", UI.AppMenu.WebView.MenuBehavior.webViewSettings.webViewURL);
      // Once the web view is shown, the standard menu element is destroyed.
      Assert.True(EngineHost.RunUntil(() => !GameObject.Find("Standard Menu(Clone)"), 5f));

      UIManager.ChangeMenuState("StandardMenu");
      Assert.True(EngineHost.RunUntil(() => Menu("0:0 Button") != null, 5f));
      EngineHost.RunFor(1.5f);
      UICamera.Click(Menu("0:0 Button"));
      Settle("CarouselMenu");
      // The Discover button opens the carousel with Discover as its starting column.
      Assert.Equal(UI.Cards.CardColumnType.Discover, UI.AppMenu.Carousel.ElementSpawner.startingCardColumn);
    }
  }

  /// <summary>A prefab placeholder: a ViewElement, with intro and outro clips of that length if given.</summary>
  static GameObject Prefab(string path, float clip = 0f)
  {
    // The object stays inactive while components and clips are added. Its components therefore
    // only come alive on activation, once everything is in place.
    var go = new GameObject(path);
    go.SetActive(false);
    go.AddComponent<ViewElement>();
    if (clip > 0f)
    {
      var animation = go.AddComponent<Animation>();
      foreach (var name in new[] { "intro", "outro" })
      {
        var c = new AnimationClip { name = name };
        // Both clips move localPosition.x from 0 to 1 over the clip length. Tests read x to see
        // how far an intro or outro has played.
        c.SetCurve("", typeof(Transform), "localPosition.x", AnimationCurve.EaseInOut(0f, 0f, clip, 1f));
        animation.AddClip(c, name);
      }
    }
    // Registered under the path, so the UI finds it when it loads an element by this name.
    Resources.Register(path, go);
    go.SetActive(true);
    return go;
  }

  /// <summary>The smallest UI scene: the element root with a UI camera, prefabs A, B (0.3 s clips) and C, and a
  /// UIManager over these menu states; application state requests are recorded.</summary>
  static UIManager SmallUI(List<ApplicationManager.ApplicationState> requested, bool introEnabled = true, bool forceIntro = false, bool splashEnabled = true, int groups = 0)
  {
    // The root is created first, so Root and the transitions can find it by its default name.
    new GameObject(ViewTransition.default_element_root_name);
    new GameObject("Camera").AddComponent<UICamera>();
    // A and B get 0.3 s intro and outro clips. C has no animation at all.
    Prefab("A", 0.3f); Prefab("B", 0.3f); Prefab("C");
    // "One" and "Two" share B. "Broken" names an element "Missing" that is never registered.
    // "None" shows nothing.
    var states = new Dictionary<string, List<string>>
    {
      { "None", new List<string>() }, { "Intro", new List<string> { "A" } }, { "Splash", new List<string> { "C" } },
      { "StandardMenu", new List<string> { "B" } }, { "AR", new List<string> { "C" } },
      { "One", new List<string> { "A", "B" } }, { "Two", new List<string> { "B", "C" } }, { "Broken", new List<string> { "Missing", "C" } },
    };
    var menu = new Dictionary<int, UI.AppMenu.StandardMenu.ElementGroupData>();
    // With the default of zero groups, the standard menu has no element groups.
    for (int i = 0; i < groups; i++) menu[i] = UI.AppMenu.StandardMenu.ElementGroupData.GetDefault();
    UI.AppMenu.StandardMenu.StandardMenuGenerator.Init(menu, "");
    var ui = new GameObject("UI").AddComponent<UIManager>();
    // Application state requests are only recorded here. They never change the application state.
    ui.SetApplicationChangeDelegate(s => requested.Add(s));
    ui.Init(states, "Intro", introEnabled, "Splash", splashEnabled, "StandardMenu", forceIntro, 0, "");
    return ui;
  }

  [Fact]
  public void MenuStatesKeepSharedElementsPlayTheRestOutAndInAndIgnoreUnknownStates()
  {
    using (new TestApp())
    {
      SmallUI(new List<ApplicationManager.ApplicationState>());
      var finished = new List<string>();
      UIManager.AppMenuTransitionFinished += s => finished.Add(s);
      UIManager.ChangeMenuState("One");
      Settle("One");
      var a = GameObject.Find("A(Clone)");
      var b = GameObject.Find("B(Clone)");
      // A's intro has played to its end, where the curve reaches x = 1 (checked to 3 decimals).
      Assert.Equal(1f, a.transform.localPosition.x, 3);

      UIManager.ChangeMenuState("Two");
      // 0.15 s is halfway through A's 0.3 s outro. The eased curve is then near 0.5, well below
      // the 0.9 checked next.
      EngineHost.RunFor(0.15f);
      Assert.True(UIManager.Transitioning);
      Assert.True(a && a.transform.localPosition.x < 0.9f, "A plays its outro");
      Settle("Two");
      Assert.False(a);
      // B is in both states, so it is kept as the same instance rather than being replaced.
      Assert.Same(b, GameObject.Find("B(Clone)"));
      Assert.Equal(new[] { "B(Clone)", "C(Clone)" }, Children(Root));

      // An unknown state is ignored: the current state stays, no transition starts and no finished
      // event is raised.
      UIManager.ChangeMenuState("Unknown");
      Assert.Equal("Two", UIManager.CurrentState);
      Assert.False(UIManager.Transitioning);
      Assert.Equal(new[] { "One", "Two" }, finished);
    }
  }

  [Fact]
  public void AReplacedTransitionOrAFailedElementLoadLeavesTheNextTransitionWhole()
  {
    using (new TestApp())
    {
      SmallUI(new List<ApplicationManager.ApplicationState>());
      var finished = new List<string>();
      UIManager.AppMenuTransitionFinished += s => finished.Add(s);
      UIManager.ChangeMenuState("One");
      // Only one frame passes, so the transition to "One" is still running when "Two" replaces it.
      EngineHost.RunFrame();
      UIManager.ChangeMenuState("Two");
      Assert.True(UIManager.Transitioning);
      Settle("Two");
      // The replaced transition raises no finished event. Only "Two" is reported.
      Assert.Equal(new[] { "Two" }, finished);
      Assert.Equal(new[] { "B(Clone)", "C(Clone)" }, Children(Root));

      // A state whose element fails to load still settles, with the elements that did load.
      UIManager.ChangeMenuState("Broken");
      Settle("Broken");
      UIManager.ChangeMenuState("One");
      Settle("One");
      Assert.Equal(new[] { "A(Clone)", "B(Clone)" }, Children(Root));
      // The UI camera is enabled again after these transitions.
      Assert.True(GameObject.Find("Camera").GetComponent<UICamera>().enabled, "input allowed again");
    }
  }

  [Fact]
  public void TheMenuStateFollowsTheAppStateIntroOnlyUnseenOrForcedAndWithoutAMenuAR()
  {
    var requested = new List<ApplicationManager.ApplicationState>();
    using (new TestApp())
    {
      // Marks the intro as already seen.
      PlayerPrefs.SetInt(UIManager.INTRO_SHOWN_KEY, 1);
      // One element group, so the standard menu has content.
      var ui = SmallUI(requested, groups: 1);
      ui.HandleChangedApplicationState(ApplicationManager.ApplicationState.StartUp, ApplicationManager.ApplicationState.Menu);
      // With the intro seen and not forced, entering the menu shows the splash.
      Assert.Equal("Splash", UIManager.CurrentState);
      ui.HandleChangedApplicationState(ApplicationManager.ApplicationState.Menu, ApplicationManager.ApplicationState.AR);
      Assert.Equal("AR", UIManager.CurrentState);
      ui.HandleChangedApplicationState(ApplicationManager.ApplicationState.AR, ApplicationManager.ApplicationState.Menu);
      // Coming back from AR leads straight to the standard menu, not to the splash again.
      Assert.Equal("StandardMenu", UIManager.CurrentState);
      ui.HandleChangedApplicationState(ApplicationManager.ApplicationState.Menu, ApplicationManager.ApplicationState.None);
      Assert.Equal("None", UIManager.CurrentState);
    }
    using (new TestApp())
    {
      PlayerPrefs.SetInt(UIManager.INTRO_SHOWN_KEY, 1);
      // Forcing the intro shows it even though it was already seen.
      var ui = SmallUI(requested, forceIntro: true);
      ui.HandleChangedApplicationState(ApplicationManager.ApplicationState.StartUp, ApplicationManager.ApplicationState.Menu);
      Assert.Equal("Intro", UIManager.CurrentState);
    }
    using (new TestApp())
    {
      // No intro, no splash and no menu groups: the menu app state has nothing to show.
      var ui = SmallUI(requested, introEnabled: false, splashEnabled: false);
      ui.HandleChangedApplicationState(ApplicationManager.ApplicationState.StartUp, ApplicationManager.ApplicationState.Menu);
      Assert.Equal("None", UIManager.CurrentState);
      // The same list is used in all three scopes, so this single AR entry also shows that the
      // first two scopes requested nothing.
      Assert.Equal(new[] { ApplicationManager.ApplicationState.AR }, requested);
    }
  }

  [Fact]
  public void BranchesOpenAndCloseAndTheViewStackPushesAndPops()
  {
    using (new TestApp())
    {
      SmallUI(new List<ApplicationManager.ApplicationState>());
      var trunk = new GameObject("Trunk").AddComponent<ViewElementBranch>();
      var closed = new List<string>();
      // The callback receives a string. The wait below only checks that it has been called at
      // least once.
      trunk.SetBranchElements("left", new[] { "A" }, n => closed.Add(n));
      // The single-string overload opens a branch with one element.
      trunk.SetBranchElements("right", "C");
      Assert.True(EngineHost.RunUntil(() => closed.Count > 0, 5f));
      // Each branch is a child of the trunk, named by its key.
      Assert.Equal(new[] { "left", "right" }, Children(trunk.gameObject));
      Assert.Equal(new[] { "A(Clone)" }, Children(trunk.GetBranchTransform("left").gameObject));
      // A branch set again under a named trunk while its transition runs stays under that trunk.
      var named = new GameObject("Named Trunk");
      // Setting the branch twice in a row means the second call arrives while the first call's
      // transition runs. The branch must still end up under the named trunk.
      trunk.SetBranchElements("named", new[] { "A" }, null, "Named Trunk");
      trunk.SetBranchElements("named", new[] { "A" }, null, "Named Trunk");
      Assert.Same(named.transform, trunk.GetBranchTransform("named").parent);
      trunk.CloseBranch("left");
      Assert.True(EngineHost.RunUntil(() => !trunk.HasBranch("left"), 5f));
      bool all = false;
      // CloseAllBranches reports completion through its callback. One frame more lets the
      // destroyed branches vanish.
      trunk.CloseAllBranches(() => all = true);
      Assert.True(EngineHost.RunUntil(() => all, 5f));
      EngineHost.RunFrame();
      Assert.Empty(Children(trunk.gameObject));

      // ViewStack is reached by reflection, through the assembly that holds View.
      var stack = typeof(View).Assembly.GetType("ViewStack");
      // Invokes a static method, with null arguments for the parameterless Pop.
      Action<string, object> call = (m, v) => stack.GetMethod(m).Invoke(null, v == null ? null : new[] { v });
      call("Push", View.FromElements(new[] { "A" }));
      // 0.5 s lets A's 0.3 s intro finish before C is pushed.
      EngineHost.RunFor(0.5f);
      call("Push", View.FromElements(new[] { "C" }));
      Assert.True(EngineHost.RunUntil(() => !GameObject.Find("A(Clone)"), 5f));
      Assert.Equal(new[] { "C(Clone)" }, Children(Root));
      // Popping restores the view below, so only A is under the root again.
      call("Pop", null);
      Assert.True(EngineHost.RunUntil(() => Children(Root).SequenceEqual(new[] { "A(Clone)" }), 5f));
    }
  }

  [Fact]
  public void ATransitionPlayedBackwardsDropsItsNewElementsAndKeepsTheShownView()
  {
    using (new TestApp())
    {
      // No UIManager here: the transition is driven directly by ViewTransition.
      new GameObject(ViewTransition.default_element_root_name);
      Prefab("A", 0.3f); Prefab("C");
      Show("C");
      // Active views are kept per root, keyed by the root's name.
      var shown = View.activeViews[ViewTransition.default_element_root_name];
      // Played backwards without Begin, the transition for A must leave no trace.
      ViewTransition.Prepare(View.FromElements(new[] { "A" })).Play(true);
      EngineHost.RunFor(0.5f);
      Assert.Equal(new[] { "C(Clone)" }, Children(Root));
      Assert.Same(shown, View.activeViews[ViewTransition.default_element_root_name]);
    }
  }

  static T Button<T>(Action<T> set = null) where T : Component
  {
    // The object stays inactive until the configuring action has run, so fields are set before the
    // component's enable logic reads them.
    var go = new GameObject(typeof(T).Name);
    go.SetActive(false);
    // A ChangeViewButton gets a UIButton and a collider first. The test later reads the UIButton's
    // isEnabled.
    if (typeof(T) == typeof(ChangeViewButton)) { go.AddComponent<UIButton>(); go.AddComponent<BoxCollider>(); }
    var button = go.AddComponent<T>();
    if (set != null) set(button);
    go.SetActive(true);
    return button;
  }

  [Fact]
  public void StateButtonsDoWhatTheirClickSays()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      var app = t.Boot();
      Settle("Intro");
      UICamera.Click(Button<MenuStateButton>(b => b.menuState = "StandardMenu").gameObject);
      // This second click comes while the first transition is still running. The UI still settles
      // on the standard menu.
      UICamera.Click(Button<MenuStateButton>(b => b.menuState = "Splash").gameObject);
      Settle("StandardMenu");
      EngineHost.RunFor(1.5f);
      var splash = Button<UI.AppMenu.StandardMenu.OpenSplashButton>();
      UICamera.Click(splash.gameObject);
      Settle("Splash");

      var view = Button<ChangeViewButton>(b => b.changeTo = "CarouselMenu");
      UICamera.Click(view.gameObject);
      Settle("CarouselMenu");
      // The button is disabled while its target view is shown, and is enabled again once the UI
      // leaves it.
      Assert.False(view.GetComponent<UIButton>().isEnabled);
      // With a 0.3 s delay, the state is still unchanged after 0.15 s.
      UICamera.Click(Button<MenuStateButtonDelayed>(b => { b.menuState = "Splash"; b.delay = 0.3f; }).gameObject);
      EngineHost.RunFor(0.15f);
      Assert.Equal("CarouselMenu", UIManager.CurrentState);
      Settle("Splash");
      Assert.True(view.GetComponent<UIButton>().isEnabled);

      UICamera.Click(Button<AppStateButton>(b => b.state = ApplicationManager.ApplicationState.AR).gameObject);
      // The app state changes within the click, before any frame runs.
      Assert.Equal(ApplicationManager.ApplicationState.AR, app.State);
      Settle("AR");
      // The same splash button, clicked from AR, first switches the app back to the menu state.
      UICamera.Click(splash.gameObject);
      Assert.Equal(ApplicationManager.ApplicationState.Menu, app.State);
      Settle("StandardMenu");
      EngineHost.RunFor(1.5f);

      Application.openedURLs.Clear();
      UICamera.Click(Button<OpenSharePanelButton>(b => { b.url = "http://share.example/page"; b.message = "Look"; }).gameObject);
      // The share message given to the button shows up in the opened URL after unescaping.
      Assert.Contains(Application.openedURLs, u => Uri.UnescapeDataString(u).Contains("Share Look Subject Have a look at this"));
    }
  }

  [Fact]
  public void StylesAreCopiedOnEnableAndAgainToEveryUserWhenTheStyleChanges()
  {
    using (new TestApp())
    {
      var style = ScriptableObject.CreateInstance<UXLabelStyle>();
      style.size = 30;
      var labels = new[] { "one", "two" }.Select(n =>
      {
        var go = new GameObject(n);
        go.SetActive(false);
        var label = go.AddComponent<UILabel>();
        // The style sits in a private field of the generic base class, so it is set by reflection.
        // This happens while the object is inactive, so enabling copies the style.
        typeof(UXBehaviour<UXLabelStyle, UILabel>).GetField("_style", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(go.AddComponent<UXLabel>(), style);
        go.SetActive(true);
        return label;
      }).ToArray();
      Assert.All(labels, l => Assert.Equal(30, l.fontSize));
      style.size = 12;
      // OnValidate pushes the changed size to every label using the style, not only to newly
      // enabled ones.
      style.OnValidate();
      Assert.All(labels, l => Assert.Equal(12, l.fontSize));

      var buttonStyle = ScriptableObject.CreateInstance<UXButtonStyle>();
      buttonStyle.disabled = new Color(1f, 0f, 0f, 1f);
      // The button is already active when its style is set, so only OnValidate applies the
      // disabled colour.
      var button = Button<UIButton>().gameObject.AddComponent<UXButton>();
      typeof(UXBehaviour<UXButtonStyle, UIButton>).GetField("_style", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(button, buttonStyle);
      buttonStyle.OnValidate();
      Assert.Equal(new Color(1f, 0f, 0f, 1f), button.behavior.disabledColor);
    }
  }

  [Fact]
  public void TheDebugMenuReloadsTheConfigurationAndAppliesALocalOne()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      var app = t.Boot();
      Settle("Intro");
      // The debug key makes the debug menu available for the clicks below.
      PlayerPrefs.SetInt(GlobalDataKeys.PlayerPrefKeys.DEBUG_KEY, 1);
      var first = UnityEngine.Object.FindObjectsOfType<UIManager>().Single();
      // QueueClick simulates a press of the GUILayout button with this text.
      GUILayout.QueueClick("Reload Configuration");
      Assert.True(EngineHost.RunUntil(() => app.State == ApplicationManager.ApplicationState.ReInit, 20f));
      Assert.True(EngineHost.RunUntil(() => app.State == ApplicationManager.ApplicationState.Menu, 10f));
      // The reload passes through ReInit and replaces the UIManager, so the first instance is
      // destroyed.
      Assert.False(first);

      // A local configuration without the intro: the menu opens on the splash.
      var local = Path.Combine(t.Folder, "local.json");
      File.WriteAllText(local, File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "appconfig.json")).Replace("\"introEnabled\": true", "\"introEnabled\": false"));
      // The debug menu and its local configuration path are private, so both are reached by
      // reflection on the new UIManager.
      var debug = typeof(UIManager).GetField("debugMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(UnityEngine.Object.FindObjectsOfType<UIManager>().Single());
      debug.GetType().GetField("localConfigurationPath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(debug, local);
      GUILayout.QueueClick("Apply Local Configuration");
      Assert.True(EngineHost.RunUntil(() => app.State == ApplicationManager.ApplicationState.ReInit, 20f));
      // With the intro disabled in the local file, reinitialising ends on the splash.
      Settle("Splash");
      Assert.False(UIManager.IntroEnabled);
    }
  }

  [Fact]
  public void ATextureFitsItsPanelOnceTheMetricsAreThereAndTheScreenshotTextureShowsTheLastScreenshot()
  {
    using (var t = new TestApp())
    {
      var panel = new GameObject("Panel").AddComponent<UIPanel>();
      var go = new GameObject("Background");
      go.SetActive(false);
      go.transform.parent = panel.transform;
      go.AddComponent<UITexture>().mainTexture = new Texture2D(400, 100);
      go.AddComponent<UI.AppMenu.FormatToScreenFitAtTextureAspect>();
      go.SetActive(true);
      var fill = Formatted(go, typeof(UI.AppMenu.FormatToScreenSizeAtTextureAspect));
      var native = Formatted(go, typeof(UI.AppMenu.FormatToTextureSize));
      var size = Formatted(go, typeof(UI.AppMenu.FormatToSize), new Vector2(10.2f, 20f));
      EngineHost.RunFrame();
      // Without UXMetrics on the panel nothing has been fitted yet.
      Assert.Equal(100, go.GetComponent<UITexture>().width);
      panel.gameObject.AddComponent<UXMetrics>();
      EngineHost.RunFrame();
      // The 720 x 1280 screen is 607.5 x 1080 units: the wider texture fits by its width, or fills by its height.
      Assert.Equal(new[] { 608, 152 }, new[] { go.GetComponent<UITexture>().width, go.GetComponent<UITexture>().height });
      // Fill scales height to 1080: 400 × 10.8 = 4320 wide. The native copy keeps 400 × 100. The
      // fixed size 10.2 × 20 becomes 11 × 20, so the width is rounded up. In the fit above, 607.5
      // rounds up to 608 and 100 × 607.5 / 400 = 151.875 gives 152.
      Assert.Equal(new[] { 4320, 1080, 400, 100, 11, 20 }, new[] { fill, native, size }.SelectMany(x => new[] { x.width, x.height }));

      TakeScreenshotReactorImpl.lastScreenshotPath = Path.Combine(t.Folder, "shot.png");
      // A 30-pixel-wide PNG is written at the last screenshot path.
      File.WriteAllBytes(TakeScreenshotReactorImpl.lastScreenshotPath, new Texture2D(30, 20).EncodeToPNG());
      var shot = new GameObject("Shot").AddComponent<UIScreenshotTexture>();
      Assert.True(EngineHost.RunUntil(() => shot.mainTexture != null, 10f));
      Assert.Equal(30, shot.mainTexture.width);
      TakeScreenshotReactorImpl.lastScreenshotPath = Path.Combine(t.Folder, "missing.png");
      // Clearing the texture makes the component load again, this time from a path with no file.
      shot.mainTexture = null;
      Assert.True(EngineHost.RunUntil(() => shot.mainTexture != null, 10f));
      // With no file, a 100-pixel-wide texture is shown instead.
      Assert.Equal(100, shot.mainTexture.width);
    }
  }

  /// <summary>A copy of the textured object under the same panel, formatted by the given FormatTexture (its size field set).</summary>
  static UITexture Formatted(GameObject like, Type format, Vector2? size = null)
  {
    var go = new GameObject(format.Name);
    go.SetActive(false);
    // The copy is placed under the same panel, so it is fitted against the same metrics.
    go.transform.parent = like.transform.parent;
    go.AddComponent<UITexture>().mainTexture = like.GetComponent<UITexture>().mainTexture;
    var f = go.AddComponent(format);
    // The private size field is set only when a size is given.
    if (size != null) format.GetField("size", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(f, size.Value);
    go.SetActive(true);
    return go.GetComponent<UITexture>();
  }

  static void Show(params string[] elements)
  {
    // Prepare, then Begin, then Play: the full sequence that makes the elements the shown view.
    var transition = ViewTransition.Prepare(View.FromElements(elements));
    transition.Begin();
    transition.Play();
  }

  [Fact]
  public void TheLogoBurstsFormsItsMeshFollowsTheGyroAndImplodesWhenItsElementLeaves()
  {
    using (new TestApp())
    {
      new GameObject(ViewTransition.default_element_root_name);
      Prefab("C");
      // The logo element: particles over a mesh, an outline panel, an outro long enough for the implode.
      var prefab = Prefab("Logo", 2.5f);
      // Four vertices at radius 100 on the x and y axes, one target for each of the four
      // particles.
      var vertices = new[] { new Vector3(100f, 0f, 0f), new Vector3(0f, 100f, 0f), new Vector3(-100f, 0f, 0f), new Vector3(0f, -100f, 0f) };
      prefab.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = vertices };
      prefab.AddComponent<ParticleSystem>();
      prefab.AddComponent<AudioSource>();
      var prefabLogo = prefab.AddComponent<BitL7Logo>();
      prefabLogo.outline = prefab.AddComponent<UIPanel>();
      var handler = prefab.AddComponent<BitL7LogoTransitionHandler>();
      handler.element = prefab.GetComponent<ViewElement>();
      // The handler links the element's transitions to the logo's states.
      handler.logo = prefabLogo;

      Show("Logo");
      var logo = GameObject.Find("Logo(Clone)").GetComponent<BitL7Logo>();
      // A buffer for exactly four particles, refilled on each read.
      var particles = new ParticleSystem.Particle[4];
      Func<ParticleSystem.Particle[]> read = () => { logo.GetComponent<ParticleSystem>().GetParticles(particles); return particles; };
      EngineHost.RunFor(0.3f);
      Assert.Equal(BitL7Logo.State.Burst, logo.state);
      // Each particle bursts outwards towards its own vertex ...
      Assert.All(Enumerable.Range(0, 4), i => Assert.True(Vector3.Dot(read()[i].position.normalized, vertices[i].normalized) > 0.99f));
      Assert.True(EngineHost.RunUntil(() => logo.state == BitL7Logo.State.Control, 3f));
      EngineHost.RunFor(1f);
      // ... and settles on another one: every vertex taken once.
      var homes = read().Select(p => Array.FindIndex(vertices, v => (v - p.position).magnitude < 2f)).ToArray();
      // The sorted homes are 0 to 3, so no vertex is shared and none is left empty.
      Assert.Equal(new[] { 0, 1, 2, 3 }, homes.OrderBy(h => h));
      // No particle settles on the vertex it burst towards.
      Assert.All(Enumerable.Range(0, 4), i => Assert.NotEqual(i, homes[i]));
      // The outline comes back at rest and fades while the phone turns.
      Assert.InRange(logo.outline.alpha, 0.2f, 0.3f);
      // A rotation rate about y, held for 0.1 s, stands for the phone turning.
      Input.gyro.rotationRateUnbiased = new Vector3(0f, 1f, 0f);
      EngineHost.RunFor(0.1f);
      Input.gyro.rotationRateUnbiased = Vector3.zero;
      Assert.True(logo.outline.alpha < 0.1f, "outline " + logo.outline.alpha);
      EngineHost.RunFor(1f);

      // Showing C makes the logo element leave, which switches the logo to its implode state at
      // once.
      Show("C");
      Assert.Equal(BitL7Logo.State.Implode, logo.state);
      // 2.1 s is still inside the 2.5 s outro, so the element is still present.
      EngineHost.RunFor(2.1f);
      Assert.True(logo, "the logo element stays for its outro");
      // Every particle has collapsed near the centre, with zero size and full transparency.
      Assert.All(read(), p => Assert.True(p.position.magnitude < 10f && p.size == 0f && p.color.a == 0, p.position + " " + p.size));
    }
  }

  [Fact]
  public void ApplyShaderLooksTheShadersOfTheSharedMaterialsUpAgainByName()
  {
    using (new TestApp())
    {
      // Both shaders are found by name, so the component can later find them again by the same
      // names.
      var materials = new[] { new Material(Shader.Find("Custom/Glow")), new Material(Shader.Find("Unlit/Texture")) };
      var loaded = materials.Select(m => m.shader).ToArray();
      var go = new GameObject("Model");
      go.AddComponent<Renderer>().sharedMaterials = materials;
      go.AddComponent<ApplyShader>();
      EngineHost.RunFrame();
      // The shared materials are updated in place, not replaced.
      Assert.Same(materials[1], go.GetComponent<Renderer>().sharedMaterials[1]);
      Assert.Equal(new[] { "Custom/Glow", "Unlit/Texture" }, materials.Select(m => m.shader.name));
      // Each material now holds a shader object different from the one it was created with.
      Assert.All(Enumerable.Range(0, 2), i => Assert.NotSame(loaded[i], materials[i].shader));
    }
  }

  class Receiver : MonoBehaviour
  {
    /// <summary>
    /// One list is shared by all receivers, so their order of calls is recorded together.
    /// </summary>
    public List<string> got;
    void OnClick() { got.Add(name); }
  }

  [Fact]
  public void UITestSendsItsMessageEveryFrameToItsObjectsInRingOrderWhileTheirCameraIsOn()
  {
    using (new TestApp())
    {
      var camera = new GameObject("Camera").AddComponent<Camera>();
      camera.gameObject.AddComponent<UICamera>();
      var got = new List<string>();
      // Each path becomes a chain of objects. The leaf object gets the Receiver.
      foreach (var path in new[] { "29 Share With Your Friends/(Header)", "Top Menu(Clone)/Anchor/Standard Menu Button/bg" })
      {
        Transform parent = null;
        foreach (var part in path.Split('/')) { var go = new GameObject(part); go.transform.parent = parent; parent = go.transform; }
        parent.gameObject.AddComponent<Receiver>().got = got;
      }
      var test = new GameObject("UITest").AddComponent<UI.Debugging.UITest>();
      // The private start index is set by reflection to 1.
      typeof(UI.Debugging.UITest).GetField("startIndex", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(test, 1);
      // One frame runs before the test is switched on.
      EngineHost.RunFrame();
      test.startTest = true;
      EngineHost.RunFrame();
      EngineHost.RunFrame();
      // Starting from index 1, the first message goes to "bg" and then wraps to "(Header)". One
      // message is sent per frame, so the two frames give four calls.
      Assert.Equal(new[] { "bg", "(Header)", "bg", "(Header)" }, got);
      camera.enabled = false;
      EngineHost.RunFrame();
      // With the camera off, a further frame sends nothing.
      Assert.Equal(4, got.Count);
    }
  }
}
