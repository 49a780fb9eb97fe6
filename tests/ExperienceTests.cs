/*
 * Integration tests for AR experiences: each test boots a TestApp, wraps it in an ARRun, serves
 * media or image bytes, shows a target whose JSON lists chapters and typed experiences, then steps
 * frames until a condition holds. The tests check what the experience builds under the target, how
 * it reacts to taps, drags, tracking loss and app pauses, and which analytics events reach the
 * test server. VideoPlayerHelper.DefaultLength is a static shared by every test, so
 * WithMediaLength sets it and restores it around a whole test.
 */
using System.IO;
using System.Linq;
using Experience.SlideShow;
using Targets.Chapters.Assets;
using System.Text.Json;
using UnityEngine;
using Xunit;

public class ExperienceTests
{
  /// <summary>Analytics events of that name that reached the server (flushed each frame until there are count).</summary>
  static JsonElement[] Posted(ARRun run, string name, int count = 1)
  {
    // Posts with null Data are skipped. Each remaining body is parsed as a JSON array of events,
    // and only the "properties" object of events whose "event" name matches is kept.
    System.Func<JsonElement[]> posted = () => run.T.Server.AnalyticsPosts.Where(p => p.Data != null)
      .SelectMany(p => JsonDocument.Parse(p.Data).RootElement.EnumerateArray())
      .Where(e => e.GetProperty("event").GetString() == name).Select(e => e.GetProperty("properties")).ToArray();
    // Analytics are queued, so each polled frame forces a flush before counting. The wait ends
    // once at least count matching events have arrived.
    run.Run(() => { run.App.GetAnalyticsManager().ForceEventFlush(); return posted().Length >= count; }, name + " posted");
    // The query runs again after the wait, so the result holds every matching event so far and can
    // be longer than count.
    return posted();
  }

  [Fact]
  public void AnARExperiencesBundleIsFetchedDecompressedAndPlacedOnTheTarget()
  {
    using (var t = new TestApp())
    {
      var run = new ARRun(t);
      // The bundle is served LZMA-compressed, so the test exercises the fetch and the
      // decompression before placement.
      run.Serve("robot.unity3d", TestApp.Lzma(new byte[4096]));
      run.Show("ar", "{'targetID':'ar','chapters':[{'experienceKeys':['robot']}],'experiences':{'robot':{'$type':'ARExperience, Assembly-CSharp'," +
        "'id':'robot','name':'Robot','bundleURL':'{base}/robot.unity3d','positionOverride':{'x':1,'y':2,'z':3}}}}");
      run.Run(() => run.Idle && run.Shown("robot"), "robot shown");
      var wrapper = run.Experience("robot").transitionGameObject;
      // The wrapper is named from the experience's display name plus " ~ transition", and it hangs
      // directly under the target object.
      Assert.Equal("Robot ~ transition", wrapper.name);
      Assert.Same(run.Target.TargetGameObject.transform, wrapper.transform.parent);
      // Single() fails if the wrapper holds anything other than exactly one child, the content.
      var content = wrapper.transform.Cast<Transform>().Single();
      Assert.Equal(new Vector3(1, 2, 3), content.localPosition);
      Assert.NotNull(content.GetComponent<ExperienceHandler>());
      Assert.Equal("Robot", Posted(run, "experience_started").Single().GetProperty("experience_name").GetString());

      // Losing the target must both hide the experience and post an experience_ended event whose
      // reason is the tracking loss.
      run.InView(false);
      run.Run(() => run.Idle && !run.Shown("robot"), "robot hidden on tracking loss");
      Assert.Equal("TargetTrackingLost", Posted(run, "experience_ended").Single().GetProperty("reason_ended").GetString());
    }
  }

  /// <summary>
  /// {0} takes the experience kind (Video or Audio) and {1} the id, which also names the served
  /// file. Callers fill it with Replace because string.Format would throw on the literal JSON
  /// braces and on {base}.
  /// </summary>
  const string Media = "{'$type':'Targets.Chapters.Experiences.{0}Experience, Assembly-CSharp','id':'{1}','url':'{base}/{1}.mp4',";

