// Stand-in for Vuforia (QCAR 3.x): QCARBehaviour (the AR camera behaviour), ITrackerEventHandler and
// QCARRenderer. There is no camera or tracker engine here: on Start the behaviour initialises and starts
// the camera and the ImageTracker, tells its handlers OnInitialized (a handler registering later is told
// at once) and calls OnTrackablesUpdated on them every frame.
using System.Collections.Generic;
using UnityEngine;

public interface ITrackerEventHandler
{
  void OnInitialized();
  void OnTrackablesUpdated();
}

public class QCARBehaviour : MonoBehaviour
{
  private readonly List<ITrackerEventHandler> trackerEventHandlers = new List<ITrackerEventHandler>();
  private bool initialized;

  public void RegisterTrackerEventHandler(ITrackerEventHandler trackerEventHandler)
  {
    trackerEventHandlers.Add(trackerEventHandler);
    if (initialized)
      trackerEventHandler.OnInitialized();
  }

  void Start()
  {
    CameraDevice.Instance.Init(CameraDevice.CameraDirection.CAMERA_DEFAULT);
    CameraDevice.Instance.Start();
    TrackerManager.Instance.InitTracker<ImageTracker>().Start();
    initialized = true;
    foreach (ITrackerEventHandler handler in trackerEventHandlers.ToArray())
      handler.OnInitialized();
  }

  void Update()
  {
    if (!initialized)
      return;
    foreach (ITrackerEventHandler handler in trackerEventHandlers.ToArray())
      handler.OnTrackablesUpdated();
  }
}

public class QCARRenderer
{
  private static readonly QCARRenderer instance = new QCARRenderer();
  public static QCARRenderer Instance { get { return instance; } }

  /// <summary>The video background is known once the camera runs.</summary>
  public bool IsVideoBackgroundInfoAvailable()
  {
    return CameraDevice.Instance.IsStarted;
  }
}
