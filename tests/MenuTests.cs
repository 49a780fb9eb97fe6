/*
 * UI tests for the app menu: each test boots a TestApp against its local server, registers
 * placeholder prefabs under the resource paths the menus load, then drives the UI with
 * SendMessage, UICamera.Click and DragRecognizer.RaiseDrag. Between inputs, EngineHost steps
 * frames until UIManager reaches the expected state and its transition has finished. Prefabs and
 * statics such as ElementSpawner.startingCardColumn or the flashlight availability are set before
 * Boot or before the menu state changes, because the menus read them as they are built.
 */
using System;
using System.IO;
using System.Linq;
using UI.AppMenu;
using UI.AppMenu.ArMenu;
using UI.AppMenu.Carousel;
using UI.AppMenu.Intro;
using UI.Cards;
using UnityEngine;
using Xunit;

public class MenuTests
{
  /// <summary>Runs the action and returns what the app wrote to the console meanwhile.</summary>
  static string Console(Action action)
  {
    // Both the output and the error stream are redirected into one writer, and the originals are
    // restored in finally even if the action throws.
    var was = System.Console.Out; var wasErr = System.Console.Error;
    var log = new StringWriter();
    System.Console.SetOut(log); System.Console.SetError(log);
    try { action(); } finally { System.Console.SetOut(was); System.Console.SetError(wasErr); }
    return log.ToString();
  }

  /// <summary>
  /// This creates a named child GameObject under parent and returns the new component of type T.
  /// </summary>
  static T Child<T>(GameObject parent, string name) where T : Component
  {
    var go = new GameObject(name);
    go.transform.parent = parent.transform;
    return go.AddComponent<T>();
  }

  /// <summary>Registers a prefab placeholder under path: a ViewElement plus what build adds.</summary>
  static GameObject Prefab(string path, Action<GameObject> build)
  {
    // The template is kept inactive while build adds its components, so nothing on it starts
    // before it is complete. It is reactivated only after it is registered.
    var go = new GameObject(Path.GetFileName(path));
    go.SetActive(false);
    go.AddComponent<ViewElement>();
    build(go);
    Resources.Register(path, go);
    go.SetActive(true);
    return go;
  }

  /// <summary>A clip moving localPosition.x from 0 to length (so a sample at t puts x at t), with an event.</summary>
  static AnimationClip Clip(GameObject go, string name, float length, string eventFunction = null)
  {
    var clip = new AnimationClip { name = name };
    // With an ease-in-out curve from (0, 0) to (length, length), x equals the clip time at both
    // ends. The carousel test relies on this: its 0.2 s hide clip clamped at the end leaves x at
    // 0.2.
    clip.SetCurve("", typeof(Transform), "localPosition.x", AnimationCurve.EaseInOut(0f, 0f, length, length));
    // The event fires halfway, so a 0.2 s clip calls its function at 0.1 s.
    if (eventFunction != null) clip.AddEvent(new AnimationEvent { functionName = eventFunction, time = length / 2 });
    // A null go returns a free clip, as used for the tier button's rotation clips.
    if (go != null) (go.GetComponent<Animation>() ?? go.AddComponent<Animation>()).AddClip(clip, name);
    return clip;
  }

  static void Set(object target, string field, object value)
  {
    // Both public and non-public instance fields are matched. A misspelled name makes GetField
    // return null, so the call fails.
    target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(target, value);
  }

