// Stand-in for NGUI's helper classes NGUITools (camera and parent lookups) and NGUIMath (spring easing).
using System;
using UnityEngine;

public static class NGUITools
{
  /// <summary>The camera that draws layer: a UICamera's first, else the main camera, else any enabled one.</summary>
  public static Camera FindCameraForLayer(int layer)
  {
    int mask = 1 << layer;
    foreach (UICamera uc in UICamera.list)
    {
      Camera cam = uc.GetComponent<Camera>();
      if (cam != null && (cam.cullingMask & mask) != 0)
        return cam;
    }
    Camera main = Camera.main;
    if (main != null && (main.cullingMask & mask) != 0)
      return main;
    foreach (Camera cam in UnityEngine.Object.FindObjectsOfType<Camera>())
      if (cam.enabled && (cam.cullingMask & mask) != 0)
        return cam;
    return null;
  }

  /// <summary>The first T on trans or above it, active or not.</summary>
  public static T FindInParents<T>(Transform trans) where T : Component
  {
    for (Transform t = trans; t != null; t = t.parent)
    {
      T comp = t.GetComponent<T>();
      if (comp != null)
        return comp;
    }
    return null;
  }
}

public static class NGUIMath
{
  /// <summary>Moves from towards to as a spring of the given strength would in deltaTime seconds
  /// (1 - (1 - strength/1000)^ms of the way, at most one second), the same at any frame rate.</summary>
  public static float SpringLerp(float from, float to, float strength, float deltaTime)
  {
    double ms = Math.Round(Math.Min(deltaTime, 1f) * 1000.0);
    float t = 1f - (float)Math.Pow(1.0 - 0.001 * strength, ms);
    return from + (to - from) * t;
  }
}
