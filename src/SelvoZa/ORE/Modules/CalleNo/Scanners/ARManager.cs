/*
 * Turns the AR cameras on and off in step with the application state, creates the configured
 * scanners, and drives target creation by calling the target manager's UpdateTargets every frame.
 * Every Status assignment is broadcast to ChangedARState subscribers, so scanners that subscribe
 * follow the manager into active, inactive and destroying states. Work that needs the Vuforia SDK
 * goes through WaitVuforiaInitialized, which queues it in static fields shared by all instances
 * and runs it once OnInitialized has fired. Init must be called before use; until then Update
 * skips the target manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Vuforia;
using Utilities;

namespace SelvoZa.ORE.Modules.CalleNo.Scanners
{
    public class ARManager : ConfigurationBase, ITrackerEventHandler
    {
        public delegate void ARStateChanged(ObjectStatus currentState);
        public delegate void ARStateChangedRegister(ARStateChanged callback);
        private event ARStateChanged ChangedARState;

        /// <summary>
        /// Removing the callback first means subscribing it twice leaves one copy, so its owner is
        /// notified once per change.
        /// </summary>
        public void RegisterARStateChange(ARStateChanged callback)
        {
            // Always remove callback before attempting to add it. This is to prevent it
            // from being added to the delegate twice
            if (ChangedARState != null)
            {
                ChangedARState -= callback;
            }

            ChangedARState += callback;
        }

        public void UnregisterARStateChange(ARStateChanged callback)
        {
            if (ChangedARState != null)
            {
                ChangedARState -= callback;
            }
        }

        public override ObjectStatus Status
        {
            get { return base.Status; }
            // Subscribers are notified after the base status is stored, so they read the new
            // value; every assignment notifies, even when the value is unchanged.
            protected set
            {
                base.Status = value;

                if (ChangedARState != null)
                {
                    ChangedARState(Status);
                }
            }
        }

        /*
         * child scanner classes should add targets using this function
         */

        private Targets.TargetManager targetManager;
        private List <ScannerBase> scanners = new List<ScannerBase>();

        /// <summary>
        /// The data is only queued here; it becomes a target on the next Update, when UpdateTargets
        /// drains the queue.
        /// </summary>
        public void AddTarget(ScannerTargetData target)
        {
            targetManager.EnqueueTargetData(target);
        }

        /// <summary>
        /// Static, so once any instance has seen Vuforia initialize, every later
        /// WaitVuforiaInitialized call runs its action at once; nothing here sets it back to false.
        /// </summary>
        private static bool inited = false;
        private static Queue <Action> initActions = new Queue<Action>();
        private static object initLock = new object();

        /// <summary>
        /// Setting inited before queueing the check makes this same call flush every action queued
        /// before initialization, followed by the check itself. The camera is restarted when video
        /// background info is unavailable, or when no image tracker exists yet, in which case the
        /// tracker is also created.
        /// </summary>
        public void OnInitialized()
        {
            inited = true;
            WaitVuforiaInitialized(() =>
            {
                bool initImageTracker = TrackerManager.Instance.GetTracker<ImageTracker>() == null;
                if (!QCARRenderer.Instance.IsVideoBackgroundInfoAvailable() || initImageTracker)
                {
                    ReinitCamera(initImageTracker);
                }
            });
        }

        /// <summary>
        /// Each action is enqueued first. Once initialized, the whole queue runs in FIFO order
        /// under the lock, so earlier deferred actions run before this one. Before initialization
        /// the call only stores the action.
        /// </summary>
        public static void WaitVuforiaInitialized (Action initAction)
        {
            lock (initLock) {
                initActions.Enqueue(initAction);
                if (inited) {
                    while (initActions.Count > 0) {
                        initActions.Dequeue()();
                    }
                }
            }
        }

        private void ReinitCamera (bool initImageTracker)
        {
            // The order is: deinitialize the camera, create the image tracker if requested, then
            // initialize and start the default camera.
            CameraDevice.Instance.Deinit();
            if (initImageTracker) {
                TrackerManager.Instance.InitTracker<ImageTracker>();
            }
            CameraDevice.Instance.Init(CameraDevice.CameraDirection.CAMERA_DEFAULT);
            CameraDevice.Instance.Start();
        }

        public void OnTrackablesUpdated()
        {
        }

        /// <summary>
        /// Status becomes Init before scanners are created and becomes Inactive only at the end.
        /// Any scanner that subscribed through RegisterARStateChange therefore receives Inactive
        /// and is deactivated by ScannerBase's handler. If no targetManager is passed, a new one is
        /// created with all limits disabled.
        /// </summary>
        public void Init (ScannerData[] scannersData, ApplicationManager.ChangedApplicationStateRegister register, IAnalyticsTarget analyticsTarget, IAnalyticsExperience analyticsExperience, IAnalyticsVideo analyticsVideo, IAnalyticsAudio analyticsAudio, Targets.TargetManager targetManager = null)
        {
            ApplicationManager.DoOnApplicationQuit += IfActiveDeactivate;
            ApplicationManager.DoOnApplicationWillPause += IfActiveDeactivate;
            ApplicationManager.DoOnApplicationPause += DoOnApplicationPause;

            ApplicationManager.ARCamera.RegisterTrackerEventHandler(this);

            Status = ObjectStatus.Init;

            if (targetManager != null) {
                this.targetManager = targetManager;
            } else {
                this.targetManager = new Targets.TargetManager();
            }

            // create the scanners
            for (var i = 0; i < scannersData.Length; i++)
            {
                var scanner = scannersData[i].Create(this);
                scanners.Add(scanner);
            }
                        
            register(HandleApplicationManagerChangedApplicationState);
            this.targetManager.Init(register, analyticsTarget, analyticsExperience, analyticsVideo, analyticsAudio);
            Status = ObjectStatus.Inactive;
        }

        /// <summary>
        /// Only resuming is handled here; before a pause, the will-pause subscription deactivates
        /// an active manager.
        /// </summary>
        private void DoOnApplicationPause(bool pause)
        {
            // if the program is entering play
            if (!pause)
            {
                // activate
                CheckIfShouldActivate();
            }
        }

        private void CheckIfShouldActivate()
        {
            ApplicationManager instance = ApplicationManager.Instance;

            // If the instance is not null and the application state is AR
            if (instance != null && instance.State == ApplicationManager.ApplicationState.AR)
            {
                // Activate the manager
                Activate();
            }
        }

        private void IfActiveDeactivate()
        {
            if (Status == ObjectStatus.Active)
            {
                Deactivate();
            }
        }

        void Update()
        {
            if (targetManager != null)
            {
                targetManager.UpdateTargets();
            }
        }

        /// <summary>
        /// ReInit destroys the manager; any other non-AR state deactivates it, but only if it is
        /// currently active.
        /// </summary>
        void HandleApplicationManagerChangedApplicationState(ApplicationManager.ApplicationState oldState, ApplicationManager.ApplicationState currentState)
        {
            switch (currentState)
            {
                case ApplicationManager.ApplicationState.AR:
                    Activate();
                    break;
                case ApplicationManager.ApplicationState.ReInit:
                    Destroy();
                    break;
                default:
                    // only deactivate once
                    if (Status == ObjectStatus.Active)
                    {
                        Deactivate();
                    }
                    break;
            }
        }

        protected override bool DoActivate()
        {
            // activate cameras
            if (ApplicationManager.BackgroundCamera && ApplicationManager.ObjectCamera)
            {
                ApplicationManager.BackgroundCamera.enabled = true;
                ApplicationManager.BackgroundCamera.gameObject.SetActive(true);
                // This limits the background camera to the single layer named by the key; for
                // example, layer 8 gives a mask of 256.
                ApplicationManager.BackgroundCamera.cullingMask = 1 << LayerMask.NameToLayer(GlobalDataKeys.Layers.BACKGROUND_CAMERA_LAYER);

                ApplicationManager.ObjectCamera.enabled = true;
                ApplicationManager.ObjectCamera.gameObject.SetActive(true);

                Log.ReportEvent("ARManagerActivate");
            }
            else
            {
                // Returns false without enabling anything when either camera is missing.
                return false;
            }
            return true;
        }

        protected override bool DoDeactivate()
        {
            // deactivate cameras
            if (ApplicationManager.BackgroundCamera && ApplicationManager.ObjectCamera)
            {
                // A culling mask of 0 leaves the background camera enabled but rendering no
                // layers, while the object camera is disabled outright.
                ApplicationManager.BackgroundCamera.cullingMask = 0;
                ApplicationManager.ObjectCamera.enabled = false;
            }
            else
            {
                return false;
            }
            return true;
        }

        protected override bool DoDestroy()
        {
            // Unsubscribing from the static application events stops them calling a destroyed
            // manager.
            ApplicationManager.DoOnApplicationPause -= DoOnApplicationPause;
            ApplicationManager.DoOnApplicationWillPause -= IfActiveDeactivate;
            ApplicationManager.DoOnApplicationQuit -= IfActiveDeactivate;

            // deactivate cameras
            if (Status == ObjectStatus.Active)
            {
                Deactivate();
            }

            // Broadcasting Destroying makes subscribed scanners destroy themselves through
            // ScannerBase's handler.
            Status = ObjectStatus.Destroying;
            return true;
        }
    }
}
