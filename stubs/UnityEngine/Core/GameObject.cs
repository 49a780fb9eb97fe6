// Stand-in for UnityEngine.GameObject: a named node holding a Transform and components; activation fires
// Awake/OnEnable/OnDisable on its behaviours; Find over active objects with "a/b" paths; SendMessage by reflection.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
  public enum PrimitiveType { Sphere = 0, Cube = 3 }
  public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

  public sealed class GameObject : Object
  {
    internal readonly List<Component> components = new List<Component>();
    internal bool activeSelfRaw = true;
    /// <summary>True while Instantiate builds the copy: no messages until it is whole.</summary>
    internal bool building;
    /// <summary>Registered with Resources as a prefab: out of the scene.</summary>
    internal bool prefab;
    /// <summary>Being destroyed: out of the hierarchy's activity while OnDisable/OnDestroy run, as in the engine.</summary>
    bool dying;
    Transform tr;

    public GameObject() : this("New Game Object") { }
    public GameObject(string name) : this(name, false) { }
    internal GameObject(string name, bool building)
    {
      this.name = name;
      this.building = building;
      tr = new Transform();
      Attach(tr);
      EngineHost.gameObjects.Add(this);
    }

    public Transform transform { get { return tr; } }
    public GameObject gameObject { get { return this; } }
    /// <summary>
    /// Any int is stored as the layer here; Unity logs an error for a layer outside 0 to 31.
    /// </summary>
    public int layer { get; set; }
    /// <summary>
    /// Any string is stored as the tag here; Unity throws when the tag is not defined in the
    /// project.
    /// </summary>
    public string tag { get; set; } = "Untagged";
    public bool activeSelf { get { return activeSelfRaw; } }
    public bool activeInHierarchy { get { return !destroyed && !dying && !building && !prefab && activeSelfRaw && (tr.parent == null || tr.parent.gameObject.activeInHierarchy); } }

    public void SetActive(bool value)
    {
      if (activeSelfRaw == value) return;
      activeSelfRaw = value;
      EngineHost.RefreshTree(tr);
    }

    #region Components
    internal void Attach(Component c) { c.go = this; components.Add(c); }

    public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
    /// <summary>Adds first what the type's [RequireComponent] names and the object lacks, as the engine does.</summary>
    public Component AddComponent(Type type)
    {
      foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
        foreach (var t in new[] { r.m_Type0, r.m_Type1 })
          if (t != null && GetComponent(t) == null) AddComponent(t);
      var c = (Component)Activator.CreateInstance(type, true);
      Attach(c);
      if (c is Behaviour b) EngineHost.Refresh(b);
      return c;
    }

    public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
    public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
    public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }

    IEnumerable<GameObject> Below(bool includeInactive)
    {
      if (!includeInactive && !activeInHierarchy) yield break;
      yield return this;
      foreach (var child in tr.children.ToArray())
        foreach (var g in child.gameObject.Below(includeInactive)) yield return g;
    }

    public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
    public T GetComponentInChildren<T>(bool includeInactive) { return Below(includeInactive).SelectMany(g => g.GetComponents<T>()).FirstOrDefault(); }
    public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
    public T[] GetComponentsInChildren<T>(bool includeInactive) { return Below(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray(); }
    #endregion

    #region Messages
    public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
    public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
    public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
    public void SendMessage(string methodName, object value, SendMessageOptions options) { Send(new[] { this }, methodName, value, options); }
    public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
    public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { Send(Below(false), methodName, parameter, options); }

    void Send(IEnumerable<GameObject> targets, string methodName, object value, SendMessageOptions options)
    {
      bool received = false;
      foreach (var g in targets.ToArray())
        if (g.activeInHierarchy)
          foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray())
            if (!mb.destroyed) received |= EngineHost.Message(mb, methodName, value, true);
      if (!received && options == SendMessageOptions.RequireReceiver)
        Debug.LogError("SendMessage " + methodName + " has no receiver!");
    }
    #endregion

    #region Find
    public static GameObject Find(string name)
    {
      var parts = name.Trim('/').Split('/');
      foreach (var go in EngineHost.gameObjects.ToArray())
      {
        if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
        var t = go.tr;
        int i = parts.Length - 2;
        for (; i >= 0; i--) { t = t.parent; if (t == null || t.name != parts[i]) break; }
        if (i < 0 && (!name.StartsWith("/") || t.parent == null)) return go;
      }
      return null;
    }
    #endregion

    /// <summary>
    /// Only a MeshRenderer is added here; Unity also adds a MeshFilter holding the primitive's mesh
    /// and a matching collider.
    /// </summary>
    public static GameObject CreatePrimitive(PrimitiveType type)
    {
      var go = new GameObject(type.ToString());
      go.AddComponent<MeshRenderer>();
      return go;
    }

    /// <summary>Puts the object in the pose the clip gives at that time.</summary>
    public void SampleAnimation(AnimationClip clip, float time) { clip.SampleAt(this, time); }

    internal override void DestroyNow()
    {
      if (destroyed) return;
      dying = true;
      foreach (var child in tr.children.ToArray()) child.gameObject.DestroyNow();
      foreach (var c in components.ToArray()) c.DestroyNow();
      tr.SetParentRaw(null);
      EngineHost.gameObjects.Remove(this);
      destroyed = true;
    }
  }
}
