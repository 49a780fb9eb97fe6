// Stand-in for NGUI's UIWidget: a rectangle of width x height around a pivot, with a color and alpha,
// registered with the UIPanel above it while enabled. Nothing is drawn; changes mark the panel dirty so
// that its onChange fires.
using UnityEngine;

public class UIWidget : UIRect
{
  public enum Pivot { Center = 4 }
  public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }

  [SerializeField] protected Color mColor = Color.white;
  [SerializeField] protected Pivot mPivot = Pivot.Center;
  [SerializeField] protected int mWidth = 100;
  [SerializeField] protected int mHeight = 100;
  [SerializeField] protected int mDepth;

  /// <summary>Which side follows the other through aspectRatio when a dimension is set.</summary>
  public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;
  public float aspectRatio = 1f;

  protected UIPanel mPanel;
  protected Vector3[] mCorners = new Vector3[4];

  public Color color
  {
    get { return mColor; }
    set { if (mColor != value) { mColor = value; MarkAsChanged(); } }
  }

  public float alpha
  {
    get { return mColor.a; }
    set { Color c = mColor; c.a = value; color = c; }
  }

  public Pivot pivot
  {
    get { return mPivot; }
    set { if (mPivot != value) { mPivot = value; MarkAsChanged(); } }
  }

  /// <summary>Draw order within the panel (SortWidgets).</summary>
  public int depth
  {
    get { return mDepth; }
    set { if (mDepth != value) { mDepth = value; MarkAsChanged(); } }
  }

  /// <summary>Ignored while the width follows the height.</summary>
  public int width
  {
    get { return mWidth; }
    set { if (mWidth != value && keepAspectRatio != AspectRatioSource.BasedOnHeight) SetDimensions(value, mHeight); }
  }

  /// <summary>Ignored while the height follows the width.</summary>
  public int height
  {
    get { return mHeight; }
    set { if (mHeight != value && keepAspectRatio != AspectRatioSource.BasedOnWidth) SetDimensions(mWidth, value); }
  }

  /// <summary>The panel this widget belongs to: the nearest UIPanel above it unless one was assigned.</summary>
  public UIPanel panel
  {
    get { if (mPanel == null) mPanel = UIPanel.Find(transform); return mPanel; }
    set { mPanel = value; }
  }

  /// <summary>Seen when enabled, active, not faded out (alpha times the panel's) and inside its panel's clip region.</summary>
  public bool isVisible
  {
    get
    {
      float finalAlpha = mColor.a * (panel != null ? panel.alpha : 1f);
      return enabled && gameObject.activeInHierarchy && finalAlpha > 0.001f && (panel == null || panel.IsVisible(this));
    }
  }

  /// <summary>Bottom-left, top-left, top-right, bottom-right, in world space.</summary>
  public Vector3[] worldCorners
  {
    get
    {
      Vector2 po = PivotOffset(mPivot);
      float x0 = -po.x * mWidth, y0 = -po.y * mHeight, x1 = x0 + mWidth, y1 = y0 + mHeight;
      Transform t = transform;
      mCorners[0] = t.TransformPoint(new Vector3(x0, y0, 0f));
      mCorners[1] = t.TransformPoint(new Vector3(x0, y1, 0f));
      mCorners[2] = t.TransformPoint(new Vector3(x1, y1, 0f));
      mCorners[3] = t.TransformPoint(new Vector3(x1, y0, 0f));
      return mCorners;
    }
  }

  static Vector2 PivotOffset(Pivot p)
  {
    int i = (int)p;
    return new Vector2((i % 3) * 0.5f, 1f - (i / 3) * 0.5f);
  }

  void SetDimensions(int w, int h)
  {
    mWidth = w;
    mHeight = h;
    if (keepAspectRatio == AspectRatioSource.BasedOnWidth)
      mHeight = Mathf.RoundToInt(mWidth / aspectRatio);
    else if (keepAspectRatio == AspectRatioSource.BasedOnHeight)
      mWidth = Mathf.RoundToInt(mHeight * aspectRatio);
    else if (mHeight != 0)
      aspectRatio = (float)mWidth / mHeight;
    MarkAsChanged();
  }

  /// <summary>Tells the panel that this widget needs rebuilding.</summary>
  public void MarkAsChanged()
  {
    if (mPanel != null)
      mPanel.SetDirty();
  }

  /// <summary>Fits a BoxCollider on this object to the widget's rectangle.</summary>
  public void ResizeCollider()
  {
    BoxCollider box = GetComponent<BoxCollider>();
    if (box == null)
      return;
    Vector2 po = PivotOffset(mPivot);
    box.center = new Vector3((0.5f - po.x) * mWidth, (0.5f - po.y) * mHeight, box.center.z);
    box.size = new Vector3(mWidth, mHeight, box.size.z);
  }

  /// <summary>Rounds the position to whole pixels and the scale to +-1.</summary>
  public virtual void MakePixelPerfect()
  {
    Transform t = transform;
    Vector3 p = t.localPosition;
    t.localPosition = new Vector3(Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.y), Mathf.RoundToInt(p.z));
    Vector3 s = t.localScale;
    t.localScale = new Vector3(s.x < 0f ? -1f : 1f, s.y < 0f ? -1f : 1f, 1f);
  }

  /// <summary>Moves the widget to the panel now above it, if that changed.</summary>
  public void ParentHasChanged()
  {
    if (mPanel == null)
      return;
    UIPanel p = UIPanel.Find(transform);
    if (p != mPanel)
    {
      mPanel.RemoveWidget(this);
      mPanel = p;
      if (p != null)
        p.AddWidget(this);
    }
  }

  protected override void OnInit()
  {
    base.OnInit();
    if (panel != null)
      mPanel.AddWidget(this);
  }

  protected override void OnDisable()
  {
    if (mPanel != null)
      mPanel.RemoveWidget(this);
    mPanel = null;
    base.OnDisable();
  }
}