  /// <summary>Media files play for this many seconds (their bytes carry no length).</summary>
  static T WithMediaLength<T>(float seconds, System.Func<T> test)
  {
    // The old value is restored in finally, so a failing test does not leave other tests with a
    // shortened length.
    float length = VideoPlayerHelper.DefaultLength;
    VideoPlayerHelper.DefaultLength = seconds;
    try { return test(); } finally { VideoPlayerHelper.DefaultLength = length; }
  }

  /// <summary>The experience's own object (under its transition wrapper), once made.</summary>
  static GameObject Content(ARRun run, string key)
  {
    var wrapper = run.Experience(key).transitionGameObject;
    // This returns null until the wrapper exists, which lets polling loops call it before the
    // content is built.
    return wrapper == null ? null : wrapper.transform.Cast<Transform>().Single().gameObject;
  }

  [Fact]
  public void AVideoPlaysPausesAndResumesOnItsButtonKeepsItsPlaceOverATargetLossAndRedirectsAtItsEnd()
  {
    // The 1.5 s clip is played 0.4 s, paused for 0.3 s, resumed, interrupted by a target loss and
    // then resumed, which keeps every checkpoint well inside its length.
    WithMediaLength(1.5f, () =>
    {
      using (var t = new TestApp())
      {
        var run = new ARRun(t);
        run.Serve("clip.mp4", new byte[64]);
        run.Serve("next.mp4", new byte[64]);
        run.Show("video", "{'targetID':'video','chapters':[{'experienceKeys':['clip']},{'experienceKeys':['next']}],'experiences':{" +
          "'clip':" + Media.Replace("{0}", "Video").Replace("{1}", "clip") + "'startOptions':{'option':'TapToPlay'},'endOptions':{'option':'Redirect','redirect':'chapter://1'}}," +
          "'next':" + Media.Replace("{0}", "Video").Replace("{1}", "next") + "'startOptions':{'option':'TapToPlay'}}}}");
        // The content's play button, as a prefab would carry it, is there before the video first shows.
        VideoPlayerInternal.Button button = null;
        // The button is attached inside the polling predicate, on the first frame the content
        // exists, so it is already in place when the video first shows.
        run.Run(() =>
        {
          var content = Content(run, "clip");
          if (button == null && content != null)
          {
            var go = new GameObject("play");
            go.AddComponent<BoxCollider>();
            go.transform.parent = content.transform;
            button = go.AddComponent<VideoPlayerInternal.Button>();
          }
          return run.Idle && run.Shown("clip");
        }, "video shown");
        var player = Content(run, "clip").GetComponent<VideoPlayerBehaviorImpl>();
        Assert.True(Content(run, "clip").GetComponent<MeshRenderer>().enabled);
        EngineHost.RunFor(0.3f);
        // With TapToPlay, 0.3 s of visible time must not start playback on its own.
        Assert.NotEqual(AVideoPlayerHelper.MediaState.PLAYING, player.GetState());

        button.OnClick();
        run.Run(() => player.GetState() == AVideoPlayerHelper.MediaState.PLAYING, "a click plays");
        Assert.True(button.Active);
        EngineHost.RunFor(0.4f);
        button.OnClick();
        Assert.Equal(AVideoPlayerHelper.MediaState.PAUSED, player.GetState());
        Assert.False(button.Active);
        float paused = player.SeekPosition;
        // After about 0.4 s of play, the pause position is checked against 0.3 to 1 s, which
        // leaves slack for frame timing.
        Assert.InRange(paused, 0.3f, 1f);
        EngineHost.RunFor(0.3f);

        button.OnClick();
        run.Run(() => player.GetState() == AVideoPlayerHelper.MediaState.PLAYING, "a click resumes");
        run.InView(false);
        run.Run(() => !run.Shown("clip"), "hidden on tracking loss");
        Assert.Equal(AVideoPlayerHelper.MediaState.PAUSED, player.GetState());
        // The tracking loss pauses without rewinding. The position must lie past the earlier pause
        // point and short of the 1.5 s end.
        Assert.True(player.SeekPosition > paused && player.SeekPosition < 1.5f, "resumed from " + paused + ", stopped at " + player.SeekPosition);
        run.InView(true);
        run.Run(() => player.GetState() == AVideoPlayerHelper.MediaState.PLAYING, "found again resumes");
        // Reaching the end applies the Redirect end option, moving the target to chapter 1 and its
        // "next" experience.
        run.Run(() => run.Idle && run.Chapter == 1 && run.Shown("next"), "the end redirects to chapter 1");
        Assert.Equal(1.5f, player.Length);

        var report = Posted(run, "video_played").Single();
        Assert.Equal("ReachedEnd", report.GetProperty("reason_stopped").GetString());
        // Only the button pause is counted as a pause. The tracking loss is counted separately in
        // target_loss_count.
        Assert.Equal(1, report.GetProperty("pause_count").GetInt32());
        Assert.Equal(1, report.GetProperty("target_loss_count").GetInt32());
        Assert.Equal(100f, report.GetProperty("percent_played").GetSingle());
        Assert.False(report.GetProperty("auto_play").GetBoolean());
        EngineHost.RunFor(0.3f);
        // Another 0.3 s must not post a second video_played report for the finished clip.
        Assert.Single(Posted(run, "video_played"));

        // One media is kept loaded: the next video's load unloads the clip that reached its end.
        var next = Content(run, "next").GetComponent<VideoPlayerBehaviorImpl>();
        next.Play(true);
        run.Run(() => next.GetState() == AVideoPlayerHelper.MediaState.PLAYING, "the next video plays");
        // Reflection reads the player's private cached media flag.
        Assert.False((bool)ARRun.Field(ARRun.Field(player, "cachedMedia"), "isLoaded"));

        // The picture hidden while the app is away comes back when it returns.
        EngineHost.Pause(true);
        EngineHost.Pause(false);
        Assert.True(Content(run, "next").GetComponent<MeshRenderer>().enabled);
      }
      return 0;
    });
  }

