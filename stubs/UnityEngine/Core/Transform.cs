// Stand-in for UnityEngine.Transform: position, rotation and scale of a GameObject, local to its parent, and the
// parent/children hierarchy. World values are worked out through the parent chain (translate, rotate, scale).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
  public enum Space { World, Self }

  public class Transform : Component, IEnumerable
  {
    internal readonly List<Transform> children = new List<Transform>();
    Transform parentTr;

    internal Transform() { }

    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;
    public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

    public Vector3 position
    {
      get { return parentTr == null ? localPosition : parentTr.TransformPoint(localPosition); }
      set { localPosition = parentTr == null ? value : parentTr.InverseTransformPoint(value); }
    }
    public Quaternion rotation
    {
      get { return parentTr == null ? localRotation : parentTr.rotation * localRotation; }
      set { localRotation = parentTr == null ? value : Quaternion.Inverse(parentTr.rotation) * value; }
    }
    /// <summary>
    /// World scale here is the product of the local scales along the parent chain, with rotations
    /// ignored; Unity derives lossyScale from the full world matrix, so under a rotated parent with
    /// non-uniform scale the two can differ.
    /// </summary>
    public Vector3 lossyScale { get { return parentTr == null ? localScale : Vector3.Scale(parentTr.lossyScale, localScale); } }

    public Vector3 forward { get { return rotation * Vector3.forward; } }
    public Vector3 up { get { return rotation * Vector3.up; } }
    public Vector3 right { get { return rotation * Vector3.right; } }

    public Vector3 TransformPoint(Vector3 p)
    {
      var q = localPosition + localRotation * Vector3.Scale(localScale, p);
      return parentTr == null ? q : parentTr.TransformPoint(q);
    }
    public Vector3 InverseTransformPoint(Vector3 p)
    {
      var q = Quaternion.Inverse(localRotation) * ((parentTr == null ? p : parentTr.InverseTransformPoint(p)) - localPosition);
      return new Vector3(Div(q.x, localScale.x), Div(q.y, localScale.y), Div(q.z, localScale.z));
    }
    static float Div(float a, float b) { return b == 0 ? 0 : a / b; }
    public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

    #region Hierarchy
    public Transform parent { get { return parentTr; } set { SetParent(value, true); } }
    public Transform root { get { var t = this; while (t.parentTr != null) t = t.parentTr; return t; } }
    public int childCount { get { return children.Count; } }
    public Transform GetChild(int index) { return children[index]; }
    public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
    public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentTr) if (t == p) return true; return false; }

    public void SetParent(Transform p, bool worldPositionStays)
    {
      if (p == parentTr) return;
      Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
      SetParentRaw(p);
      if (worldPositionStays)
      {
        position = pos; rotation = rot;
        var ps = p == null ? Vector3.one : p.lossyScale;
        localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
      }
      EngineHost.RefreshTree(this);
    }
    internal void SetParentRaw(Transform p)
    {
      parentTr?.children.Remove(this);
      parentTr = p;
      p?.children.Add(this);
    }

    /// <summary>The child at that name or "a/b" path, inactive ones too.</summary>
    public Transform Find(string path)
    {
      var t = this;
      foreach (var part in path.Split('/'))
      {
        t = t.children.Find(c => c.name == part);
        if (t == null) return null;
      }
      return t;
    }
    public Transform FindChild(string path) { return Find(path); }
    #endregion
  }
}
