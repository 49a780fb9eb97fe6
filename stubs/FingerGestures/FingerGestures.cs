// Stand-in for the FingerGestures library's drag pieces: DragGesture, its phases, the fingers, the
// DragRecognizer component that reports drags by sending "OnDrag" to its object, and the ScreenRaycaster
// that names the cameras it picks objects through. There is no touch screen: the host or a test raises
// a drag on a recognizer with RaiseDrag, naming the selected object.
using UnityEngine;

public enum ContinuousGesturePhase { Started = 1, Updated = 2, Ended = 3 }

public static class FingerGestures
{
  public class Finger
  {
    public int Index;
  }
}

public class DragGesture
{
  public FingerGestures.Finger[] Fingers;
  public ContinuousGesturePhase Phase;
  /// <summary>Screen movement since the last update, in pixels.</summary>
  public Vector2 DeltaMove;
  /// <summary>The object under the finger when the drag started.</summary>
  public GameObject Selection;
}

public class DragRecognizer : MonoBehaviour
{
  /// <summary>Sends OnDrag(DragGesture) to this object, if the recognizer is enabled and active.</summary>
  public void RaiseDrag(ContinuousGesturePhase phase, Vector2 deltaMove, GameObject selection, int fingerIndex = 0)
  {
    if (!enabled || !gameObject.activeInHierarchy)
      return;
    DragGesture gesture = new DragGesture
    {
      Fingers = new[] { new FingerGestures.Finger { Index = fingerIndex } },
      Phase = phase,
      DeltaMove = deltaMove,
      Selection = selection
    };
    gameObject.SendMessage("OnDrag", gesture, SendMessageOptions.DontRequireReceiver);
  }
}

public class ScreenRaycaster : MonoBehaviour
{
  /// <summary>Cameras through which touches pick objects.</summary>
  public Camera[] Cameras;
}
