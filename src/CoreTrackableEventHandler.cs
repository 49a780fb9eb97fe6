/*
 * Connects Vuforia tracking-state changes on one GameObject to callbacks supplied from outside.
 * Start registers the component with the TrackableBehaviour on the same GameObject, and each later
 * status change becomes a found, lost or extended-tracking outcome. RegisterTracking supplies the
 * target and three callbacks; until it runs, found and lost changes only log. When the GameObject
 * is destroyed, the target is disposed, the handler unregisters, and the destroyed callback
 * receives the target.
 */
using UnityEngine;
using Vuforia;
using SelvoZa.ORE.Modules.CalleNo.Scanners;
using SelvoZa.ORE.Modules.Targets;
using Utilities;

/// <summary>
/// A custom handler that implements the ITrackableEventHandler interface.
/// </summary>
public class CoreTrackableEventHandler : MonoBehaviour, ITrackableEventHandler
{
    #region PRIVATE_MEMBER_VARIABLES
 
    private TrackableBehaviour mTrackableBehaviour;
    /// <summary>
    /// Set only by RegisterTracking and null until then, in which case the matching event only
    /// logs.
    /// </summary>
    private TargetManager.TrackingUpdate<IInitializableTarget> trackingFound;
    private TargetManager.TrackingUpdate<IInitializableTarget> trackingLost;
    private TargetManager.TrackingUpdate<IInitializableTarget> trackingDestroyed;
    private IInitializableTarget target;
 
    #endregion // PRIVATE_MEMBER_VARIABLES
 
 
 
    #region UNITY_MONOBEHAVIOUR_METHODS
    
    void Start()
    {
        mTrackableBehaviour = GetComponent<TrackableBehaviour>();
        // If this GameObject has no TrackableBehaviour, no status changes ever arrive, so the
        // handler stays idle apart from this error log.
        if (mTrackableBehaviour) {
            mTrackableBehaviour.RegisterTrackableEventHandler(this);
        } else {
            Log.Error("Core TrackableEvent Handler: Trackable Behaviour null");
        }
    }
    #endregion // UNITY_MONOBEHAVIOUR_METHODS
 
 
 
    #region PUBLIC_METHODS
 
    /// <summary>
    /// Implementation of the ITrackableEventHandler function called when the
    /// tracking state changes.
    /// </summary>
    public void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus,
        TrackableBehaviour.Status newStatus)
    {
        switch (newStatus) {
            case TrackableBehaviour.Status.NOT_FOUND:
            case TrackableBehaviour.Status.UNKNOWN:
            case TrackableBehaviour.Status.UNDEFINED:
                OnTrackingLost();
                break;
            case TrackableBehaviour.Status.DETECTED:
            case TrackableBehaviour.Status.TRACKED:
                // Coming back from EXTENDED_TRACKED to DETECTED or TRACKED resets extended
                // tracking on the image tracker before the found callback runs; from any other
                // previous status the reset is skipped.
                if (previousStatus == TrackableBehaviour.Status.EXTENDED_TRACKED) {
                    RequestFinderClearMap();
                }
                OnTrackingFound();
                break;
            case TrackableBehaviour.Status.EXTENDED_TRACKED:
                // Extended tracking raises no found or lost callback; only the target itself is
                // notified.
                if (target != null)
                    target.ExtendedTracked();
                else
                    Log.Error("Core Trackable Event Handler: No Target For Extended Tracking");
                break;
            default:
                break;
        }
    }

    public void RegisterTracking(IInitializableTarget target, TargetManager.TrackingUpdate<IInitializableTarget> trackingFound, TargetManager.TrackingUpdate<IInitializableTarget> trackingLost, TargetManager.TrackingUpdate<IInitializableTarget> trackingDestroyed) {
        this.trackingFound = trackingFound;
        this.trackingLost = trackingLost;
        this.trackingDestroyed = trackingDestroyed;
        this.target = target;
    }

    /// <summary>
    /// Returns the name of the target's current status, or the name of TrackingStatus.Unloaded when
    /// RegisterTracking has not supplied a target.
    /// </summary>
    public string GetTrackingStatus () {
        if (target != null)
            return target.CurrentTrackingStatus.ToString();
        else
            return TrackingStatus.Unloaded.ToString();
    }

    #endregion // PUBLIC_METHODS
 
 
 
    #region PRIVATE_METHODS
 
 
    private void OnTrackingFound()
    {
        Log.ReportEvent("Tracking Found", gameObject.name);
        if (trackingFound != null)
            trackingFound(target);
        else
            Log.Error("Core Trackable Event Handler: No Tracking Found Action");
    }
 
    private void OnTrackingLost()
    {
        Log.ReportEvent("Tracking Lost", gameObject.name);
        if (trackingLost != null)
            trackingLost(target);
        else
            Log.Debug("Core Trackable Event Handler: No Tracking Lost Action");
    }

    /// <summary>
    /// The target is disposed before trackingDestroyed receives it, so that callback gets an
    /// already disposed target; when no target was registered it receives null.
    /// </summary>
    void OnDestroy () {
        if (target != null)
            target.Dispose ();

        if (mTrackableBehaviour) {
            mTrackableBehaviour.UnregisterTrackableEventHandler(this);
        }

        if (trackingDestroyed != null)
            trackingDestroyed(target);
    }

    /// <summary>
    /// The reset goes through ARManager.WaitVuforiaInitialized, so before Vuforia reports
    /// initialization it is queued rather than dropped; with no tracker manager or image tracker it
    /// does nothing.
    /// </summary>
    public void RequestFinderClearMap()
    {
        ARManager.WaitVuforiaInitialized(() =>
        {
            if (TrackerManager.Instance != null)
            {
                ImageTracker iTracker = TrackerManager.Instance.GetTracker<ImageTracker>();
                if (iTracker != null)
                {
                    iTracker.ResetExtendedTracking();
                }
            }
        });
    }
    #endregion // PRIVATE_METHODS
}
