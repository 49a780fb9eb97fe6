// Stand-in for NGUI's button family: UIWidgetContainer (their common base), UIButtonColor (tints its
// tween target's widget on hover/press), UIButton (runs its onClick delegates when clicked, and shows
// disabledColor while disabled), UISlider and UIGrid (lays its children out in cells).
// Nothing is drawn; the tint is set at once.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}

public class UIButtonColor : UIWidgetContainer
{
  /// <summary>The object whose widget is tinted; this one if not set.</summary>
  public GameObject tweenTarget;
  public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
  public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
  public float duration = 0.2f;

  protected Color mDefaultColor;
  protected UIWidget mWidget;

  protected virtual void Awake()
  {
    if (tweenTarget == null)
      tweenTarget = gameObject;
    mWidget = tweenTarget.GetComponent<UIWidget>();
    if (mWidget != null)
      mDefaultColor = mWidget.color;
  }

  protected virtual void OnPress(bool isPressed)
  {
    if (enabled && mWidget != null)
      mWidget.color = isPressed ? pressed : mDefaultColor;
  }
}

public class UIButton : UIButtonColor
{
  /// <summary>The button whose onClick is running.</summary>
  public static UIButton current;
  public List<EventDelegate> onClick = new List<EventDelegate>();
  public Color disabledColor = Color.grey;

  /// <summary>Clickable: enabled, with its collider (if it has one) enabled. Setting it switches the collider
  /// (or the button) and tints the widget disabledColor or back.</summary>
  public bool isEnabled
  {
    get
    {
      if (!enabled)
        return false;
      Collider col = GetComponent<Collider>();
      return col == null || col.enabled;
    }
    set
    {
      Collider col = GetComponent<Collider>();
      if (col != null)
        col.enabled = value;
      else
        enabled = value;
      if (mWidget != null)
        mWidget.color = value ? mDefaultColor : disabledColor;
    }
  }

  protected virtual void OnClick()
  {
    if (current == null && isEnabled)
    {
      current = this;
      EventDelegate.Execute(onClick);
      current = null;
    }
  }
}

public class UISlider : UIWidgetContainer
{
}

public class UIGrid : UIWidgetContainer
{
  public float cellWidth = 200f;
  public float cellHeight = 200f;
  /// <summary>Cells per row; 0 puts all children in one row.</summary>
  public int maxPerLine;
  public bool hideInactive = true;

  /// <summary>Places the children left to right, rows going down, one cell apart.</summary>
  public void Reposition()
  {
    int x = 0, y = 0;
    foreach (Transform t in transform)
    {
      if (hideInactive && !t.gameObject.activeSelf)
        continue;
      t.localPosition = new Vector3(cellWidth * x, -cellHeight * y, t.localPosition.z);
      if (++x >= maxPerLine && maxPerLine > 0)
      {
        x = 0;
        ++y;
      }
    }
  }
}
