/*
 * UI tests for the card columns and the lists that show them. CardPrefabs builds placeholder
 * prefabs from components and animation clips, registers them as resources before Boot, opens the
 * carousel menu, and reads which card IDs each list shows. CardTests serves card streams as files
 * the test server returns, boots the app, and drives clicks, flips, drags and pauses through
 * EngineHost and UICamera. It waits with RunUntil for content loads, animations and view
 * transitions to finish. Several helpers read or write private fields by name through reflection,
 * so renaming those fields breaks the tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UI.AppMenu;
using UI.AppMenu.Carousel;
using UI.Cards;
using UI.Cards.Element;
using UI.Cards.Element.Buttons;
using UI.Cards.Element.Content;
using UI.Cards.Element.Header;
using UI.Cards.Lists;
using UnityEngine;
using Xunit;

/// <summary>A carousel column for the rotator to turn to (the carousel's own elements are built by its spawner).</summary>
class Column : MonoBehaviour, IRotatorElement
{
  /// <summary>
  /// The id is the object's name. OpenCarousel names its columns "0", "1" and "2".
  /// </summary>
  public string id { get { return name; } }
  /// <summary>
  /// The rotate method handed back does nothing, so turning the rotator moves no column.
  /// </summary>
  public void Init(int index, float radius, float localAngle, Action<int> switchIndex, out Action<float> rotateMethod) { rotateMethod = a => { }; }
}

/// <summary>The card prefabs as placeholders: each holds the components the prefab carries and the code looks up, its
/// clips the events the code is reached from.</summary>
static class CardPrefabs
{
  public static void Set(object target, string field, object value)
  {
    // Walks from the runtime type up through its base types. DeclaredOnly on each level means
    // private fields of base classes are found too. The first match wins, so a derived field hides
    // a base field of the same name.
    for (var type = target.GetType(); type != null; type = type.BaseType)
    {
      var f = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
      if (f != null) { f.SetValue(target, value); return; }
    }
    // A field name that no type in the chain declares fails the test at once, naming the type and
    // the field.
    throw new MissingFieldException(target.GetType().Name, field);
  }

  public static GameObject Child(GameObject parent, string name)
  {
    var go = new GameObject(name);
    go.transform.parent = parent.transform;
    return go;
  }

  public static T Child<T>(GameObject parent, string name) where T : Component { return Child(parent, name).AddComponent<T>(); }

  /// <summary>A clip of the given length sending each named function at its time.</summary>
  public static void Clip(GameObject go, string name, float length, params (string function, float time)[] events)
  {
    var clip = new AnimationClip { name = name };
    // The curve starts and ends at 0, which gives the clip its length without moving the object.
    clip.SetCurve("", typeof(Transform), "localPosition.z", AnimationCurve.EaseInOut(0f, 0f, length, 0f));
    foreach (var e in events) clip.AddEvent(new AnimationEvent { functionName = e.function, time = e.time });
    (go.GetComponent<Animation>() ?? go.AddComponent<Animation>()).AddClip(clip, name);
  }

  /// <summary>
  /// The object is built while inactive. Under Unity's rules, components added to it do not run
  /// Awake or OnEnable until it is activated after registration.
  /// </summary>
  static GameObject Prefab(string name, Action<GameObject> build, string path)
  {
    var go = new GameObject(name);
    go.SetActive(false);
    build(go);
    Resources.Register(path, go);
    go.SetActive(true);
    return go;
  }

  /// <summary>Registers the card prefabs and "_AppMenu/_Main/Card Lists" (before Boot, so the start program keeps them).</summary>
  public static void Register()
  {
    Prefab("Card Element", CardElement, "_Cards/Card Element");
    foreach (var kind in new[] { typeof(CardContentGeneral), typeof(CardContentOffer), typeof(CardContentAR) })
      Prefab("Content", go => Content(go, kind), "_Cards/_ContentTypes/" + kind.Name.Replace("CardContent", "Content") + "Card");
    // One button prefab is made for each ButtonType from Link up to, but not including, Total.
    // Each is named after its value, for example "_Cards/_SubMenuButtons/Link".
    for (var type = ButtonType.Link; type < ButtonType.Total; type++)
      Prefab(type.ToString(), go => { go.AddComponent<UIPanel>(); go.AddComponent<BoxCollider>(); go.AddComponent<UIButton>(); Child<UILabel>(go, "Label"); },
        "_Cards/_SubMenuButtons/" + type);
    // The list prefab is a serialized field of ListRoot; registering it makes it an asset as the prefab is.
    var list = Prefab("Card List", CardList, "_Cards/Card List");
    Prefab("Card Lists", go =>
    {
      go.AddComponent<ViewElement>();
      Child<Camera>(go, "List Camera");
      var root = go.AddComponent<ListRoot>();
      Set(root, "cardListPrefab", list);
      Set(root, "offsetRoot", Child(go, "Offset").transform);
      go.AddComponent<ThumbnailManager>();
      // One InstanceController is made per column, in Discover, Offers, Favorites order, each with
      // its private type field set.
      foreach (var column in new[] { CardColumnType.Discover, CardColumnType.Offers, CardColumnType.Favorites })
        Set(go.AddComponent<InstanceController>(), "type", column);
      // Intro calls Activate at its start and outro calls Deactivate at its start.
      Clip(go, "intro", 0.2f, ("Activate", 0f));
      Clip(go, "outro", 0.2f, ("Deactivate", 0f));
    }, "_AppMenu/_Main/Card Lists");
  }

  /// <summary>The list prefab ListRoot instantiates: a clipped scroll view holding the CardList, its table and empty element.</summary>
  static void CardList(GameObject go)
  {
    go.AddComponent<ViewElement>();
    var scroll = Child(go, "Scroll");
    var panel = scroll.AddComponent<UIPanel>();
    panel.clipping = UIDrawCall.Clipping.SoftClip;
    // Soft clip with its centre at (0, -300) and a size of 600 by 800. The card tests check that
    // opening a card turns clipping off and closing turns it back on.
    panel.baseClipRegion = new Vector4(0, -300, 600, 800);
    scroll.AddComponent<UIScrollView>();
    scroll.AddComponent<PanelController>();
    var listGo = Child(scroll, "List");
    listGo.AddComponent<CardTable>();
    var list = listGo.AddComponent<CardList>();
    var empty = Child<EmptyCardElement>(listGo, "Empty");
    var elements = Child(empty.gameObject, "Elements");
    var label = Child<UILabel>(elements, "Label");
    Set(empty, "uiLocalize", label.gameObject.AddComponent<UILocalize>());
    Set(empty, "elementsGo", elements);
    // The show clip calls ActivateDisableElements at once. The empty test reads the Elements
    // child's active flag afterwards.
    Clip(empty.gameObject, "show", 0.2f, ("ActivateDisableElements", 0f));
    Set(list, "emptyCardElement", empty);
  }

  /// <summary>The card element: intro (Register), outro, and openFlip (the open/flip state machine's events).</summary>
  static void CardElement(GameObject go)
  {
    go.AddComponent<ViewElement>();
    go.AddComponent<CardElement>();
    go.AddComponent<UIPanel>();
    go.AddComponent<Rigidbody>();
    go.AddComponent<UIWidget>().height = 120;
    Clip(go, "intro", 0.1f, ("Register", 0f));
    Clip(go, "outro", 0.1f);
    // Events in the 0.6 s clip: BeginningOfOpenToFlip and StartUpdatingTable at 0, OpenToFlip at
    // about 0.167 s, FlipHalfDone at 0.4, and FlipEnd at the clip's end.
    Clip(go, "openFlip", 0.6f, ("BeginningOfOpenToFlip", 0f), ("StartUpdatingTable", 0f), ("OpenToFlip", 1 / 6f), ("FlipHalfDone", 0.4f), ("FlipEnd", 0.6f));
    // The Internal widget holds the header, the content slot and the sub-buttons, which are looked
    // up below it.
    var inner = Child<UIWidget>(go, "Internal").gameObject;
    var header = Child<CardHeader>(inner, "Header");
    header.gameObject.AddComponent<BoxCollider>();
    Set(header, "label", Child<UILabel>(header.gameObject, "Title"));
    var flip = Child<CardFlipButton>(header.gameObject, "Flip");
    Set(header, "flipButton", flip);
    var display = Child<ThumbnailDisplay>(header.gameObject, "Thumb");
    var thumb = Child<Thumbnail>(display.gameObject, "Thumbnail");
    Clip(thumb.gameObject, "fadeIn", 0.2f);
    Child<CardContentController>(inner, "Content");
    var buttons = Child<CardSubButtons>(inner, "Buttons");
    Set(buttons, "grid", buttons.gameObject.AddComponent<UIGrid>());
  }

  /// <summary>A content prefab: its panel, front and back faces, texture, description, and the back button's subscriber.</summary>
  static void Content(GameObject go, Type kind)
  {
    go.AddComponent<UIPanel>();
    var content = (CardContent)go.AddComponent(kind);
    var front = Child(go, "Front");
    Set(content, "frontContent", front);
    Set(content, "backContent", Child(go, "Back"));
    Set(content, "frontTexture", Child<UITexture>(front, "Texture"));
    Set(content, "description", Child<UILabel>(front, "Description"));
    // Only the AR content gets a back texture. It goes under the Back child, found by the name
    // given it just above.
    if (content is CardContentAR) Set(content, "backTexture", Child<UITexture>(go.transform.Find("Back").gameObject, "Texture"));
    var cancel = go.AddComponent<CancelButtonSubscriber>();
    cancel.enabled = false;
    // The subscriber starts disabled, and its click calls CloseContent. Open uses its enabled flag
    // as the sign that the card stands open.
    cancel.onClick.Add(new EventDelegate(content, "CloseContent"));
  }

  /// <summary>Opens the carousel screen (with a carousel rotator, so headers may open cards) and waits for the lists.</summary>
  public static CardList[] OpenCarousel()
  {
    // Waits for any earlier transition to end before building the carousel and changing the menu
    // state.
    Assert.True(EngineHost.RunUntil(() => !UIManager.Transitioning, 20f));
    var carousel = new GameObject("Carousel");
    carousel.AddComponent<UIWidget>().width = 1280;
    carousel.AddComponent<BoxCollider>();
    var rotator = Child<Rotator>(carousel, "Rotator");
    rotator.gameObject.AddComponent<DragRecognizer>();
    // Three columns, named 0 to 2, are created before FindElements so the rotator collects them.
    for (int i = 0; i < 3; i++) Child<Column>(rotator.gameObject, i.ToString());
    rotator.FindElements();
    UIManager.ChangeMenuState("CarouselMenu");
    // The state change instantiates the three lists, one per InstanceController. The wait also
    // covers the transition into the menu.
    Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectsOfType<CardList>().Length == 3 && !UIManager.Transitioning, 20f));
    return UnityEngine.Object.FindObjectsOfType<CardList>();
  }

  /// <summary>No view transition runs (they block input while they do).</summary>
  public static bool Settled() { return GameObject.Find("UI Root/Camera").GetComponent<UICamera>().enabled && !UIManager.Transitioning; }

  /// <summary>The IDs of the cards a list shows, top first.</summary>
  public static int[] Shown(CardList list)
  {
    // Elements with no card are skipped. Rows go down the list with falling local y, so sorting by
    // y descending gives the top card first.
    return list.GetComponentsInChildren<CardElement>().Where(e => e.card != null)
      .OrderByDescending(e => e.transform.parent.localPosition.y).Select(e => e.card.ID).ToArray();
  }
}

public class CardTests
{
  /// <summary>Serves a new card stream, dated later than the cached one.</summary>
  static void Serve(TestApp t, string text)
  {
    // Path of the served card stream inside the test folder.
    var file = Path.Combine(t.Folder, "content", "mobile", "v1", "cards", "mobile_app", "1");
    var date = File.GetLastWriteTimeUtc(file).AddMinutes(1);
    File.WriteAllText(file, text);
    // The write time is set after writing, because writing resets it. Each call moves the file one
    // minute past its previous time, whatever the clock says.
    File.SetLastWriteTimeUtc(file, date);
  }

  /// <summary>Serves the card stream before the app boots.</summary>
  static void Stream(TestApp t, params string[] cards)
  {
    // Writes the stream as a JSON array with no change of date. The tests use it before Boot.
    File.WriteAllText(Path.Combine(t.Folder, "content", "mobile", "v1", "cards", "mobile_app", "1"), "[" + string.Join(",", cards) + "]");
  }

  /// <summary>A card with images on the test server (the thumbnail names the image).</summary>
  static string Card(TestApp t, string type, int id, int rank, string more = "", string thumb = "card1.png")
  {
    string image = t.Server.BaseUrl + "/mobile/v1/images/";
    // For example, Card(t, "GeneralCard", 1, 3) gives id 1, rank 3, title "c1" and description
    // "d1". `more` is inserted raw before the closing brace, so it must begin with a comma.
    return "{\"type\":\"" + type + "\",\"id\":" + id + ",\"rank\":" + rank + ",\"title\":\"c" + id + "\",\"canFavourite\":true,\"canPrint\":true," +
      "\"thumbImageUrl\":\"" + image + thumb + "\",\"previewUrl\":\"" + image + "card1.png\",\"imageFullUrl\":\"" + image + "card2.png\"," +
      "\"description\":\"d" + id + "\",\"shareTypes\":\"ALL\",\"shareUrl\":\"" + image + "card1.png\"" + more + "}";
  }

  /// <summary>
  /// Single requires exactly one list of the given type.
  /// </summary>
  static CardList List(CardList[] lists, CardColumnType type) { return lists.Single(l => l.listType == type); }

  static CardElement Element(CardList list, int id) { return list.GetComponentsInChildren<CardElement>().Single(e => e.card.ID == id); }

  /// <summary>
  /// Matches on the end of the name and includes inactive buttons, so buttons on the hidden back
  /// are found too.
  /// </summary>
  static GameObject Button(CardElement element, string name) { return element.GetComponentsInChildren<UIButton>(true).Single(b => b.name.EndsWith(name)).gameObject; }

  /// <summary>Clicks the header and waits until the content has loaded and the card stands open.</summary>
  static void Open(CardElement element)
  {
    Assert.True(UICamera.Click(element.GetComponentInChildren<CardHeader>().gameObject));
    // The null-conditional covers the time before the content prefab has loaded and no subscriber
    // exists yet.
    Assert.True(EngineHost.RunUntil(() => element.GetComponentInChildren<CancelButtonSubscriber>()?.enabled == true && !element.animation.isPlaying && CardPrefabs.Settled(), 20f));
  }

  static void Flip(CardElement element)
  {
    Assert.True(UICamera.Click(element.GetComponentInChildren<CardFlipButton>().gameObject));
    // Waits only for the element's animation to stop, not for transitions to end.
    Assert.True(EngineHost.RunUntil(() => !element.animation.isPlaying, 5f));
  }

  /// <summary>Runs the action and returns what the app wrote to the console meanwhile.</summary>
  static string Console(Action action)
  {
    var was = System.Console.Out;
    var log = new StringWriter();
    System.Console.SetOut(log);
    // The previous writer is put back even if the action throws.
    try { action(); } finally { System.Console.SetOut(was); }
    return log.ToString();
  }

  /// <summary>
  /// Rank equals id. This compact card is served through Serve for the stream-fetch test.
  /// </summary>
  static string Card(string type, int id) { return "{\"type\":\"" + type + "\",\"id\":" + id + ",\"rank\":" + id + ",\"title\":\"c" + id + "\",\"canFavourite\":true}"; }

  [Fact]
  public void CardStreamFillsColumnsAndIsFetchedAgainOnResumeAndWhenTheNetworkReturns()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      var config = Path.Combine(Application.streamingAssetsPath, "appconfig.json");
      // Polling connectivity every 100 instead of 5000 lets the retry below happen quickly.
      File.WriteAllText(config, File.ReadAllText(config).Replace("\"checkConnectivityInterval\": 5000", "\"checkConnectivityInterval\": 100"));
      t.Boot();
      Assert.True(EngineHost.RunUntil(() => CardManager.discover.cards.Count > 0 && CardManager.offers.cards.Count > 0, 20f));
      // The default stream holds one discover card, id 1, and one offer card.
      Assert.Equal(new[] { 1 }, CardManager.discover.cards.Select(c => c.ID));
      Assert.IsType<OfferCard>(Assert.Single(CardManager.offers.cards));
      int changes = 0;
      CardManager.discover.listChangedEvent += c => changes++;

      // Favourites are stored in PlayerPrefs and compared by value with the stream's cards.
      CardManager.favorites.Add(CardManager.discover.cards[0]);
      // The stored value holds the card's data, checked by a text it contains.
      Assert.Contains("Welcome", PlayerPrefs.GetString(GlobalDataKeys.PlayerPrefKeys.FAVOURITES_KEY));

      // Unchanged stream on resume: the column is not replaced; changed one: replaced, sorted by id, offers split off.
      EngineHost.Pause(true); EngineHost.Pause(false);
      EngineHost.RunFor(2f);
      Assert.Equal(0, changes);
      // Served: general 5, offer 4, video 3, and an unknown type "Nope" 6. Discover becomes [3,
      // 5], the unknown card is dropped, and the offer goes to its own column.
      Serve(t, "[" + Card("GeneralCard", 5) + "," + Card("OfferCard", 4) + "," + Card("VideoCard", 3) + "," + Card("Nope", 6) + "]");
      EngineHost.Pause(true); EngineHost.Pause(false);
      Assert.True(EngineHost.RunUntil(() => changes == 1, 20f));
      Assert.Equal(new[] { 3, 5 }, CardManager.discover.cards.Select(c => c.ID));
      Assert.Equal(new[] { 4 }, CardManager.offers.cards.Select(c => c.ID));

      // A failed fetch (a stream that does not parse) is retried once full connectivity returns.
      Serve(t, "not json");
      EngineHost.Pause(true); EngineHost.Pause(false);
      // Reads IOManager's private static instance and then that instance's connectivityProvider
      // field.
      var provider = typeof(IOManager).GetField("connectivityProvider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(typeof(IOManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
      // True once a CardManager handler is subscribed to the provider's private
      // connectivityChanged delegate, which means the failed fetch is waiting.
      Func<bool> waitsToRetry = () => (provider.GetType().GetField("connectivityChanged", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(provider) as Delegate)?.GetInvocationList().Any(d => d.Target is CardManager) == true;
      Assert.True(EngineHost.RunUntil(waitsToRetry, 20f), "the failed fetch waits for connectivity");
      Serve(t, "[" + Card("GeneralCard", 7) + "]");
      // Reachability drops for a second and then comes back. The return makes the app fetch the
      // newly served card 7.
      Application.internetReachability = NetworkReachability.NotReachable;
      EngineHost.RunFor(1f);
      Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
      Assert.True(EngineHost.RunUntil(() => changes == 2, 20f));
      Assert.Equal(new[] { 7 }, CardManager.discover.cards.Select(c => c.ID));
    }
  }

  /// <summary>A video experience of the target JSON carrying its card.</summary>
  static string CardExperience(string key, int id)
  {
    // Single-quoted JSON for one video experience. The key names the experience, its video file
    // and its card, and id is the card's ID.
    return "'" + key + "':{'$type':'Targets.Chapters.Experiences.VideoExperience, Assembly-CSharp','name':'" + key + "','url':'{base}/" + key +
      ".mp4','startOptions':{'option':'TapToPlay'},'card':{'type':'VideoCard','id':" + id + ",'title':'c" + id + "','videoUrl':'{base}/" + key + ".mp4'}}";
  }

  [Fact]
  public void TheExperienceColumnHoldsTheCardsOfTheFoundTargetsActiveExperiences()
  {
    using (var t = new TestApp())
    {
      var run = new ARRun(t);
      // Two small video files are served for the experiences.
      foreach (var k in new[] { "a", "b" }) run.Serve(k + ".mp4", new byte[64]);
      run.Show("cards", "{'targetID':'cards','chapters':[{'experienceKeys':['a']},{'experienceKeys':['b']}],'experiences':{" +
        CardExperience("a", 11) + "," + CardExperience("b", 12) + "}}");
      // Chapter 0 shows experience a, so the column holds only its card, 11, tied to that
      // experience.
      run.Run(() => run.Idle && run.Shown("a"), "chapter 0 shown");
      var card = Assert.Single(CardManager.experiences.cards);
      Assert.True(card is VideoCard && card.ID == 11 && card.Experience == run.Experience("a"));

      // Changing the chapter swaps the column to chapter 1's card, 12.
      run.Target.ChangeChapterIndex(1);
      run.Run(() => run.Idle && run.Shown("b"), "chapter 1 shown");
      Assert.Equal(new[] { 12 }, CardManager.experiences.cards.Select(c => c.ID));
      // Losing the target empties the column, and finding it again restores the card.
      run.InView(false);
      run.Run(() => run.Idle && !run.Shown("b"), "lost target's chapter disabled");
      Assert.Empty(CardManager.experiences.cards);
      run.InView(true);
      run.Run(() => run.Idle && run.Shown("b"), "found again");
      Assert.Equal(new[] { 12 }, CardManager.experiences.cards.Select(c => c.ID));
    }
  }

  [Fact]
  public void CardListsShowEachColumnRankedWithoutFavouritesAndTheEmptyText()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      // Ranks: card 2 is first, video card 3 second, card 1 third.
      Stream(t, Card(t, "GeneralCard", 1, 3), Card(t, "GeneralCard", 2, 1), Card(t, "VideoCard", 3, 2));
      CardPrefabs.Register();
      t.Boot();
      Assert.True(EngineHost.RunUntil(() => CardManager.discover.cards.Count == 3, 20f));
      // The stream's cards are sorted by ID, so index 2 is card 3.
      CardManager.favorites.Add(CardManager.discover.cards[2]);
      var lists = CardPrefabs.OpenCarousel();
      var discover = List(lists, CardColumnType.Discover);
      Assert.True(EngineHost.RunUntil(() => CardPrefabs.Shown(discover).Length == 2 && CardPrefabs.Settled(), 20f));
      // Discover shows the cards by rank without the favourite: 2 above 1.
      Assert.Equal(new[] { 2, 1 }, CardPrefabs.Shown(discover));
      // Each card's row is named column, "Card" and ID.
      Assert.Equal("Discover ~ Card ~ 2", discover.GetComponentsInChildren<CardElement>().Single(e => e.card.ID == 2).transform.parent.name);
      Assert.Equal(new[] { 3 }, CardPrefabs.Shown(List(lists, CardColumnType.Favorites)));
      var offers = List(lists, CardColumnType.Offers);
      Assert.Empty(CardPrefabs.Shown(offers));
      var empty = offers.GetComponentInChildren<EmptyCardElement>();
      // The empty Offers list shows the localized emptyOffers text, while Discover's empty
      // elements stay hidden.
      Assert.Equal(Localization.Localize("emptyOffers"), empty.GetComponentInChildren<UILabel>().text);
      Assert.False(discover.GetComponentInChildren<EmptyCardElement>().transform.Find("Elements").gameObject.activeSelf);
    }
  }

  [Fact]
  public void CardOpensWithItsContentFlipsToTheBackAndClosesToAllCards()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      Stream(t, Card(t, "GeneralCard", 1, 1), Card(t, "GeneralCard", 2, 2));
      CardPrefabs.Register();
      t.Boot();
      var discover = List(CardPrefabs.OpenCarousel(), CardColumnType.Discover);
      Assert.True(EngineHost.RunUntil(() => CardPrefabs.Shown(discover).Length == 2 && CardPrefabs.Settled(), 20f));
      var element = discover.GetComponentsInChildren<CardElement>().Single(e => e.card.ID == 1);
      // The panel of the scroll view that holds the list, whose clipping opening and closing
      // change.
      var panel = discover.transform.parent.GetComponent<UIPanel>();

      // Open: the other cards close, the content of the card's kind loads (texture, description) and opens.
      Assert.True(UICamera.Click(element.GetComponentInChildren<CardHeader>().gameObject));
      Assert.True(EngineHost.RunUntil(() => element.GetComponentInChildren<CardContentGeneral>() != null, 20f));
      var content = element.GetComponentInChildren<CardContentGeneral>();
      var front = content.transform.Find("Front");
      Assert.True(EngineHost.RunUntil(() => front.GetComponentInChildren<UITexture>().mainTexture != null && !element.animation.isPlaying, 20f));
      Assert.Equal("d1", front.GetComponentInChildren<UILabel>().text);
      // Open: only this card is shown, the menu state is CarouselMenuCard, clipping is off, and
      // the thumbnail is hidden.
      Assert.Equal(new[] { 1 }, CardPrefabs.Shown(discover));
      Assert.Equal("CarouselMenuCard", UIManager.CurrentState);
      Assert.Equal(UIDrawCall.Clipping.None, panel.clipping);
      Assert.True(front.gameObject.activeSelf);
      Assert.False(element.GetComponentInChildren<ThumbnailDisplay>(true).gameObject.activeSelf);

      // Flip shows the back (and its buttons), flipping again the front.
      var flip = element.GetComponentInChildren<CardFlipButton>().gameObject;
      var favourite = element.GetComponentsInChildren<UIButton>(true).Single(b => b.name.EndsWith(" AddToFavorites")).gameObject;
      // The favourite button is on the back, so it is inactive while the front shows.
      Assert.False(favourite.activeSelf);
      Assert.True(UICamera.Click(flip));
      Assert.True(EngineHost.RunUntil(() => content.transform.Find("Back").gameObject.activeSelf && !element.animation.isPlaying, 5f));
      Assert.False(front.gameObject.activeSelf);
      Assert.True(favourite.activeSelf);
      Assert.True(UICamera.Click(flip));
      Assert.True(EngineHost.RunUntil(() => front.gameObject.activeSelf && !element.animation.isPlaying, 5f));

      // Back closes the card: all cards return, clipped again.
      new GameObject("Back").AddComponent<CancelButton>().SendMessage("OnClick");
      Assert.True(EngineHost.RunUntil(() => CardPrefabs.Shown(discover).Length == 2 && !UIManager.Transitioning, 20f));
      Assert.Equal(new[] { 1, 2 }, CardPrefabs.Shown(discover));
      Assert.Equal("CarouselMenu", UIManager.CurrentState);
      Assert.Equal(UIDrawCall.Clipping.SoftClip, panel.clipping);
      // Closing destroys the content, and Unity's overloaded == reports a destroyed object as
      // null.
      Assert.True(content == null);
    }
  }

  [Fact]
  public void ListsSitSideBySideTheCameraFollowsTheCarouselAndVerticalDragsStopTheListDrag()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      CardPrefabs.Register();
      t.Boot();
      var lists = CardPrefabs.OpenCarousel();
      // Each list's grandparent is named by index and column, in that order.
      Assert.Equal(new[] { "0 Discover", "1 Offers", "2 Favorites" }, lists.OrderBy(l => l.listType).Select(l => l.transform.parent.parent.name));
      // Columns are 1000 apart, so Offers, the second column, sits at x 1000.
      Assert.Equal(1000f, List(lists, CardColumnType.Offers).transform.parent.parent.localPosition.x);

      // A horizontal carousel drag stops the lists' scrolling, turns the camera with it, and snaps to the nearest column.
      var carousel = GameObject.Find("Carousel");
      var drag = carousel.GetComponentInChildren<DragRecognizer>();
      var scroll = lists[0].transform.parent.GetComponent<UIScrollView>();
      drag.RaiseDrag(ContinuousGesturePhase.Started, Vector2.zero, carousel);
      drag.RaiseDrag(ContinuousGesturePhase.Updated, new Vector2(-30, 0), carousel);
      Assert.False(scroll.enabled);
      // After the -30 drag update the scroll view is disabled and the camera stands at 1200.
      Assert.Equal(1200f, ListRoot.guiCamera.transform.localPosition.x, 1);
      drag.RaiseDrag(ContinuousGesturePhase.Ended, Vector2.zero, carousel);
      // When the drag ends, scrolling comes back on and the camera settles on 1000, the Offers
      // column.
      Assert.True(EngineHost.RunUntil(() => scroll.enabled && Mathf.Abs(ListRoot.guiCamera.transform.localPosition.x - 1000f) < 0.05f, 5f), "snapped to Offers");

      // The card drag controller gives up (collider and recognizer off) on a mostly vertical move, in either direction.
      var go = new GameObject("Card Drag");
      // Built inactive so gui3DCamera is set before the components activate. The raycaster then
      // uses only that camera.
      go.SetActive(false);
      var collider = go.AddComponent<BoxCollider>();
      var recognizer = go.AddComponent<DragRecognizer>();
      go.AddComponent<ScreenRaycaster>();
      var controller = go.AddComponent<CardDragController>();
      CardPrefabs.Set(controller, "gui3DCamera", ListRoot.guiCamera);
      go.SetActive(true);
      Assert.Same(ListRoot.guiCamera, go.GetComponent<ScreenRaycaster>().Cameras.Single());
      recognizer.RaiseDrag(ContinuousGesturePhase.Started, Vector2.zero, go);
      // The move (-20, 5) is mostly horizontal, so the controller and collider stay on.
      recognizer.RaiseDrag(ContinuousGesturePhase.Updated, new Vector2(-20, 5), go);
      Assert.True(controller.enabled && collider.enabled);
      // The move (2, -20) is mostly vertical, so the controller, collider and recognizer all turn
      // off.
      recognizer.RaiseDrag(ContinuousGesturePhase.Updated, new Vector2(2, -20), go);
      Assert.False(controller.enabled || collider.enabled || recognizer.enabled);
      // Enabling the controller turns the collider and recognizer back on.
      controller.enabled = true;
      Assert.True(collider.enabled && recognizer.enabled);

      // A destroyed list root no longer follows the carousel.
      var root = UnityEngine.Object.FindObjectOfType<ListRoot>();
      UnityEngine.Object.Destroy(root.gameObject);
      // One frame lets the destruction take effect before the rotator's private
      // externalRotateEvent is read.
      EngineHost.RunFrame();
      var turned = (Delegate)typeof(Rotator).GetField("externalRotateEvent", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(carousel.GetComponentInChildren<Rotator>());
      Assert.DoesNotContain(turned.GetInvocationList(), d => ReferenceEquals(d.Target, root));
    }
  }

  [Fact]
  public void FavouriteButtonsMoveCardsBetweenColumnsAndALinkedCardOpensInFavourites()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      // Card 1 links to card 2 through cardIds. Card 2 is an offer with an expiration and an offer
      // code.
      Stream(t, Card(t, "GeneralCard", 1, 1, ",\"cardIds\":[2]"), Card(t, "OfferCard", 2, 2, ",\"expiration\":\"2030-12-31\",\"offerCode\":\"TEN\""), Card(t, "GeneralCard", 3, 3));
      CardPrefabs.Register();
      t.Boot();
      var lists = CardPrefabs.OpenCarousel();
      CardList discover = List(lists, CardColumnType.Discover), offers = List(lists, CardColumnType.Offers), favourites = List(lists, CardColumnType.Favorites);
      Assert.True(EngineHost.RunUntil(() => CardPrefabs.Shown(offers).Length == 1 && CardPrefabs.Shown(discover).Length == 2 && CardPrefabs.Settled(), 20f));
      var offer = Element(offers, 2);
      // The offer's buttons show "Expires " and "Code " followed by the stream's values.
      Assert.Equal("Expires 2030-12-31", Button(offer, " ExpireDate").GetComponentInChildren<UILabel>(true).text);
      Assert.Equal("Code TEN", Button(offer, " OfferCode").GetComponentInChildren<UILabel>(true).text);

      // Add to favourites (on the back): the card leaves Offers for Favorites.
      Open(offer);
      Flip(offer);
      Assert.True(UICamera.Click(Button(offer, " AddToFavorites")));
      Assert.True(EngineHost.RunUntil(() => CardPrefabs.Shown(favourites).Length == 1 && CardPrefabs.Shown(offers).Length == 0 && CardPrefabs.Settled(), 20f));
      Assert.Equal(new[] { 2 }, CardManager.favorites.cards.Select(c => c.ID));

      // The general card's button for card 2 closes it and opens card 2 in Favorites, the carousel turned there.
      var general = Element(discover, 1);
      Open(general);
      Flip(general);
      // The link button's name ends with the linked card's ID.
      Assert.True(UICamera.Click(Button(general, "2")));
      Assert.True(EngineHost.RunUntil(() => favourites.GetComponentInChildren<CardContentOffer>() != null && CardPrefabs.Settled(), 20f));
      var opened = Element(favourites, 2);
      // The camera reaching 2000 means the carousel turned to Favorites, the third column.
      Assert.True(EngineHost.RunUntil(() => !opened.animation.isPlaying && ListRoot.guiCamera.transform.localPosition.x == 2000f && opened.GetComponentInChildren<CardFlipButton>() != null, 20f));
      // The list the link came from shows all its cards again, clipped.
      Assert.True(EngineHost.RunUntil(() => CardPrefabs.Shown(discover).Length == 2, 20f));
      Assert.NotEqual(UIDrawCall.Clipping.None, discover.transform.parent.GetComponent<UIPanel>().clipping);

      // Remove from favourites: back to Offers.
      Flip(opened);
      Assert.True(UICamera.Click(Button(opened, " DeleteFromFavorites")));
      Assert.True(EngineHost.RunUntil(() => CardPrefabs.Shown(offers).Length == 1 && CardPrefabs.Shown(favourites).Length == 0, 20f));
      Assert.Empty(CardManager.favorites.cards);
    }
  }

  [Fact]
  public void AHeaderWithoutACardSetsUpWithNoThumbnailToLoad()
  {
    using (new TestApp())
    {
      var header = CardPrefabs.Child<CardHeader>(new GameObject("Card"), "Header");
      CardPrefabs.Set(header, "label", CardPrefabs.Child<UILabel>(header.gameObject, "Title"));
      CardPrefabs.Set(header, "flipButton", CardPrefabs.Child<CardFlipButton>(header.gameObject, "Flip"));
      CardPrefabs.Child<Thumbnail>(CardPrefabs.Child<ThumbnailDisplay>(header.gameObject, "Thumb").gameObject, "Thumbnail");
      Action<CardState> switchStates;
      // With a null card and no-op callbacks, Initialize must still hand back a state switch.
      header.Initialize(null, () => { }, () => { }, () => true, destroy => { }, out switchStates);
      Assert.NotNull(switchStates);
    }
  }

  [Fact]
  public void ShareAndScanButtonsShareTheCardAndGoToAR()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      // The back shows the same image as the front: one address twice in the card's downloads.
      string image = t.Server.BaseUrl + "/mobile/v1/images/card1.png";
      // videoPreviewUrl is the same address as the card's other images.
      Stream(t, Card(t, "ARCard", 1, 1, ",\"videoPreviewUrl\":\"" + image + "\""));
      CardPrefabs.Register();
      var app = t.Boot();
      var discover = List(CardPrefabs.OpenCarousel(), CardColumnType.Discover);
      Assert.True(EngineHost.RunUntil(() => CardPrefabs.Shown(discover).Length == 1 && CardPrefabs.Settled(), 20f));
      var card = Element(discover, 1);
      Open(card);
      // On the front, Share is active and Scan is hidden.
      Assert.True(Button(card, " Share").activeSelf);
      Assert.False(Button(card, " Scan").activeSelf);
      Flip(card);
      // The click on Share writes "Show Share Panel: " and the share address to the console.
      Assert.Contains("Show Share Panel: " + t.Server.BaseUrl + "/mobile/v1/images/card1.png", Console(() => UICamera.Click(Button(card, " Share"))));
      Assert.True(UICamera.Click(Button(card, " Scan")));
      // Scan moves the app to its AR state.
      Assert.True(EngineHost.RunUntil(() => app.State == ApplicationManager.ApplicationState.AR, 20f));
    }
  }

  [Fact]
  public void VisibleThumbnailsLoadThenTheNearestSixteenOthersAndAFailedOneDropsItsCard()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      // 20 cards ranked top down; the third one's thumbnail is missing on the server, and it is a favourite.
      Stream(t, Enumerable.Range(1, 20).Select(i => Card(t, "GeneralCard", i, i, "", i == 3 ? "missing.png" : "card1.png")).ToArray());
      CardPrefabs.Register();
      t.Boot();
      Assert.True(EngineHost.RunUntil(() => CardManager.discover.cards.Count == 20, 20f));
      // Index 2 of the ID-sorted cards is card 3.
      CardManager.favorites.Add(CardManager.discover.cards[2]);
      var lists = CardPrefabs.OpenCarousel();
      CardList discover = List(lists, CardColumnType.Discover);
      Func<int, bool> loaded = id => Element(discover, id).GetComponentInChildren<Thumbnail>(true).loaded;
      // The failed thumbnail drops card 3 from Discover, leaving 19 shown. It stays a favourite
      // but Favorites shows nothing.
      Assert.True(EngineHost.RunUntil(() => CardPrefabs.Shown(discover).Length == 19 && !CardManager.discover.Contains(3) && CardPrefabs.Settled(), 20f));
      Assert.Contains(CardManager.favorites.cards, c => c.ID == 3);
      Assert.Empty(CardPrefabs.Shown(List(lists, CardColumnType.Favorites)));

      // Two cards in view: they and the 16 nearest others keep their thumbnails, the farthest loses it.
      var panel = discover.transform.parent.GetComponent<UIPanel>();
      panel.baseClipRegion = new Vector4(0, 0, 600, 200);
      panel.transform.localPosition = Vector3.zero;
      panel.clipOffset = Vector2.zero;
      // Cards 1 to 19 without 3 make 18 loaded thumbnails: 2 in view plus 16 nearest. Card 20 is
      // left unloaded.
      Assert.True(EngineHost.RunUntil(() => !loaded(20) && Enumerable.Range(1, 19).Where(i => i != 3).All(loaded), 20f));

      // Scrolled to the end: the last card loads, the first (now farthest) is unloaded.
      float end = -Element(discover, 20).transform.parent.localPosition.y;
      panel.transform.localPosition = new Vector3(0, end, 0);
      panel.clipOffset = new Vector2(0, -end);
      Assert.True(EngineHost.RunUntil(() => loaded(20) && !loaded(1), 20f));
      // 17 of cards 2 to 19 stay loaded, which with card 20 makes 18 again.
      Assert.True(Enumerable.Range(2, 18).Where(i => i != 3).All(loaded));
    }
  }

  [Fact]
  public void PrintButtonFetchesTheCardImagesAndOpensThePrintReview()
  {
    using (var t = new TestApp())
    {
      t.StartServer();
      Stream(t, Card(t, "GeneralCard", 1, 1));
      CardPrefabs.Register();
      t.Boot();
      // The review behaviour is created first so it receives the images the print button fetches.
      var review = new GameObject("Review").AddComponent<ReviewBehavior>();
      var discover = List(CardPrefabs.OpenCarousel(), CardColumnType.Discover);
      Assert.True(EngineHost.RunUntil(() => CardPrefabs.Shown(discover).Length == 1 && CardPrefabs.Settled(), 20f));
      var card = Element(discover, 1);
      Open(card);
      Flip(card);
      Assert.True(UICamera.Click(Button(card, " Print")));
      // The message shown on failure is the current menu state.
      Assert.True(EngineHost.RunUntil(() => UIManager.CurrentState == "ShowPrint" && review.texture != null, 20f), UIManager.CurrentState);
      Assert.Equal(IOManager.GetLocalPath(card.card.PreviewURL), review.pathToImageFile);
      // The review shows the preview image's local copy and prints the full image's local copy.
      Assert.Equal(IOManager.GetLocalPath(card.card.FullImageUrl), review.PrintImageFile);
    }
  }
}
