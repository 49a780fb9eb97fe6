// Stand-in for NGUI's UIPanel (and the Clipping enum of UIDrawCall): holds the widgets below it, its
// alpha, clipping and clip region, and fires onChange in LateUpdate after anything changed (a widget
// added, removed or changed, a new clip offset, the panel moved). Nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIPanel : UIRect
{
  public delegate void OnChangeDelegate();

  /// <summary>Called once a frame after the panel or its widgets changed.</summary>
  public OnChangeDelegate onChange;
  public bool cullWhileDragging = true;

  [SerializeField] float mAlpha = 1f;
  [SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
  [SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
  [SerializeField] Vector2 mClipOffset;

  readonly List<UIWidget> mWidgets = new List<UIWidget>();
  bool mChanged = true;
  Vector3 mLastPosition;

  /// <summary>A copy of the widgets drawn by this panel, so the caller may remove while iterating.</summary>
  public List<UIWidget> widgets { get { return new List<UIWidget>(mWidgets); } }

  public float alpha
  {
    get { return mAlpha; }
    set { if (mAlpha != value) { mAlpha = value; SetDirty(); } }
  }

  public UIDrawCall.Clipping clipping
  {
    get { return mClipping; }
    set { if (mClipping != value) { mClipping = value; SetDirty(); } }
  }

  /// <summary>Clip rectangle: center x, y and size z, w, before clipOffset.</summary>
  public Vector4 baseClipRegion
  {
    get { return mClipRange; }
    set { if (mClipRange != value) { mClipRange = value; SetDirty(); } }
  }

  public Vector2 clipOffset
  {
    get { return mClipOffset; }
    set { if (mClipOffset != value) { mClipOffset = value; SetDirty(); } }
  }

  /// <summary>The clip region's size when clipping, else the screen's.</summary>
  public float width { get { return mClipping != UIDrawCall.Clipping.None ? mClipRange.z : Screen.width; } }
  public float height { get { return mClipping != UIDrawCall.Clipping.None ? mClipRange.w : Screen.height; } }

  public void AddWidget(UIWidget w)
  {
    if (w != null && !mWidgets.Contains(w))
    {
      mWidgets.Add(w);
      SetDirty();
    }
  }

  public void RemoveWidget(UIWidget w)
  {
    if (mWidgets.Remove(w))
      SetDirty();
  }

  /// <summary>Orders the widgets by depth (a stable sort).</summary>
  public void SortWidgets()
  {
    List<UIWidget> sorted = mWidgets.OrderBy(w => w.depth).ToList();
    mWidgets.Clear();
    mWidgets.AddRange(sorted);
    SetDirty();
  }

  /// <summary>Marks the panel, and with includeChildren every widget in it, as changed.</summary>
  public void Invalidate(bool includeChildren)
  {
    SetDirty();
    if (includeChildren)
      foreach (UIWidget w in mWidgets)
        w.MarkAsChanged();
  }

  /// <summary>Without clipping every widget; with it, those whose rectangle overlaps the clip region.</summary>
  public bool IsVisible(UIWidget w)
  {
    if (mClipping == UIDrawCall.Clipping.None)
      return true;
    Vector2 center = new Vector2(mClipRange.x, mClipRange.y) + mClipOffset, half = new Vector2(mClipRange.z, mClipRange.w) * 0.5f;
    Vector3[] c = w.worldCorners;
    Vector3 min = transform.InverseTransformPoint(c[0]), max = transform.InverseTransformPoint(c[2]);
    return max.x > center.x - half.x && min.x < center.x + half.x && max.y > center.y - half.y && min.y < center.y + half.y;
  }

  internal void SetDirty() { mChanged = true; }

  /// <summary>The nearest panel at or above t; with createIfMissing, one is added to the root object.</summary>
  public static UIPanel Find(Transform trans, bool createIfMissing, int layer)
  {
    UIPanel p = Find(trans);
    if (p == null && createIfMissing && trans != null)
    {
      p = trans.root.gameObject.AddComponent<UIPanel>();
      p.gameObject.layer = layer;
    }
    return p;
  }

  internal static UIPanel Find(Transform trans)
  {
    for (Transform t = trans; t != null; t = t.parent)
    {
      UIPanel p = t.GetComponent<UIPanel>();
      if (p != null)
        return p;
    }
    return null;
  }

  void LateUpdate()
  {
    Vector3 pos = transform.position;
    if (pos != mLastPosition)
    {
      mLastPosition = pos;
      mChanged = true;
    }
    if (mChanged)
    {
      mChanged = false;
      if (onChange != null)
        onChange();
    }
  }
}

/// <summary>Stand-in for NGUI's UIDrawCall; only its clipping modes are used.</summary>
public static class UIDrawCall
{
  public enum Clipping { None, SoftClip }
}
