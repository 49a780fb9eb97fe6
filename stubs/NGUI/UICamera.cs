// Stand-in for NGUI's UICamera: the component on a camera that turns touches on the layers it sees into
// NGUI messages. There is no screen to touch: the host or a test delivers a press or a click to a
// GameObject with Press/Click, which send OnPress(bool) and OnClick as NGUI does.
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour
{
  internal static readonly List<UICamera> list = new List<UICamera>();

  /// <summary>Layers whose objects this camera sends events to.</summary>
  public int eventReceiverMask = -1;

  /// <summary>Sends OnPress(true), OnPress(false), then OnClick to go; false if go cannot be touched.</summary>
  public static bool Click(GameObject go)
  {
    if (!Press(go, true))
      return false;
    Press(go, false);
    go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
    return true;
  }

  /// <summary>Sends OnPress(pressed) to go; false if go cannot be touched.</summary>
  public static bool Press(GameObject go, bool pressed)
  {
    if (!CanTouch(go))
      return false;
    go.SendMessage("OnPress", pressed, SendMessageOptions.DontRequireReceiver);
    return true;
  }

  /// <summary>Active, its collider (if any) enabled, and not on a layer whose UICameras are all disabled.</summary>
  static bool CanTouch(GameObject go)
  {
    if (go == null || !go.activeInHierarchy)
      return false;
    Collider col = go.GetComponent<Collider>();
    if (col != null && !col.enabled)
      return false;
    int mask = 1 << go.layer;
    bool seen = false;
    foreach (UICamera uc in list)
    {
      Camera cam = uc.GetComponent<Camera>();
      if (cam == null || (cam.cullingMask & mask) == 0 || (uc.eventReceiverMask & mask) == 0)
        continue;
      if (uc.enabled && uc.gameObject.activeInHierarchy)
        return true;
      seen = true;
    }
    return !seen;
  }

  void Awake() { list.Add(this); }

  void OnDestroy() { list.Remove(this); }
}