  [Fact]
  public void AnAudioAutoPlaysUnseenReplaysAtItsEndAndReportsHowFarItGotWhenTheChapterEnds()
  {
    // The 0.6 s length lets the autoplayed audio finish and replay quickly.
    WithMediaLength(0.6f, () =>
    {
      using (var t = new TestApp())
      {
        var run = new ARRun(t);
        run.Serve("song.mp4", new byte[64]);
        run.Serve("next.mp4", new byte[64]);
        run.Show("audio", "{'targetID':'audio','chapters':[{'experienceKeys':['song']},{'experienceKeys':['next']}],'experiences':{" +
          "'song':" + Media.Replace("{0}", "Audio").Replace("{1}", "song") + "'startOptions':{'option':'AutoPlay'},'endOptions':{'option':'Replay'}}," +
          "'next':" + Media.Replace("{0}", "Video").Replace("{1}", "next") + "'startOptions':{'option':'TapToPlay'}}}}");
        run.Run(() => run.Idle && run.Shown("song"), "audio shown");
        var player = Content(run, "song").GetComponent<VideoPlayerBehaviorImpl>();
        // Audio content keeps its renderer off, unlike video.
        Assert.False(Content(run, "song").GetComponent<MeshRenderer>().enabled);
        run.Run(() => player.GetState() == AVideoPlayerHelper.MediaState.PLAYING, "plays by itself");

        var first = Posted(run, "audio_played").Single();
        Assert.Equal(100f, first.GetProperty("percent_played").GetSingle());
        Assert.True(first.GetProperty("auto_play").GetBoolean());
        run.Run(() => player.GetState() == AVideoPlayerHelper.MediaState.PLAYING, "replays");
        EngineHost.RunFor(0.3f);
        run.Target.ChangeChapterIndex(1);
        // The second report comes from the chapter change 0.3 s into the replay. That is about 50%
        // of 0.6 s, so the range 20 to 99 allows for frame timing.
        var second = Posted(run, "audio_played", 2)[1];
        Assert.Equal("ReachedEnd", second.GetProperty("reason_stopped").GetString());
        Assert.InRange(second.GetProperty("percent_played").GetSingle(), 20f, 99f);
      }
      return 0;
    });
  }

