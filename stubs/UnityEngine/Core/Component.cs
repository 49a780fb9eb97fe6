// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: parts of a GameObject. A MonoBehaviour gets its
// messages (Awake, OnEnable, Start, Update, ...) by reflection, private ones too, from the frame loop (EngineHost).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
  public class Component : Object
  {
    internal GameObject go;

    /// <summary>
    /// A destroyed component still returns its GameObject here; Unity throws
    /// MissingReferenceException when a destroyed component's members are used.
    /// </summary>
    public GameObject gameObject { get { return go; } }
    public Transform transform { get { return go?.transform; } }
    public string tag { get { return go.tag; } set { go.tag = value; } }
    public bool CompareTag(string t) { return go.tag == t; }
    public override string name { get { return go != null ? go.name : base.name; } set { if (go != null) go.name = value; else base.name = value; } }

    public T GetComponent<T>() { return go.GetComponent<T>(); }
    public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
    public T GetComponentInChildren<T>(bool includeInactive) { return go.GetComponentInChildren<T>(includeInactive); }
    public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
    public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }

    public void SendMessage(string methodName) { go.SendMessage(methodName); }
    public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }
    public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, options); }

    #region Legacy shortcuts (Unity 4)
    public Renderer renderer { get { return GetComponent<Renderer>(); } }
    public Animation animation { get { return GetComponent<Animation>(); } }
    public Collider collider { get { return GetComponent<Collider>(); } }
    #endregion

    internal override void DestroyNow()
    {
      if (destroyed) return;
      destroyed = true;
      go?.components.Remove(this);
    }
  }

  public class Behaviour : Component
  {
    internal bool enabledRaw = true;
    /// <summary>Engine state: Awake sent; OnEnable sent and not yet undone by OnDisable.</summary>
    internal bool awoken, enabledState;

    public bool enabled
    {
      get { return enabledRaw; }
      set { if (enabledRaw == value) return; enabledRaw = value; EngineHost.Refresh(this); }
    }

    internal override void DestroyNow()
    {
      if (destroyed) return;
      if (enabledState) { enabledState = false; EngineHost.Message(this, "OnDisable"); }
      if (awoken) EngineHost.Message(this, "OnDestroy");
      (this as MonoBehaviour)?.StopAll();
      base.DestroyNow();
    }
  }

  public class MonoBehaviour : Behaviour
  {
    /// <summary>Start sent (or not needed).</summary>
    internal bool started;
    internal readonly List<Coroutine> coroutines = new List<Coroutine>();

    #region Coroutines
    public Coroutine StartCoroutine(IEnumerator routine) { return Coroutine.Start(this, routine, null); }
    public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
    public Coroutine StartCoroutine(string methodName, object value)
    {
      var routine = EngineHost.Call(this, methodName, value) as IEnumerator;
      if (routine == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
      return Coroutine.Start(this, routine, methodName);
    }
    public void StopCoroutine(string methodName) { foreach (var c in coroutines.ToArray()) if (c.methodName == methodName) c.Stop(); }
    public void StopAllCoroutines() { foreach (var c in coroutines.ToArray()) c.Stop(); }
    internal void StopAll() { StopAllCoroutines(); EngineHost.invokes.RemoveAll(i => i.target == (object)this); }
    #endregion

    #region Invoke
    public void Invoke(string methodName, float time) { EngineHost.invokes.Add(new EngineHost.Invocation { target = this, method = methodName, due = Time.time + time }); }
    public bool IsInvoking(string methodName) { return EngineHost.invokes.Exists(i => i.target == (object)this && i.method == methodName); }
    #endregion
  }
}
