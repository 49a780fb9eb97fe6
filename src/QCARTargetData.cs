using System;
using UnityEngine;
using Targets;
using Utilities;
using SelvoZa.ORE.Modules.CalleNo.Scanners;
using SelvoZa.ORE.Modules.Targets;

/// <summary>
/// QCAR target data.
/// Stores the Qualcomm target information and creates it on the Unity target within the given parent.
/// </summary>
public class QCARTargetData : ScannerTargetData
{
    // The Target that should be augmented by this book object
    private Target target;

    // The Trackable that holds the Target so we can setup its Tracking Result Changed Event Handler, 
    // and get its ID from the target data paths dictionary
    private TrackableBehaviour trackable;
    private Vector2 size;

    public QCARTargetData(Target target, TrackableBehaviour trackable)
    {
        this.target = target;
        this.trackable = trackable;
        // Vector3.zero converts to a zero Vector2, so this overload leaves the size at 0 by 0.
        size = Vector3.zero;
    }

    public QCARTargetData(Target target, TrackableBehaviour trackable, Vector2 size)
    {
        this.target = target;
        this.trackable = trackable;
        this.size = size;
    }

    public override void Create(TargetManager.TrackingUpdate<IInitializableTarget> trackingFound, TargetManager.TrackingUpdate<IInitializableTarget> trackingLost, TargetManager.TrackingUpdate<IInitializableTarget> trackingDestroyed, Action<IInitializableTarget, ScannerTargetData> addTarget, Action<ScannerTargetData> targetCreationFailed)
    {
        if (target != null)
        {
            CoreTrackableEventHandler trackableEventHandler = trackable.gameObject.GetComponent<CoreTrackableEventHandler>();
            // Removing any existing handler first keeps a single registration per trackable.
            // Destroy takes effect at the end of the frame, so the old and new handlers coexist
            // until then.
            if (trackableEventHandler != null)
            {
                UnityEngine.Object.Destroy(trackableEventHandler);
                trackableEventHandler = null;
            }
            trackableEventHandler = trackable.gameObject.AddComponent<CoreTrackableEventHandler>();
            trackableEventHandler.RegisterTracking(target, trackingFound, trackingLost, trackingDestroyed);
            // The cast throws if the trackable is not an ExtendedTrackable while the target asks
            // for extended tracking.
            if (target.ExtendedTracking)
            {
                ((ExtendedTrackable)trackable.Trackable).StartExtendedTracking();
            }
            // Assigns the Target data and gets it setup within the trackable while passing on a reference of the User Interface (canvas) object
            // This allows the asset to control whether or not the User Interface (canvas) is visible when found or lost.
            target.Init(trackable.gameObject, GetType(), size, trackableEventHandler);
            // The target is reported only after its handler and Init are in place, so tracking
            // callbacks find it ready.
            addTarget(target, this);
        }
        else
        {
            // The failure callback runs before the hard error is raised.
            targetCreationFailed(this);
            ErrorSystem.RaiseHardError(new Exception("QCAR Target Data: Create: Failed to create target."), GlobalDataKeys.ErrorKeys.LOCAL_CONTENT_ERROR);
        }
    }
}
