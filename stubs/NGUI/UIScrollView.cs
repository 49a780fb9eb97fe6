// Stand-in for NGUI's UIScrollView (on a clipped UIPanel, moving its content by moving the panel's
// transform against the clip offset) and UIDragScrollView (the drag forwarder that names its scroll
// view). Nothing is drawn; bounds come from the widgets' rectangles.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
  /// <summary>Moves the content back inside the clip region if it has left it; true if it moved.</summary>
  public bool RestrictWithinBounds(bool instant)
  {
    UIPanel panel = GetComponent<UIPanel>();
    if (panel == null || panel.clipping == UIDrawCall.Clipping.None)
      return false;
    bool any = false;
    Vector2 min = Vector2.zero, max = Vector2.zero;
    foreach (UIWidget w in GetComponentsInChildren<UIWidget>())
      foreach (Vector3 corner in w.worldCorners)
      {
        Vector3 p = transform.InverseTransformPoint(corner);
        min = any ? new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y)) : new Vector2(p.x, p.y);
        max = any ? new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y)) : new Vector2(p.x, p.y);
        any = true;
      }
    if (!any)
      return false;
    Vector4 clip = panel.baseClipRegion;
    Vector2 center = new Vector2(clip.x, clip.y) + panel.clipOffset;
    Vector2 offset = new Vector2(Constrain(min.x, max.x, center.x - clip.z * 0.5f, center.x + clip.z * 0.5f),
                                 Constrain(min.y, max.y, center.y - clip.w * 0.5f, center.y + clip.w * 0.5f));
    if (offset.x == 0f && offset.y == 0f)
      return false;
    transform.localPosition = transform.localPosition + new Vector3(offset.x, offset.y, 0f);
    panel.clipOffset = panel.clipOffset - offset;
    return true;
  }

  /// <summary>Shift that brings content [min, max] inside area [lo, hi], or, when larger, makes it cover the area.</summary>
  static float Constrain(float min, float max, float lo, float hi)
  {
    float extra = (max - min) - (hi - lo);
    if (extra > 0f)
    {
      lo -= extra;
      hi += extra;
    }
    if (min < lo) return lo - min;
    if (max > hi) return hi - max;
    return 0f;
  }
}

public class UIDragScrollView : MonoBehaviour
{
  /// <summary>The scroll view that drags on this object move.</summary>
  public UIScrollView scrollView;
}