  [Fact]
  public void FlashlightTogglesTheTorchAndItsIconAndGoesOffOnPause()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      t.Boot();
      Assert.True(TierButtonFlashlight.flashLightAvailable);
      var button = new GameObject("FlashLight");
      var icon = Child<UISprite>(button, "Icon");
      button.AddComponent<TierButton>();
      button.AddComponent<TierButtonFlashlight>();
      // One frame lets the flashlight component set its idle icon.
      EngineHost.RunFrame();
      Assert.Equal("iconFlashlight", icon.spriteName);
      button.SendMessage("OnClick");
      Assert.True(CameraDevice.Instance.FlashTorchOn);
      Assert.Equal("iconFlashlightActive", icon.spriteName);
      // Pausing the app must switch the torch off. After the resume, the next click turns it on,
      // so the button follows the torch rather than its own last toggle.
      EngineHost.Pause(true);
      Assert.False(CameraDevice.Instance.FlashTorchOn);
      EngineHost.Pause(false);
      button.SendMessage("OnClick");
      Assert.True(CameraDevice.Instance.FlashTorchOn);
      button.SendMessage("OnClick");
      Assert.False(CameraDevice.Instance.FlashTorchOn);
      Assert.Equal("iconFlashlight", icon.spriteName);
    }
  }

  [Fact]
  public void SplashShowsOnPauseHomeLeavesTheIntroAndBackRunsTheLastSubscriber()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      t.Boot();
      // Boot reaches the Intro state first. The Home button is then expected to leave it for
      // Splash.
      Assert.True(EngineHost.RunUntil(() => UIManager.CurrentState == "Intro" && !UIManager.Transitioning, 20f));
      var splash = GameObject.Find("UI Root").transform.Find("Splash UI").gameObject;
      EngineHost.Pause(true);
      Assert.True(splash.activeSelf);
      EngineHost.Pause(false);
      Assert.False(splash.activeSelf);

      new GameObject("Home").AddComponent<HomeMenuButton>().OnClick();
      Assert.True(EngineHost.RunUntil(() => UIManager.CurrentState == "Splash" && !UIManager.Transitioning, 20f), UIManager.CurrentState);

      // Back: the subscriber enabled last runs, once; a disabled one is dropped from the stack.
      var first = new GameObject("First").AddComponent<CancelButtonSubscriber>();
      first.onClick.Add(new EventDelegate(first.gameObject.AddComponent<ShownIntroButtonSetter>(), "OnClick"));
      var second = new GameObject("Second").AddComponent<CancelButtonSubscriber>();
      second.onClick.Add(new EventDelegate(second.gameObject.AddComponent<HomeMenuButton>(), "OnClick"));
      var third = new GameObject("Third").AddComponent<CancelButtonSubscriber>();
      // The third subscriber is disabled, so the first Back click must reach the second one, the
      // last enabled. Its HomeMenuButton leads to StandardMenu.
      third.gameObject.SetActive(false);
      var back = new GameObject("Back").AddComponent<CancelButton>();
      back.SendMessage("OnClick");
      Assert.True(EngineHost.RunUntil(() => UIManager.CurrentState == "StandardMenu" && !UIManager.Transitioning, 20f), UIManager.CurrentState);
      // showedIntro is still 0 after the first Back, so the first subscriber's setter has not run
      // yet. The second Back runs it.
      Assert.Equal(0, PlayerPrefs.GetInt("showedIntro", 0));
      back.SendMessage("OnClick");
      Assert.Equal(1, PlayerPrefs.GetInt("showedIntro", 0));
    }
  }

  [Fact]
  public void IntroPagesAreFilteredAndThePrivacyPolicyOpens()
  {
    using (var t = new TestApp())
    {
      var config = Path.Combine(Application.streamingAssetsPath, "appconfig.json");
      // The config file is edited before Boot, so the app reads the new filter value at start.
      File.WriteAllText(config, File.ReadAllText(config).Replace("\"introPageFilter\": 0", "\"introPageFilter\": 5"));
      t.StartServer();
      t.Boot();
      var intro = new GameObject("Intro Pages");
      // The object stays inactive, with the queue disabled, until the filter is added. On
      // activation the filter trims the four identical pages to pages 1 and 3 and enables the
      // queue.
      intro.SetActive(false);
      var queue = intro.AddComponent<DraggableViewQueue>();
      queue.enabled = false;
      var pages = Enumerable.Range(0, 4).Select(i => new ViewQueueEntry { elements = new[] { "_AppMenu/_Intro/Intro" } }).ToArray();
      queue.views = pages;
      intro.AddComponent<IntroPageFilter>();
      intro.SetActive(true);
      Assert.Equal(new[] { pages[1], pages[3] }, queue.views);
      Assert.True(queue.enabled);

      var privacy = new GameObject("Privacy").AddComponent<PrivacyPolicyButton>();
      Assert.True(privacy.gameObject.activeSelf);
      privacy.SendMessage("OnClick");
      Assert.Contains(Application.openedURLs, u => u.EndsWith("/mobile/v1/privacy.html"));
    }
  }

  /// <summary>A native web view that keeps where it was placed.</summary>
  class PlacedWebView : INativeWebView
  {
    /// <summary>
    /// Only position and size are recorded. All other calls do nothing, so the test can read the
    /// pixels the behaviour chose.
    /// </summary>
    public Vector2 position, size;
    public void SetPositionPixels(int x, int y, bool animated, float animationTime) { position = new Vector2(x, y); }
    public void SetSizePixels(int width, int height, bool animated, float animationTime) { size = new Vector2(width, height); }
    public void SetURL(string URL) { }
    public void SetAllowZooming(bool allow) { }
    public void SetAllowScrolling(bool allow) { }
    public void Show() { }
    public void Hide() { }
    public void Destroy() { }
  }

  [Fact]
  public void WebViewIsCreatedWithTheMenuSettingsPlacedShownHiddenAndDestroyed()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      t.Boot();
      // The NGUI camera is orthographic, the UI root scaled to the screen height.
      var gui = GameObject.Find("UI Root/Camera").GetComponent<Camera>();
      // With an orthographic size of 1 and the menu scaled by 2 / Screen.height, one menu unit
      // maps to one screen pixel.
      gui.isOrthoGraphic = true; gui.orthographicSize = 1;
      var menu = new GameObject("Web View");
      menu.SetActive(false);
      var background = Child<UIWidget>(menu, "Background");
      background.width = 300; background.height = 200;
      var web = Child<UI.AppMenu.WebView.WebViewBehavior>(menu, "Web");
      menu.AddComponent<UI.AppMenu.WebView.MenuBehavior>();
      // The scale 2 / Screen.height maps one menu unit to one screen pixel.
      menu.transform.localScale = Vector3.one * (2f / Screen.height);
      UI.AppMenu.WebView.MenuBehavior.webViewSettings = new UI.AppMenu.WebView.WebViewSettings { webViewURL = "http://example.invalid/page", allowPan = true };
      var native = new PlacedWebView();
      Set(web, "webview", native);
      menu.SetActive(true); EngineHost.RunFor(0.3f);
      Assert.Equal("http://example.invalid/page True False 300x200", web.url + " " + web.pan + " " + web.zoom + " " + web.width + "x" + web.height);
      // Placed by its top-left corner, y from the top of the 1280 pixel high screen: the centred 200 high view at 540.
      Assert.Equal(new[] { 540f, 300f, 200f }, new[] { native.position.y, native.size.x, native.size.y });
      menu.SetActive(false); UnityEngine.Object.Destroy(menu); EngineHost.RunFrame();
    }
  }

  [Fact]
  public void ReviewSharesThroughTheUploadSavesPrintsCancelsRetakesAndNeedsTheNetwork()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      // The AR menu prefab gets four empty element paths, so that menu can load without building
      // any real elements.
      Prefab("_ArMenu/AR Menu", go => Set(go.AddComponent<ARMenu>(), "menuElements", new[] { "", "", "", "" }));
      t.Boot();
      string shot = Path.Combine(Application.persistentDataPath, "shot.png");
      File.WriteAllBytes(shot, new Texture2D(4, 4).EncodeToPNG());
      var review = new GameObject("Review");
      review.AddComponent<ReviewBehavior>();
      // Each button sits at Slot/Holder/kind with a UIButton, and its review component is looked
      // up by name from "UI.AppMenu.ImageReview.Button" plus the kind.
      var buttons = new[] { "Share", "Save", "Print", "Cancel", "Retake" }.ToDictionary(kind => kind, kind =>
        Child<UIButton>(Child<Transform>(new GameObject(kind + " Slot"), "Holder").gameObject, kind).gameObject
          .AddComponent(Type.GetType("UI.AppMenu.ImageReview.Button" + kind + ", Assembly-CSharp")));
      Component share = buttons["Share"], save = buttons["Save"];
      ReviewBehavior.ShowReview(shot, "AR", UI.AppMenu.ImageReview.ReviewType.Photo);
      Assert.True(EngineHost.RunUntil(() => UIManager.CurrentState == "ShowPhoto" && !UIManager.Transitioning, 20f), UIManager.CurrentState);

      // Offline: the network gate raises the error and unlocks the buttons.
      Application.internetReachability = NetworkReachability.NotReachable;
      // Offline, Share logs the network check and leaves the buttons enabled.
      string log = Console(() => share.SendMessage("OnClick"));
      Assert.Contains("NetworkTester: CheckNetwork", log);
      Assert.True(save.GetComponent<UIButton>().isEnabled);
      Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

      share.SendMessage("OnClick");
      // While the upload runs, the buttons are disabled. They are enabled again once it is done,
      // leaving exactly one png under a screenshots folder.
      Assert.False(save.GetComponent<UIButton>().isEnabled);
      Assert.True(EngineHost.RunUntil(() => save.GetComponent<UIButton>().isEnabled, 20f));
      Assert.Single(Directory.GetFiles(t.Folder, "*.png", SearchOption.AllDirectories), f => f.Contains("screenshots"));

      save.SendMessage("OnClick");
      EngineHost.RunUntil(() => UIManager.CurrentState == "AR", 20f);
      Assert.Equal("AR", UIManager.CurrentState);

      // Print prints the image and goes back, Cancel goes back, Retake goes back to the ring.
      foreach (var kind in new[] { "Print", "Cancel", "Retake" })
      {
        // Each pass destroys and recreates the review object before showing the shot again.
        UnityEngine.Object.Destroy(review);  // the review screen's element comes anew with each review
        (review = new GameObject("Review")).AddComponent<ReviewBehavior>();
        ReviewBehavior.ShowReview(shot, "AR", UI.AppMenu.ImageReview.ReviewType.Photo);
        Assert.True(EngineHost.RunUntil(() => UIManager.CurrentState == "ShowPhoto" && !UIManager.Transitioning, 20f));
        buttons[kind].SendMessage("OnClick");
        EngineHost.RunUntil(() => UIManager.CurrentState == "AR" && !UIManager.Transitioning, 20f);
        Assert.Equal("AR", UIManager.CurrentState);
      }
      // After Retake, the AR menu is expected back in its Tier1 ring.
      Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<ARMenu>()?.state == ARMenuState.Tier1, 5f));
    }
  }

  [Fact]
  public void PhotoTakesTheScreenshotWithoutTheGuiAndOpensTheReview()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      t.Boot();
      var review = new GameObject("Review").AddComponent<ReviewBehavior>();
      var button = new GameObject("Photo");
      var uiButton = Child<UIButton>(button, "Button");
      button.AddComponent<TierButtonPhoto>();
      bool guiHidden = false;
      var gui = GameObject.Find("UI Root/Camera");
      // On each frame start, this records whether a ScreenShot object existed while the UI camera
      // was off. The assertion after the review needs that to have happened at least once, with
      // the camera active again afterwards.
      EngineHost.FrameStarted += () => guiHidden |= GameObject.Find("ScreenShot") != null && !gui.activeSelf;
      button.SendMessage("OnClick");
      // The button is disabled while the capture runs and enabled again once the review shows.
      Assert.False(uiButton.isEnabled);
      Assert.True(EngineHost.RunUntil(() => UIManager.CurrentState == "ShowPhoto" && review.texture != null, 20f), UIManager.CurrentState);
      Assert.True(guiHidden && gui.activeSelf && uiButton.isEnabled);
      Assert.True(File.Exists(review.pathToImageFile));
    }
  }

  /// <summary>A ring prefab: its intro clip activates the tier, its outro closes it; the ring widget is 100 wide.</summary>
  static void TierPrefab<T>(GameObject go) where T : Tier
  {
    // Tier tests that convert pixels to turn use the 100 width.
    go.AddComponent<UIWidget>().width = 100;
    go.AddComponent<T>();
    go.AddComponent<TierFowardEvents>();
    // The intro's Activate event fires at 0.1 s and the outro's SetToClose event fires at 0.1 s.
    Clip(go, "intro", 0.2f, "Activate");
    Clip(go, "outro", 0.2f, "SetToClose");
  }

  [Fact]
  public void ArToolRingOpensItsButtonsTurnsTheCardRingAndOpensACard()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      string[] elements = { "_ArMenu/_MenuElements/Menu Button", "_ArMenu/_MenuElements/Tier 1", "_ArMenu/_MenuElements/Tier 2", "_ArMenu/_MenuElements/Card" };
      Prefab("_ArMenu/AR Menu", go => Set(go.AddComponent<ARMenu>(), "menuElements", elements));
      Prefab(elements[0], go => go.AddComponent<ARMenuButton>());
      Prefab(elements[1], TierPrefab<Tier1>);
      Prefab(elements[2], go => { TierPrefab<Tier2>(go); go.AddComponent<DragRecognizer>(); });
      Prefab("_ArMenu/_MenuElements/Tier Button", go =>
      {
        Set(go.AddComponent<TierButton>(), "rotationClips", new[] { Clip(null, "ring1", 1f), Clip(null, "ring2", 1f) });
        Child<UISprite>(go, "Icon");
        Child<UILocalize>(go, "Label").gameObject.AddComponent<UILabel>();
      });
      // The card element: a list root whose intro clip activates the Experience column's list.
      var cardList = new GameObject("Card List");
      cardList.SetActive(false);
      cardList.AddComponent<UIPanel>(); cardList.AddComponent<UIScrollView>(); cardList.AddComponent<UI.Cards.Lists.PanelController>();
      var table = Child<UI.Cards.Lists.CardList>(cardList, "Table");
      table.gameObject.AddComponent<UI.Cards.Lists.CardTable>();
      Set(table, "emptyCardElement", Child<UI.Cards.Element.EmptyCardElement>(table.gameObject, "Empty"));
      Resources.Register("_Cards/Card List", cardList);
      Prefab(elements[3], go =>
      {
        go.AddComponent<UI.Cards.Element.Header.ThumbnailManager>();
        Child<Camera>(go, "Camera");
        var root = go.AddComponent<UI.Cards.Lists.ListRoot>();
        Set(root, "cardListPrefab", cardList);
        Set(root, "offsetRoot", Child<UIWidget>(go, "Offset").transform);
        Set(go.AddComponent<UI.Cards.Lists.InstanceController>(), "type", CardColumnType.Experience);
        Clip(go, "intro", 0.2f, "Activate");
      });
      Prefab("_Cards/Card Element", go => { });
      t.Boot();
      foreach (var title in new[] { "Delta", "Alpha", "Charlie", "Bravo" })
        CardManager.experiences.Add(new GeneralCard(title[0], null, title, null, null, null, null, GlobalDataKeys.ShareType.NONE, null, false, false, null, null));
      UIManager.ChangeMenuState("AR");
      // The input camera is disabled while a transition runs, so the helper below waits for both
      // the menu button and the input before returning it.
      var input = GameObject.Find("UI Root/Camera").GetComponent<UICamera>();  // off while a transition runs
      Func<GameObject> menuButton = () => EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<ARMenuButton>() != null && input.enabled, 20f)
        ? UnityEngine.Object.FindObjectOfType<ARMenuButton>().gameObject : null;
      var menu = UnityEngine.Object.FindObjectOfType<ARMenu>();

      // Tier1: FlashLight (torch), Share (experience cards), Photo (sharing allowed), in descending type order.
      Assert.True(UICamera.Click(menuButton()));
      // Only buttons with an icon sprite set are included, ordered left to right by local x.
      Func<Tier, string[]> icons = tier => tier.GetComponentsInChildren<TierButton>().Where(b => b.icon.spriteName != null)
        .OrderBy(b => b.transform.localPosition.x).Select(b => b.icon.spriteName).ToArray();
      // The wait is for three icons, then one more second lets the intro finish before the order
      // is checked.
      Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<Tier1>() is Tier1 t1 && icons(t1).Length == 3, 20f));
      var tier1 = UnityEngine.Object.FindObjectOfType<Tier1>();
      EngineHost.RunFor(1f);
      Assert.Equal(new[] { "iconFlashlight", "iconShare", "iconCamera" }, icons(tier1));
      Assert.NotNull(tier1.GetComponentInChildren<TierButtonPhoto>());
      Assert.NotNull(tier1.GetComponentInChildren<TierButtonFlashlight>());

      // Share opens the card ring, one button per card, laid out by title.
      Assert.True(UICamera.Click(tier1.GetComponentInChildren<TierButtonShare>().gameObject));
      Func<Tier2, string[]> titles = tier => tier.GetComponentsInChildren<TierButton>().Where(b => b.card != null)
        .OrderBy(b => b.transform.localPosition.x).Select(b => b.GetComponentInChildren<UILabel>().text).ToArray();
      Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<Tier2>() is Tier2 t2 && titles(t2).Length == 4, 20f));
      var tier2 = UnityEngine.Object.FindObjectOfType<Tier2>();
      EngineHost.RunFor(1f);
      // The cards were added as Delta, Alpha, Charlie and Bravo, but the ring lays them out
      // alphabetically.
      Assert.Equal(new[] { "Alpha", "Bravo", "Charlie", "Delta" }, titles(tier2));
      Assert.Equal(ARMenuState.Tier2, menu.state);

      // A drag of 44 px over the 100 px ring turns it by 0.22, released it snaps to the next slot (1/6).
      var drag = tier2.GetComponent<DragRecognizer>();
      drag.RaiseDrag(ContinuousGesturePhase.Started, Vector2.zero, tier2.gameObject);
      drag.RaiseDrag(ContinuousGesturePhase.Updated, new Vector2(44, 0), tier2.gameObject);
      Assert.Equal(0.22f, tier2.localRotation, 3);
      drag.RaiseDrag(ContinuousGesturePhase.Ended, Vector2.zero, tier2.gameObject);
      // A turn of 0.22 is nearer to 1/6 (about 0.167) than to 2/6, so the release snaps it to 1/6.
      Assert.Equal(1f / 6, tier2.localRotation, 3);
      // A drag that starts off the ring, with the same finger, leaves it.
      drag.RaiseDrag(ContinuousGesturePhase.Started, Vector2.zero, tier1.gameObject);
      drag.RaiseDrag(ContinuousGesturePhase.Updated, new Vector2(44, 0), tier1.gameObject);
      Assert.Equal(1f / 6, tier2.localRotation, 3);

      // A card opens in the Experience card list; the rings close.
      Assert.True(UICamera.Click(tier2.GetComponentsInChildren<TierButton>().First(b => b.card != null && b.card.Title == "Bravo").gameObject));
      Assert.True(EngineHost.RunUntil(() => GameObject.Find("Experience ~ Card ~ " + (int)'B') is GameObject b && b.transform.childCount == 1, 20f));
      Assert.Equal("ARMenuCard", UIManager.CurrentState);
      // Destroyed rings compare as false through Unity's object equality, so the wait ends once
      // both rings are gone.
      Assert.True(EngineHost.RunUntil(() => !tier1 && !tier2, 20f));

      // With one card left, Share goes straight to it.
      foreach (var card in CardManager.experiences.cards.Where(c => c.Title != "Alpha").ToArray()) CardManager.experiences.Remove(card);
      menu.SendMessage("Close");
      Assert.True(UICamera.Click(menuButton()));
      Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<TierButtonShare>() != null && input.enabled, 20f));
      Assert.True(UICamera.Click(UnityEngine.Object.FindObjectOfType<TierButtonShare>().gameObject));
      Assert.Equal(ARMenuState.Card, menu.state);
      Assert.Equal("Alpha", menu.card.Title);

      // With no cards, no torch and no sharing, the ring holds only Empty.
      UnityEngine.Object.FindObjectOfType<CardManager>().Configure(20, 0, true);
      typeof(TierButtonFlashlight).GetField("_flashLightAvailable", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);
      menu.SendMessage("Close");
      Assert.True(UICamera.Click(menuButton()));
      Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<TierButtonEmpty>() != null, 20f));
      Assert.Equal(new[] { "iconCard" }, icons(UnityEngine.Object.FindObjectOfType<Tier1>()));
      // The private static is cleared back to null, so false does not carry into later tests.
      typeof(TierButtonFlashlight).GetField("_flashLightAvailable", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
    }
  }

  [Fact]
  public void CarouselLaysOutTheColumnsTurnsSnapsAndSwitchesOnClickAndItsMenuHidesAndOpensAr()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      // The carousel: a 1280 wide background (1 degree of turn per pixel), the spawner with its rotator, and an
      // outro clip that closes the columns.
      Prefab("_AppMenu/_Main/Carousel Menu", go =>
      {
        go.AddComponent<CarouselMenu>();
        // At 1280 pixels wide with 1 degree of turn per pixel, a 30 px drag turns the carousel 30
        // degrees.
        Child<UIWidget>(go, "Background").width = 1280;
        var spawner = Child<ElementSpawner>(go, "Spawner").gameObject;
        spawner.AddComponent<Rotator>();
        spawner.AddComponent<DragRecognizer>();
        Clip(go, "intro", 0.2f);
        // The outro lasts 1 s, and its Close event at 0.5 s removes the columns while the carousel
        // still exists.
        Clip(go, "outro", 1f, "Close");
        Clip(go, "hide", 0.2f).wrapMode = WrapMode.ClampForever;
      });
      Prefab("_AppMenu/_Main/Card Column", go =>
      {
        go.AddComponent<BoxCollider>();
        Child<UILocalize>(go, "Label").gameObject.AddComponent<UILabel>();
        go.AddComponent<Element>();
        Clip(go, "intro", 0.2f, "FinishedIntro");
      });
      var app = t.Boot();
      ElementSpawner.startingCardColumn = CardColumnType.Favorites;
      UIManager.ChangeMenuState("CarouselMenu");
      // The column at the front sits at x 0 with full scale.
      Func<string> front = () => UnityEngine.Object.FindObjectsOfType<Element>()
        .Where(e => Math.Abs(e.transform.parent.localPosition.x) < 0.01f && e.transform.localScale.x > 0.99f)
        .Select(e => e.GetComponentInChildren<UILocalize>().key).FirstOrDefault();
      Assert.True(EngineHost.RunUntil(() => front() == "favorites", 20f), front());
      // The static is reset once the carousel has started on Favorites.
      ElementSpawner.startingCardColumn = CardColumnType.Discover;
      var columns = UnityEngine.Object.FindObjectsOfType<Element>().OrderBy(e => e.transform.parent.localPosition.x).ToArray();
      Assert.Equal(new[] { "discover", "offers", "favorites" }, columns.Select(e => e.GetComponentInChildren<UILocalize>().key));
      // The leftmost column sits at -640 * cos 40°, about -490.3. 640 is half the 1280 background
      // width.
      Assert.Equal(-640 * Math.Cos(40 * Math.PI / 180), columns[0].transform.parent.localPosition.x, 1);

      // A drag of 30 px turns 30 degrees toward Discover; released it snaps to the nearer column, Offers.
      var drag = UnityEngine.Object.FindObjectOfType<Rotator>().GetComponent<DragRecognizer>();
      drag.RaiseDrag(ContinuousGesturePhase.Started, Vector2.zero, columns[0].gameObject);
      drag.RaiseDrag(ContinuousGesturePhase.Updated, new Vector2(30, 0), columns[0].gameObject);
      drag.RaiseDrag(ContinuousGesturePhase.Ended, Vector2.zero, columns[0].gameObject);
      // The 30 degree turn toward Discover ends nearer to Offers, so the release snaps Offers to
      // the front.
      Assert.True(EngineHost.RunUntil(() => front() == "offers", 5f), front());

      // A click on a column turns to it.
      Assert.True(UICamera.Click(columns[0].gameObject));
      Assert.True(EngineHost.RunUntil(() => front() == "discover", 5f), front());

      // Hide plays the hide clip forward, show plays it back.
      var carousel = UnityEngine.Object.FindObjectOfType<CarouselMenu>();
      carousel.HideMenu(true);
      EngineHost.RunFor(0.5f);
      // The 0.2 s hide clip is clamped at its end, so x stays at 0.2. Played back, it returns x to
      // 0.
      Assert.Equal(0.2f, carousel.transform.localPosition.x, 3);
      carousel.HideMenu(false);
      EngineHost.RunFor(0.5f);
      Assert.Equal(0f, carousel.transform.localPosition.x, 3);

      // Open AR: the app goes to AR; the carousel's outro closes the columns before it ends.
      carousel.OpenAR();
      // This first waits until the columns are gone while the carousel still exists, then until
      // the app is in AR and the carousel is destroyed.
      Assert.True(EngineHost.RunUntil(() => carousel && UnityEngine.Object.FindObjectsOfType<Element>().Length == 0, 20f));
      Assert.True(EngineHost.RunUntil(() => app.State == ApplicationManager.ApplicationState.AR && !carousel, 20f));
    }
  }
}