  /// <summary>The slide show prefab: the root with its behaviour and Animation, a background, the clipping scroll
  /// root holding the slide container, and the template slide (a UITexture taking touches).</summary>
  static void RegisterSlideShow()
  {
    var root = new GameObject("SlideShow");
    // The root is built inactive, so its components do not start up before the serialized fields
    // below are set by reflection.
    root.SetActive(false);
    var background = new GameObject("Background").AddComponent<UISprite>();
    background.transform.parent = root.transform;
    var scroll = new GameObject("Scroll");
    scroll.transform.parent = root.transform;
    scroll.AddComponent<UIPanel>();
    var container = new GameObject("Slides");
    container.transform.parent = scroll.transform;
    var slide = new GameObject("Slide");
    slide.transform.parent = container.transform;
    slide.AddComponent<UITexture>();
    slide.AddComponent<BoxCollider>();
    slide.AddComponent<SlideShowSlide>();
    root.AddComponent<Animation>();
    var behaviour = root.AddComponent<SlideShowBehavior>();
    ARRun.Set(behaviour, "background", background);
    ARRun.Set(behaviour, "scrollRoot", scroll.transform);
    ARRun.Set(behaviour, "slideContainer", container.transform);
    Resources.Register("_SlideShow/SlideShow", root);
  }

  static string Png(ARRun run, string name)
  {
    var texture = new Texture2D(4, 2);
    // The returned string is what the served image is reached by. The texture is 4 pixels wide,
    // which the launch button test checks.
    return run.Serve(name, texture.EncodeToPNG());
  }

  /// <summary>The slide standing in the middle of the show, or -1 while slides move.</summary>
  static int Current(ARRun run, string key)
  {
    var slides = Content(run, key).GetComponentsInChildren<SlideShowSlide>();
    // A slide counts as standing only within 0.5 units of the centre. While slides move, none or
    // two are near it, giving -1.
    var still = slides.Where(s => Mathf.Abs(s.transform.localPosition.x) < 0.5f).ToArray();
    // Slide object names are the class's preFix followed by the index, so the number is parsed
    // from after the prefix.
    return still.Length == 1 ? int.Parse(still[0].name.Substring(SlideShowSlide.preFix.Length)) : -1;
  }

