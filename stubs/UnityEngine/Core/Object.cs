// Stand-in for UnityEngine.Object: the base of every engine object. A destroyed object compares equal to null;
// Destroy is deferred to the end of the frame; Instantiate clones a GameObject hierarchy with its components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
  [Flags]
  public enum HideFlags { NotEditable = 8, HideAndDontSave = 61 }

  public class Object
  {
    static int nextId;
    readonly int id = System.Threading.Interlocked.Increment(ref nextId);
    string objName = "";
    internal bool destroyed;

    public virtual string name { get { return objName; } set { objName = value; } }
    public HideFlags hideFlags { get; set; }
    public int GetInstanceID() { return id; }
    public override int GetHashCode() { return id; }
    public override bool Equals(object o) { return o is Object other ? this == other : o == null && destroyed; }
    public override string ToString() { return name + " (" + GetType().FullName + ")"; }

    static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
    public static bool operator ==(Object a, Object b) { return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b); }
    public static bool operator !=(Object a, Object b) { return !(a == b); }
    public static implicit operator bool(Object o) { return !IsNull(o); }

    #region Destroy
    public static void Destroy(Object obj) { Destroy(obj, 0f); }
    /// <summary>At the end of the frame in which t seconds of frame time have passed.</summary>
    public static void Destroy(Object obj, float t) { if (!IsNull(obj)) EngineHost.QueueDestroy(obj, Time.time + t); }
    public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) obj.DestroyNow(); }
    /// <summary>Sends OnDisable/OnDestroy where they apply and marks the object destroyed.</summary>
    internal virtual void DestroyNow() { destroyed = true; }
    /// <summary>No scene is ever unloaded here, so every object already lives on.</summary>
    public static void DontDestroyOnLoad(Object target) { }
    #endregion

    #region Find
    public static Object[] FindObjectsOfType(Type type)
    {
      var found = new List<object>();
      foreach (var go in EngineHost.gameObjects.ToArray())
      {
        if (go.destroyed || !go.activeInHierarchy) continue;
        if (type.IsInstanceOfType(go)) found.Add(go);
        foreach (var c in go.components) if (type.IsInstanceOfType(c) && !c.destroyed) found.Add(c);
      }
      Array arr = Array.CreateInstance(type, found.Count);
      for (int i = 0; i < found.Count; i++) arr.SetValue(found[i], i);
      return (Object[])arr;
    }
    public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }
    public static Object FindObjectOfType(Type type) { var all = FindObjectsOfType(type); return all.Length > 0 ? all[0] : null; }
    public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
    #endregion

    #region Instantiate
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
    {
      var clone = Clone(original, null);
      var t = clone is GameObject g ? g.transform : (clone as Component)?.transform;
      if (t != null) { t.position = position; t.rotation = rotation; }
      return clone;
    }
    public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null); }

    static Object Clone(Object original, Transform parent)
    {
      if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
      GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
      if (srcGo == null)
      {
        // A copy that is not a GameObject or component is shallow here, so its arrays, lists and
        // other referenced objects stay shared with the original; Unity copies the serialized data
        // instead.
        var copy = (Object)original.MemberwiseClone();
        copy.objName = original.name + "(Clone)";
        return copy;
      }
      var map = new Dictionary<Object, Object>();
      var rootCopy = CloneTree(srcGo, map);
      rootCopy.name = srcGo.name + "(Clone)";
      foreach (var pair in map)
        if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)pair.Value, map);
      var t = rootCopy.transform;
      t.localPosition = srcGo.transform.position; t.localRotation = srcGo.transform.rotation; t.localScale = srcGo.transform.localScale;
      rootCopy.building = false;
      foreach (var go in map.Values.OfType<GameObject>()) go.building = false;
      EngineHost.RefreshTree(rootCopy.transform);
      return map[original];
    }

    static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
    {
      var go = new GameObject(src.name, true);
      go.layer = src.layer; go.tag = src.tag; go.activeSelfRaw = src.activeSelf; go.hideFlags = src.hideFlags;
      map[src] = go;
      map[src.transform] = go.transform;
      foreach (var c in src.components)
      {
        if (c is Transform || c.destroyed) continue;
        var copy = (Component)Activator.CreateInstance(c.GetType(), true);
        if (c is Behaviour b) ((Behaviour)copy).enabledRaw = b.enabledRaw;
        go.Attach(copy);
        map[c] = copy;
      }
      foreach (var child in src.transform.children)
      {
        var cgo = CloneTree(child.gameObject, map);
        cgo.transform.SetParentRaw(go.transform);
        cgo.transform.localPosition = child.localPosition; cgo.transform.localRotation = child.localRotation; cgo.transform.localScale = child.localScale;
      }
      return go;
    }

    /// <summary>Copies what the engine serializes: public and [SerializeField] fields of a script (every field of an
    /// engine component), references inside the cloned hierarchy pointed at the copies.</summary>
    static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
    {
      bool script = src is MonoBehaviour || !(src is Component);
      for (var type = src.GetType(); type != null && type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
        foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        {
          if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
          if (script && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
          object v;
          if (CopyValue(f.GetValue(src), f.FieldType, map, out v)) f.SetValue(dst, v);
        }
    }

    static bool CopyValue(object v, Type type, Dictionary<Object, Object> map, out object result)
    {
      result = v;
      // A null field stays null in the copy here; Unity's serializer has no null for strings,
      // arrays, lists or serializable classes, so its clone holds empty values there.
      if (v == null) return !typeof(Delegate).IsAssignableFrom(type);
      if (v is Object o) { Object m; if (map.TryGetValue(o, out m)) result = m; return true; }
      var t = v.GetType();
      if (t.IsPrimitive || t.IsEnum || v is string || (t.IsValueType && t.Namespace == "UnityEngine")) return true;
      if (typeof(Delegate).IsAssignableFrom(t)) return false;
      if (t.IsArray)
      {
        var a = (Array)v; var copy = Array.CreateInstance(t.GetElementType(), a.Length);
        for (int i = 0; i < a.Length; i++) { object e; if (CopyValue(a.GetValue(i), t.GetElementType(), map, out e)) copy.SetValue(e, i); }
        result = copy; return true;
      }
      if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
      {
        var list = (IList)Activator.CreateInstance(t); var et = t.GetGenericArguments()[0];
        foreach (var item in (IList)v) { object e; list.Add(CopyValue(item, et, map, out e) ? e : null); }
        result = list; return true;
      }
      if (t.IsValueType) return true;
      if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
      if (!t.IsDefined(typeof(SerializableAttribute), false) || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return false;
      result = Activator.CreateInstance(t, true);
      CopyFields(v, result, map);
      return true;
    }
    #endregion
  }
}
