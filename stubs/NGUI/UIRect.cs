// Stand-in for NGUI's UIRect: the base of widgets and panels, with four edge anchors and the
// Start/Update/OnEnable hooks that widgets override (OnInit, OnStart, OnUpdate). Nothing is drawn;
// anchors keep the values set on them.
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
  /// <summary>One edge's anchor: relative position on the target (0 = left/bottom, 1 = right/top) plus pixels.</summary>
  [Serializable]
  public class AnchorPoint
  {
    public Transform target;
    public float relative;
    public int absolute;

    public AnchorPoint() { }
    public AnchorPoint(float relative) { this.relative = relative; }
  }

  public AnchorPoint leftAnchor = new AnchorPoint();
  public AnchorPoint rightAnchor = new AnchorPoint(1f);
  public AnchorPoint bottomAnchor = new AnchorPoint();
  public AnchorPoint topAnchor = new AnchorPoint(1f);

  protected bool mStarted;

  /// <summary>A re-enable after the first Start runs OnInit again.</summary>
  protected virtual void OnEnable()
  {
    if (mStarted)
      OnInit();
  }

  protected virtual void OnDisable() { }

  protected void Start()
  {
    mStarted = true;
    OnInit();
    OnStart();
  }

  protected void Update()
  {
    OnUpdate();
  }

  /// <summary>Runs at Start and at each later enable.</summary>
  protected virtual void OnInit() { }
  protected virtual void OnStart() { }
  protected virtual void OnUpdate() { }
}