  [Fact]
  public void ASlideShowAdvancesOnItsIntervalPausesOnATapSwipesBackAndReplaysOrRedirectsAtItsEnd()
  {
    using (var t = new TestApp())
    {
      var run = new ARRun(t);
      RegisterSlideShow();
      foreach (var name in new[] { "a.png", "b.png", "c.png" }) Png(run, name);
      const string Show = "{'$type':'SlideshowExperience, Assembly-CSharp','transitionInterval':0.3,'transitionDuration':0.2,'region':{'x':0,'y':0,'z':1,'w':1},'backgroundColor':{'r':1,'g':0,'b':0,'a':1},";
      run.Show("slides", "{'targetID':'slides','chapters':[{'experienceKeys':['end']},{'experienceKeys':['loop']}],'experiences':{" +
        "'end':" + Show + "'id':'end','imageURLs':['{base}/a.png','{base}/b.png'],'endOptions':{'option':'Redirect','redirect':'chapter://1'}}," +
        "'loop':" + Show + "'id':'loop','imageURLs':['{base}/a.png','{base}/b.png','{base}/c.png'],'allowSwipe':true,'endOptions':{'option':'Replay'}}}}");
      // A flattened target: the show lies on its x-z plane.
      run.Target.TargetGameObject.transform.localScale = new Vector3(2, 1, 4);
      run.Run(() => run.Idle && run.Shown("end"), "slide show shown");
      // targetSize is a private field of the experience, read by reflection.
      var size = (Vector2)ARRun.Field(run.Experience("end"), "targetSize");
      var scale = run.Target.TargetGameObject.transform.lossyScale;
      Assert.Equal(new Vector4(0, 0, size.x / scale.x * 100, size.y / scale.z * 100), Content(run, "end").GetComponentInChildren<UIPanel>().baseClipRegion);
      Assert.Equal(new Color(1, 0, 0, 1), Content(run, "end").GetComponentInChildren<UISprite>().color);
      Assert.Equal(3, Content(run, "end").GetComponentsInChildren<SlideShowSlide>().Length);
      Assert.Equal(0, Current(run, "end"));
      run.Run(() => Current(run, "end") == 1, "the interval moves to slide 1");
      // The "end" show has two images, so after slide 1 its Redirect end option moves to chapter
      // 1.
      run.Run(() => run.Idle && run.Chapter == 1 && run.Shown("loop"), "after the last slide the show redirects");

      var order = new System.Collections.Generic.List<int>();
      // Only changes of the standing slide are recorded, and -1 frames are ignored, until four
      // indices are collected. Replay makes the three-slide show wrap from 2 back to 0.
      run.Run(() => { int c = Current(run, "loop"); if (c >= 0 && (order.Count == 0 || order.Last() != c)) order.Add(c); return order.Count == 4; }, "slides advance");
      Assert.Equal(new[] { 0, 1, 2, 0 }, order);

      var slide = Content(run, "loop").GetComponentInChildren<SlideShowSlide>();
      // A tap is a press followed by a release. After it, 1.2 s (four intervals of 0.3 s) must
      // leave the same slide standing.
      slide.SendMessage("OnPress", true);
      slide.SendMessage("OnPress", false);
      int stopped = Current(run, "loop");
      EngineHost.RunFor(1.2f);
      Assert.Equal(stopped, Current(run, "loop"));
      slide.SendMessage("OnPress", true);
      slide.SendMessage("OnPress", false);
      run.Run(() => Current(run, "loop") == (stopped + 1) % 3, "a second tap resumes");

      int at = Current(run, "loop");
      slide.SendMessage("OnDragStart");
      slide.SendMessage("OnDrag", new Vector2(20, 0));
      // With three slides, (at + 2) % 3 is one slide back. From slide 1 that is 0, and from 0 it
      // is 2.
      run.Run(() => Current(run, "loop") == (at + 2) % 3, "a drag to the right goes back a slide");
    }
  }

  [Fact]
  public void ASlideShowWithoutItsFirstClipStaysStill()
  {
    using (new TestApp())
    {
      // The first clip is null. The test expects Play to leave the controller paused rather than
      // start.
      var controller = new AnimationController(new GameObject("show").AddComponent<Animation>(), new AnimationClip[] { null, new AnimationClip() }, true, false);
      controller.Play();
      Assert.True(controller.pause);
    }
  }

  [Fact]
  public void RedirectYouTubeAndVimeoExperiencesOpenTheirPageOrVideoOrJumpToTheirChapter()
  {
    using (var t = new TestApp())
    {
      var run = new ARRun(t);
      run.Show("web", "{'targetID':'web','chapters':[{'experienceKeys':['yt']},{'experienceKeys':['vimeo']},{'experienceKeys':['page']},{'experienceKeys':['jump']}],'experiences':{" +
        "'yt':{'$type':'YouTubeExperience, Assembly-CSharp','id':'yt','url':'https://youtu.be/abc123?t=4'}," +
        "'vimeo':{'$type':'VimeoExperience, Assembly-CSharp','id':'vimeo','url':'https://vimeo.com/channels/x/76979871'}," +
        "'page':{'$type':'RedirectExperience, Assembly-CSharp','id':'page','redirect':'example.com/page'}," +
        "'jump':{'$type':'RedirectExperience, Assembly-CSharp','id':'jump','redirect':'chapter://1'}}}");
      // The opened URL list is read under its lock and copied, so the length check and the
      // indexing use one snapshot.
      System.Func<string[]> opened = () => { lock (Application.openedURLs) return Application.openedURLs.ToArray(); };
      run.Run(() => run.Idle && opened().Length == 1, "YouTube opened");
      // The short link's time parameter is dropped, and only the video id is kept in a watch
      // address.
      Assert.Equal("http://www.youtube.com/watch?v=abc123", opened()[0]);
      run.Target.ChangeChapterIndex(1);
      run.Run(() => run.Idle && opened().Length == 2, "Vimeo opened");
      Assert.Equal("http://vimeo.com/76979871", opened()[1]);
      run.Target.ChangeChapterIndex(2);
      run.Run(() => run.Idle && opened().Length == 3, "page opened");
      Assert.Equal("http://example.com/page", opened()[2]);
      run.Target.ChangeChapterIndex(3);
      run.Run(() => run.Idle && run.Chapter == 1 && opened().Length == 4, "jumped to chapter 1");
      // Jumping to chapter 1 shows the Vimeo experience again, so a fourth URL is opened and it
      // repeats the second.
      Assert.Equal("http://vimeo.com/76979871", opened()[3]);
    }
  }

