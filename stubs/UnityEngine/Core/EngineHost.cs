// Stand-in for the engine's player loop: the host (start program, tests) drives the frames from one thread.
//
// Host API (static class UnityEngine.EngineHost):
//   float FrameStep { get; set; }        frame time step, default 1/30 s (Time.deltaTime; Time.time grows by it)
//   bool RealTime { get; set; }          default true: a frame lasts at least FrameStep of wall-clock time, so frame
//                                        time keeps pace with threads and servers; false runs frames back to back
//   event Action FrameStarted            raised at the start of every frame, before Start/Update (e.g. main-thread queues)
//   event Action Resetting               raised by Reset after the scene is gone, for other stand-ins to clear their state
//   void RunFrame()                      one frame: Start (not yet started), Update, coroutines, animations,
//                                        LateUpdate, OnGUI, WaitForEndOfFrame coroutines, Invoke timers, deferred destroys
//   bool RunUntil(Func<bool> condition, float maxSeconds = inf, int maxFrames = int.MaxValue)
//                                        frames until condition() is true (checked before each frame) or a limit
//                                        (frame time) is reached; returns whether the condition was met
//   void RunFor(float seconds)           frames for that much frame time
//   void Pause(bool paused)              OnApplicationPause(paused) to every behaviour
//   void Quit()                          OnApplicationQuit to every behaviour, then every object is destroyed
//   void Reset()                         destroys everything, clears time, timers, coroutines, Resources
// A message or coroutine that throws is logged (Debug.LogException) and the loop goes on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
  public static class EngineHost
  {
    internal static readonly List<GameObject> gameObjects = new List<GameObject>();
    internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
    internal static readonly List<Invocation> invokes = new List<Invocation>();
    static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
    static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();

    internal class Invocation { public MonoBehaviour target; public string method; public float due; }

    public static float FrameStep { get; set; } = 1f / 30f;
    public static bool RealTime { get; set; } = true;
    public static event Action FrameStarted;
    public static event Action Resetting;

    #region Frames
    public static void RunFrame()
    {
      long start = Time.clock.ElapsedTicks;
      Time.frameCount++;
      Time.deltaTime = FrameStep;
      Time.time += FrameStep;
      try { FrameStarted?.Invoke(); } catch (Exception e) { Debug.LogException(e); }

      foreach (var b in Live())
        if (!b.started && b.enabledState)
        {
          b.started = true;
          Message(b, "Start");
        }
      foreach (var b in Live()) if (b.started && b.enabledState) Message(b, "Update");
      foreach (var c in coroutines.ToArray()) if (c.Ready(false)) c.Step();
      Animation.TickAll();
      foreach (var b in Live()) if (b.started && b.enabledState) Message(b, "LateUpdate");
      foreach (var b in Live()) if (b.started && b.enabledState) Message(b, "OnGUI");
      foreach (var c in coroutines.ToArray()) if (c.Ready(true)) c.Step();

      foreach (var i in invokes.ToArray())
      {
        if (i.due > Time.time || !invokes.Remove(i)) continue;
        if (i.target) Message(i.target, i.method);
      }
      foreach (var d in destroys.ToArray())
        if (d.Value <= Time.time) { destroys.Remove(d); d.Key.DestroyNow(); }

      if (RealTime)
      {
        var left = FrameStep - (Time.clock.ElapsedTicks - start) / (double)System.Diagnostics.Stopwatch.Frequency;
        if (left > 0) Thread.Sleep(TimeSpan.FromSeconds(left));
      }
    }

    public static bool RunUntil(Func<bool> condition, float maxSeconds = float.PositiveInfinity, int maxFrames = int.MaxValue)
    {
      float end = Time.time + maxSeconds;
      for (int n = 0; ; n++)
      {
        if (condition()) return true;
        if (n >= maxFrames || Time.time + FrameStep / 2 > end) return false;
        RunFrame();
      }
    }
    public static void RunFor(float seconds) { RunUntil(() => false, seconds); }
    #endregion

    #region Application events
    public static void Pause(bool paused) { foreach (var b in All().Where(x => x.awoken)) Message(b, "OnApplicationPause", paused, true); }
    public static void Quit()
    {
      foreach (var b in All().Where(x => x.awoken)) Message(b, "OnApplicationQuit");
      DestroyAll();
      PlayerPrefs.Save();
    }
    public static void Reset()
    {
      DestroyAll();
      coroutines.Clear(); invokes.Clear(); destroys.Clear(); gameObjects.Clear();
      Resources.Clear();
      Time.time = 0; Time.deltaTime = 0; Time.frameCount = 0;
      Resetting?.Invoke();
    }
    static void DestroyAll()
    {
      foreach (var go in gameObjects.ToArray()) if (go.transform.parent == null) go.DestroyNow();
      foreach (var go in gameObjects.ToArray()) go.DestroyNow();
    }
    #endregion

    #region Engine internals
    static IEnumerable<MonoBehaviour> All() { return gameObjects.ToArray().SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray()); }
    static IEnumerable<MonoBehaviour> Live() { return All().Where(b => !b.destroyed && b.enabledState).ToArray(); }

    internal static void QueueDestroy(Object obj, float due) { destroys.Add(new KeyValuePair<Object, float>(obj, due)); }

    /// <summary>Brings a behaviour's Awake/OnEnable/OnDisable up to date with its object's activity and enabled flag.</summary>
    internal static void Refresh(Behaviour b)
    {
      bool active = !b.destroyed && b.gameObject.activeInHierarchy;
      if (active && !b.awoken) { b.awoken = true; Message(b, "Awake"); }
      bool want = active && b.enabledRaw && !b.destroyed;
      if (want && !b.enabledState) { b.enabledState = true; Message(b, "OnEnable"); }
      else if (!want && b.enabledState) { b.enabledState = false; Message(b, "OnDisable"); }
      if (!active && b is MonoBehaviour mb) mb.StopAllCoroutines();
    }
    internal static void RefreshTree(Transform t)
    {
      foreach (var c in t.gameObject.components.OfType<Behaviour>().ToArray()) Refresh(c);
      foreach (var child in t.children.ToArray()) RefreshTree(child);
    }

    /// <summary>The instance methods of that name on the type and its bases, private ones too.</summary>
    internal static MethodInfo[] Methods(Type type, string name)
    {
      MethodInfo[] found;
      if (!methods.TryGetValue((type, name), out found))
      {
        var list = new List<MethodInfo>();
        for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
          list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(m => m.Name == name && m.GetParameters().Length <= 1));
        methods[(type, name)] = found = list.ToArray();
      }
      return found;
    }

    /// <summary>Calls the method of that name (one taking value if there is one, else one without parameters) and
    /// returns its result; logs what it throws. Null when there is no such method.</summary>
    internal static object Call(object target, string name, object value, bool withValue = true)
    {
      var all = Methods(target.GetType(), name);
      var m = all.FirstOrDefault(x => x.GetParameters().Length == 1 && withValue && (value == null ? !x.GetParameters()[0].ParameterType.IsValueType : x.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
        ?? all.FirstOrDefault(x => x.GetParameters().Length == 0)
        ?? all.FirstOrDefault();
      if (m == null) return null;
      try
      {
        var ps = m.GetParameters();
        object arg = ps.Length == 0 ? null : ps[0].ParameterType.IsInstanceOfType(value) ? value : ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null;
        return m.Invoke(target, ps.Length == 0 ? null : new[] { arg });
      }
      catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
      return null;
    }

    /// <summary>Sends a message (a method returning IEnumerator runs as a coroutine); true when the target has such a method.</summary>
    internal static bool Message(object target, string name, object value = null, bool withValue = false)
    {
      var mb = target as MonoBehaviour;
      if (mb == null || Methods(target.GetType(), name).Length == 0) return false;
      if (Call(target, name, value, withValue) is System.Collections.IEnumerator routine) Coroutine.Start(mb, routine, null);
      return true;
    }
    #endregion
  }
}
