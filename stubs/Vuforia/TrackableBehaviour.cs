// Stand-in for Vuforia (QCAR 3.x): TrackableBehaviour with its Status, ITrackableEventHandler, Trackable,
// ExtendedTrackable and ImageTarget (its size from the data set). No recognition here: the host or a test
// tells a trackable what the camera sees (OnTrackerUpdate); it is seen only while its data set is active in
// the started ImageTracker, and with extended tracking on, losing sight of it gives EXTENDED_TRACKED as
// Vuforia does.
using System.Collections.Generic;
using UnityEngine;

public interface ITrackableEventHandler
{
  void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
}

public interface Trackable
{
  /// <summary>Here: the 1-based position of the target in its data set's xml.</summary>
  int ID { get; }
  string Name { get; }
}

public interface ExtendedTrackable : Trackable
{
  bool StartExtendedTracking();
}

/// <summary>An image target of a data set; its size is the data set's (size="w h").</summary>
public interface ImageTarget : ExtendedTrackable
{
  Vector2 GetSize();
}

internal sealed class ImageTargetImpl : ImageTarget
{
  private readonly Vector2 size;

  internal ImageTargetImpl(int id, string name, Vector2 size, DataSet dataSet)
  {
    ID = id;
    Name = name;
    this.size = size;
    DataSet = dataSet;
  }

  public int ID { get; private set; }
  public string Name { get; private set; }
  internal DataSet DataSet { get; private set; }
  internal bool ExtendedTracking { get; private set; }

  public Vector2 GetSize()
  {
    return size;
  }

  public bool StartExtendedTracking()
  {
    ExtendedTracking = true;
    return true;
  }
}

public class TrackableBehaviour : MonoBehaviour
{
  public enum Status { UNKNOWN, UNDEFINED, NOT_FOUND, DETECTED, TRACKED, EXTENDED_TRACKED }

  private readonly List<ITrackableEventHandler> trackableEventHandlers = new List<ITrackableEventHandler>();

  public Trackable Trackable { get; internal set; }
  public Status CurrentStatus { get; private set; }

  public void RegisterTrackableEventHandler(ITrackableEventHandler trackableEventHandler)
  {
    trackableEventHandlers.Add(trackableEventHandler);
  }

  public bool UnregisterTrackableEventHandler(ITrackableEventHandler trackableEventHandler)
  {
    return trackableEventHandlers.Remove(trackableEventHandler);
  }

  /// <summary>
  /// Host/test hook: what the tracker makes of this trackable in the camera's view (e.g. TRACKED when it
  /// comes into view, NOT_FOUND when it leaves). False when it cannot be seen: its data set is not active
  /// or the ImageTracker is stopped.
  /// </summary>
  public bool OnTrackerUpdate(Status newStatus)
  {
    ImageTargetImpl target = (ImageTargetImpl)Trackable;
    if (newStatus >= Status.DETECTED)
    {
      ImageTracker tracker = TrackerManager.Instance.GetTracker<ImageTracker>();
      if (tracker == null || !tracker.IsTracking(target.DataSet))
        return false;
    }
    else if (target.ExtendedTracking && (CurrentStatus == Status.TRACKED || CurrentStatus == Status.DETECTED))
      newStatus = Status.EXTENDED_TRACKED;
    SetStatus(newStatus);
    return true;
  }

  internal void SetStatus(Status newStatus)
  {
    Status previousStatus = CurrentStatus;
    if (previousStatus == newStatus)
      return;
    CurrentStatus = newStatus;
    foreach (ITrackableEventHandler handler in trackableEventHandlers.ToArray())
      handler.OnTrackableStateChanged(previousStatus, newStatus);
  }
}