  [Fact]
  public void ALaunchButtonRedirectsWhenTappedAndTheHandlerServesTheContentAndTheOverlay()
  {
    using (var t = new TestApp())
    {
      var run = new ARRun(t);
      run.Serve("clip.mp4", new byte[64]);
      run.Serve("next.mp4", new byte[64]);
      string image = Png(run, "button.png");
      // The overlay root is reused if the scene already has one. Its button is added before the
      // target shows.
      var overlay = GameObject.Find("Experience UI Root") ?? new GameObject("Experience UI Root");
      var overlayButton = new GameObject("overlay button");
      overlayButton.AddComponent<BoxCollider>();
      overlayButton.transform.parent = overlay.transform;
      var button = overlayButton.AddComponent<VideoPlayerInternal.Button>();
      run.Show("launch", "{'targetID':'launch','chapters':[{'experienceKeys':['clip']},{'experienceKeys':['next']}],'experiences':{" +
        "'clip':" + Media.Replace("{0}", "Video").Replace("{1}", "clip") + "'startOptions':{'option':'TapToPlay'},'endOptions':{'option':'Redirect','redirect':'chapter://1'}}," +
        "'next':" + Media.Replace("{0}", "Video").Replace("{1}", "next") + "'startOptions':{'option':'TapToPlay'}}}}");
      run.Run(() => run.Idle && run.Shown("clip"), "video shown");
      var content = Content(run, "clip");

      bool cached = false;
      // The image is downloaded first because CreateExperience takes it from the cache.
      IOManager.Download(new[] { image }, error => cached = error == null);
      run.Run(() => cached, "button image cached");
      GameObject launch = null;
      content.transform.localScale = new Vector3(1, 0.5f, 2);
      // Given the size (2, 1) and region (0.5, 0, 0.5, 0.5), the expected local position is (0.5,
      // 0, 0.25) divided by the content's lossy x and z scale. For example, a lossy scale of (1,
      // 0.5, 2) gives (0.5, 0, 0.125).
      LaunchButtonExperienceFactory.CreateExperience(content.transform, new Vector2(2, 1), image, new Vector4(0.5f, 0, 0.5f, 0.5f), go => launch = go);
      run.Run(() => launch != null, "launch button made");
      Assert.False(launch.activeSelf);
      Assert.Same(content.transform, launch.transform.parent);
      var scale = content.transform.lossyScale;
      Assert.Equal(new Vector3(0.5f / scale.x, 0, 0.25f / scale.z), launch.transform.localPosition);
      Assert.Equal(4, launch.GetComponent<MeshRenderer>().material.mainTexture.width);
      launch.SetActive(true);

      // The overlay's button serves the shown experience: its redirect leaves for chapter 1.
      button.Redirect();
      run.Run(() => run.Idle && run.Chapter == 1 && run.Shown("next"), "the overlay redirected");
      var handler = Content(run, "next").GetComponent<ExperienceHandler>();
      // After a redirect the handler can go back, and Back returns to chapter 0 and the clip.
      Assert.True(handler.CanGoBack());
      handler.OpenWebview("http://example.com/card");
      lock (Application.openedURLs) Assert.Contains("http://example.com/card", Application.openedURLs);
      handler.Back();
      run.Run(() => run.Idle && run.Chapter == 0 && run.Shown("clip"), "the handler went back");

      // The launch button, activated earlier, redirects to chapter 1 again when clicked.
      launch.SendMessage("OnClick");
      run.Run(() => run.Idle && run.Chapter == 1, "the launch button redirected");
    }
  }
}
