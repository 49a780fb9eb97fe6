// Stand-in for the engine's legacy animation (Animation, AnimationState, AnimationClip, AnimationEvent, AnimationCurve,
// Keyframe) and the Animator's speed. A playing clip advances by frame time, sets the Transform values its curves
// name (localPosition/localRotation/localScale .x/.y/.z/.w) and sends its AnimationEvents through SendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
  public enum WrapMode { Once = 1, Loop = 2, Default = 0, ClampForever = 8 }
  public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
  public enum AnimationCullingType { AlwaysAnimate }

  public struct Keyframe
  {
    public float time, value, inTangent, outTangent;
    public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
  }

  public class AnimationCurve
  {
    Keyframe[] k;
    public AnimationCurve(params Keyframe[] keys) { k = (keys ?? new Keyframe[0]).OrderBy(x => x.time).ToArray(); }
    internal float end { get { return k.Length > 0 ? k[k.Length - 1].time : 0; } }

    public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
    {
      return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
    }

    /// <summary>Gives the key at index the mean of the slopes to its neighbours, scaled by (1 - weight).</summary>
    public void SmoothTangents(int index, float weight)
    {
      if (index < 0 || index >= k.Length) return;
      float left = index > 0 ? Slope(k[index - 1], k[index]) : 0, right = index < k.Length - 1 ? Slope(k[index], k[index + 1]) : 0;
      float t = index == 0 ? right : index == k.Length - 1 ? left : (left + right) / 2;
      t *= 1 - weight;
      k[index].inTangent = k[index].outTangent = t;
    }
    static float Slope(Keyframe a, Keyframe b) { return b.time == a.time ? 0 : (b.value - a.value) / (b.time - a.time); }

    /// <summary>Hermite interpolation between the keys around time; clamped outside them.</summary>
    public float Evaluate(float time)
    {
      if (k.Length == 0) return 0;
      // Outside its keys the curve holds the first or last value; this curve has no preWrapMode or
      // postWrapMode, which in Unity can make a curve loop or ping-pong outside its keys.
      if (time <= k[0].time) return k[0].value;
      if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
      int i = 0;
      while (k[i + 1].time < time) i++;
      Keyframe a = k[i], b = k[i + 1];
      float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
      return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
    }
  }

  public sealed class AnimationEvent
  {
    public string functionName = "";
    public string stringParameter = "";
    public int intParameter;
    public float time;
    internal AnimationEvent Copy() { return (AnimationEvent)MemberwiseClone(); }
  }

  public sealed class AnimationClip : Object
  {
    readonly List<(string path, string property, AnimationCurve curve)> curves = new List<(string, string, AnimationCurve)>();
    readonly List<AnimationEvent> events = new List<AnimationEvent>();
    public WrapMode wrapMode { get; set; }
    public float length { get { return curves.Select(c => c.curve.end).DefaultIfEmpty(0).Max(); } }

    /// <summary>Only Transform curves are played (localPosition, localRotation, localScale components).</summary>
    public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
    {
      // The type argument is ignored here, so a curve is keyed by path and property alone; Unity
      // also keys curves by component type and can animate properties of other components.
      curves.RemoveAll(c => c.path == relativePath && c.property == propertyName);
      if (curve != null) curves.Add((relativePath ?? "", propertyName, curve));
    }
    public void AddEvent(AnimationEvent evt) { events.Add(evt.Copy()); events.Sort((a, b) => a.time.CompareTo(b.time)); }
    internal IEnumerable<AnimationEvent> Events { get { return events; } }

    internal void SampleAt(GameObject root, float time)
    {
      var touched = new HashSet<Transform>();
      foreach (var (path, property, curve) in curves)
      {
        var t = path == "" ? root.transform : root.transform.Find(path);
        if (t == null) continue;
        float v = curve.Evaluate(time);
        int dot = property.LastIndexOf('.');
        string field = property.Substring(0, dot).TrimStart('m', '_'), axis = property.Substring(dot + 1);
        int i = "xyzw".IndexOf(axis[0]);
        if (field.Equals("localPosition", StringComparison.OrdinalIgnoreCase)) t.localPosition = Set(t.localPosition, i, v);
        else if (field.Equals("localScale", StringComparison.OrdinalIgnoreCase)) t.localScale = Set(t.localScale, i, v);
        else if (field.Equals("localRotation", StringComparison.OrdinalIgnoreCase))
        {
          var q = t.localRotation;
          if (i == 0) q.x = v; else if (i == 1) q.y = v; else if (i == 2) q.z = v; else q.w = v;
          t.localRotation = q; touched.Add(t);
        }
      }
      foreach (var t in touched)
      {
        var q = t.localRotation;
        float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
        if (n > 0) t.localRotation = new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
      }
    }
    static Vector3 Set(Vector3 v, int i, float value) { if (i == 0) v.x = value; else if (i == 1) v.y = value; else v.z = value; return v; }
  }

  public sealed class AnimationState
  {
    internal readonly Animation owner;
    internal bool fresh;
    internal AnimationState(Animation owner, AnimationClip clip, string name) { this.owner = owner; this.clip = clip; this.name = name; wrapMode = clip.wrapMode; }
    public string name { get; set; }
    public AnimationClip clip { get; }
    bool on;
    /// <summary>Switching a state on makes its events at its current time due, as starting a clip does.</summary>
    public bool enabled { get { return on; } set { if (value && !on) fresh = true; on = value; } }
    public float time { get; set; }
    public float speed { get; set; } = 1;
    public float weight { get; set; }
    public int layer { get; set; }
    public WrapMode wrapMode { get; set; }
    public float length { get { return clip.length; } }
    public float normalizedTime { get { return length > 0 ? time / length : 0; } set { time = value * length; } }
    /// <summary>Speed in clip lengths per second.</summary>
    public float normalizedSpeed { get { return length > 0 ? speed / length : 0; } set { speed = value * length; } }
    /// <summary>The engine's tracked reference: true while it is not null.</summary>
    public static implicit operator bool(AnimationState s) { return s != null; }
  }

  public sealed class Animation : Behaviour, IEnumerable
  {
    // What the engine serializes, the clips by name (copied by Instantiate); the states are made from it.
    List<AnimationClip> clipList = new List<AnimationClip>();
    List<string> clipNames = new List<string>();
    readonly List<AnimationState> made = new List<AnimationState>();
    List<AnimationState> states
    {
      get
      {
        if (made.Count != clipNames.Count) { made.Clear(); for (int i = 0; i < clipNames.Count; i++) made.Add(new AnimationState(this, clipList[i], clipNames[i])); }
        return made;
      }
    }
    AnimationClip defaultClip;
    /// <summary>The default clip; setting it gives it a state under its name, as the engine does.</summary>
    public AnimationClip clip
    {
      get { return defaultClip; }
      set { defaultClip = value; if (value != null && !states.Exists(s => s.clip == value)) AddClip(value, value.name); }
    }
    public bool playAutomatically { get; set; } = true;
    public WrapMode wrapMode { get; set; }
    public AnimationCullingType cullingType { get; set; }
    bool autoPlayed;

    public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }
    public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }

    public void AddClip(AnimationClip clip, string newName)
    {
      RemoveClip(newName);
      states.Add(new AnimationState(this, clip, newName));
      clipList.Add(clip); clipNames.Add(newName);
    }
    public void RemoveClip(string clipName)
    {
      states.RemoveAll(s => s.name == clipName);
      for (int i = clipNames.Count - 1; i >= 0; i--) if (clipNames[i] == clipName) { clipNames.RemoveAt(i); clipList.RemoveAt(i); }
    }

    public bool isPlaying { get { return states.Any(s => s.enabled); } }
    public bool IsPlaying(string name) { var s = this[name]; return s != null && s.enabled; }

    public bool Play() { return clip != null && Play(states.FirstOrDefault(s => s.clip == clip)?.name ?? clip.name); }
    /// <summary>Stops the others; a state already playing goes on from where it is, as in the engine.</summary>
    public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
    {
      var s = this[animation];
      if (s == null) { Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!"); return false; }
      foreach (var o in states) if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) { o.enabled = false; o.time = 0; }
      if (!s.enabled) { s.enabled = true; s.weight = 1; s.fresh = true; }
      return true;
    }

    /// <summary>Sets the values of every enabled state at its current time.</summary>
    public void Sample() { foreach (var s in states.Where(x => x.enabled).ToArray()) s.clip.SampleAt(gameObject, Local(s, s.time)); }

    float Local(AnimationState s, float time)
    {
      float len = s.length;
      var mode = Mode(s);
      if (len <= 0) return 0;
      if (mode == WrapMode.Loop) return ((time % len) + len) % len;
      return Math.Max(0, Math.Min(len, time));
    }
    WrapMode Mode(AnimationState s) { var m = s.wrapMode != WrapMode.Default ? s.wrapMode : wrapMode; return m == WrapMode.Default ? WrapMode.Once : m; }

    /// <summary>One frame of every active Animation (called by the frame loop).</summary>
    internal static void TickAll()
    {
      foreach (var a in EngineHost.gameObjects.ToArray().SelectMany(g => g.components.OfType<Animation>().ToArray()))
        if (a.enabledState && !a.destroyed) a.Tick();
    }

    void Tick()
    {
      if (!autoPlayed) { autoPlayed = true; if (playAutomatically && clip != null && !isPlaying) Play(); }
      foreach (var s in states.Where(x => x.enabled).ToArray())
      {
        float from = s.time, to = s.time + Time.deltaTime * s.speed, len = s.length;
        var mode = Mode(s);
        bool once = mode == WrapMode.Once;
        if (once) to = Math.Max(0, Math.Min(len, to));
        s.time = to;
        // Each enabled state with a positive weight writes its full values, so with several
        // enabled states the one sampled last wins; Unity instead blends the states by weight and
        // layer.
        if (s.weight > 0) s.clip.SampleAt(gameObject, Local(s, to));
        FireEvents(s, from, to, s.fresh);
        s.fresh = false;
        if (once && s.enabled && (s.speed >= 0 ? to >= len : to <= 0)) { s.enabled = false; s.time = 0; }
      }
    }

    /// <summary>Sends the events passed between from and to (both in state time; loops counted).</summary>
    void FireEvents(AnimationState s, float from, float to, bool includeFrom)
    {
      float len = s.length;
      var mode = Mode(s);
      foreach (var e in s.clip.Events.ToArray())
      {
        bool hit;
        if (mode == WrapMode.Loop && len > 0)
        {
          float lo = Math.Min(from, to), hi = Math.Max(from, to);
          double k = Math.Ceiling((lo - e.time) / len);
          double at = e.time + k * len;
          hit = at < hi || (includeFrom && at == lo) || at == hi;
          if (at == lo && !includeFrom && lo != hi) hit = at + len <= hi;
        }
        else
        {
          float t = Math.Min(e.time, len > 0 ? len : e.time);
          hit = to >= from ? (t > from || (includeFrom && t == from)) && t <= to : t < from && t >= to;
        }
        if (hit) Send(e);
      }
    }

    void Send(AnimationEvent e)
    {
      bool received = false;
      foreach (var mb in gameObject.GetComponents<MonoBehaviour>())
      {
        var m = EngineHost.Methods(mb.GetType(), e.functionName).FirstOrDefault();
        if (m == null) continue;
        received = true;
        var p = m.GetParameters();
        var pt = p.Length == 0 ? null : p[0].ParameterType;
        // Any parameter type other than AnimationEvent or int gets the stringParameter here; Unity
        // passes floatParameter to a float parameter and objectReferenceParameter to an Object
        // parameter, and this AnimationEvent has neither field.
        object arg = pt == null ? null : pt == typeof(AnimationEvent) ? e : pt == typeof(int) ? e.intParameter : (object)e.stringParameter;
        EngineHost.Call(mb, e.functionName, arg);
      }
      if (!received)
        Debug.LogError("AnimationEvent '" + e.functionName + "' on object '" + name + "' has no receiver!");
    }
  }

  public class Animator : Behaviour
  {
    /// <summary>
    /// The speed is only stored and nothing here reads it; in Unity it scales how fast the
    /// Animator's controller plays.
    /// </summary>
    public float speed { get; set; } = 1;
  }
}
