/*
 * Turns target data queued by scanners into live AR targets and decides which targets may track at
 * the same time. UpdateTargets, called every frame by the AR manager, checks each queued item
 * against the count and type limits and asks it to create itself; the creation callbacks then add
 * the result to the target list. The tracking callbacks activate or deactivate targets, dispose
 * extended-tracking or untracked targets when limits are reached, and raise the static found and
 * lost events. The queue, the pending set and the target list are static, so every instance shares
 * them, while the limits belong to each instance.
 */
using SelvoZa.ORE.Modules.CalleNo.Scanners;
using UnityEngine;
using System.Linq;
using System;
using System.Collections.Generic;
using Vuforia;

namespace SelvoZa.ORE.Modules.Targets
{
    /// <summary>
    /// Moderates targets and user it's creating
    /// </summary>
    public class TargetManager
    {
        public delegate void TrackingUpdate<TargetInterface>(TargetInterface target) where TargetInterface : IARTarget;
        private TrackingEffects.TrackingEffectsManager trackingEffectsManager;

        // analytics
        private IAnalyticsTarget analyticsTarget;
        private IAnalyticsExperience analyticsExperience;
        private IAnalyticsVideo analyticsVideo;
        private IAnalyticsAudio analyticsAudio;

        /// <summary>
        /// Maximum number of targets that can track simultaniously (-1 is disabled)
        /// </summary>
        int maximumTargets = -1;

        /// <summary>
        /// Maximum number of trackers of one type that can track simultaniously (-1 is disabled)
        /// </summary>
        int maximumTrackingScanners = -1;

        /// <summary>
        /// Maximum number of inactive trackers to keep in memory (-1 is disabled)
        /// </summary>
        int targetCache = -1;

        /// <summary>
        /// Starting from an empty delegate means invoking the event never finds it null. The add
        /// accessor removes the handler first, so subscribing twice leaves one copy.
        /// </summary>
        private static event Action<IARTarget> _trackingFoundEvent = delegate { };
        public static event Action<IARTarget> TrackingFoundEvent {
            add { _trackingFoundEvent -= value; 
                  _trackingFoundEvent += value; }
            remove { _trackingFoundEvent -= value;}
        }

        private static event Action<IARTarget> _trackingLostEvent = delegate { };
        public static event Action<IARTarget> TrackingLostEvent {
            add { _trackingLostEvent -= value; 
                  _trackingLostEvent += value; }
            remove { _trackingLostEvent -= value;}
        }

        /// <summary>
        /// Overload constructor when no parameters are specified. It's important to keep this since the constructor
        /// is called in it's zero parameter form when built from the unity inspector
        /// </summary>
        public TargetManager() { }

        /// <summary>
        /// Each limit takes -1 to disable it; the parameterless constructor leaves all three
        /// disabled.
        /// </summary>
        public TargetManager (int maximumTargets, int maximumTrackingScanners, int targetCache)
        {
            this.maximumTargets = maximumTargets;
            this.maximumTrackingScanners = maximumTrackingScanners;
            this.targetCache = targetCache;
        }

        /// <summary>
        /// Target data found be Scanners
        /// </summary>
        private static Queue<ScannerTargetData> foundTargetData = new Queue<ScannerTargetData>();

        /// <summary>
        /// Holds data from the start of its creation until the AddTarget or TargetCreationFailed
        /// callback.
        /// </summary>
        private static HashSet<ScannerTargetData> pendingTargetData = new HashSet<ScannerTargetData>();

        /// <summary>
        /// Targets managed by this class
        /// </summary>
        private static List<IARTarget> targets = new List<IARTarget>();


        public void Init(ApplicationManager.ChangedApplicationStateRegister appStateRegister, IAnalyticsTarget analyticsTarget, IAnalyticsExperience analyticsExperience, IAnalyticsVideo analyticsVideo, IAnalyticsAudio analyticsAudio)
        {
            this.analyticsTarget = analyticsTarget;
            this.analyticsExperience = analyticsExperience;
            this.analyticsVideo = analyticsVideo;
            this.analyticsAudio = analyticsAudio;

            ApplicationManager.ApplicationStateChanged trackingEffectsAppChanged;
            Action<IARTarget> trackingFoundEvent;

            // The effects manager is optional; its found handler and application-state handler are
            // subscribed only when it exists and its Init succeeds.
            if (trackingEffectsManager != null && trackingEffectsManager.Init(AreAnyTargetsTracked,
                out trackingEffectsAppChanged, out trackingFoundEvent))
            {
                // Event subscription registration
                TargetManager.TrackingFoundEvent += trackingFoundEvent;

                appStateRegister(trackingEffectsAppChanged);
            }

            // Leaving AR deactivates every target that is tracking; untracked and
            // extended-tracking targets are left alone.
            appStateRegister(delegate(ApplicationManager.ApplicationState oldState, ApplicationManager.ApplicationState newState){
                if(newState != ApplicationManager.ApplicationState.AR){
                    foreach (IARTarget target in targets) {
                        if (target != null && target.CurrentTrackingStatus == TrackingStatus.Tracking) {
                            target.Deactivate ();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Queues found target data to be created
        /// </summary>
        public void EnqueueTargetData(ScannerTargetData target)
        {
            foundTargetData.Enqueue(target);
        }

        /// <summary>
        /// Each item is checked once when it is dequeued. Data rejected because the count or type
        /// limit is reached is dropped, not requeued.
        /// </summary>
        public void UpdateTargets() {
            // create new target
            while (foundTargetData.Count > 0)
            {
                ScannerTargetData foundData = foundTargetData.Dequeue();
                if (RoomForTarget() && TypeAcceptable(foundData.GetType()))
                {
                    Utilities.Log.Debug("Target Manager: IARTarget Found: Creating");
                    // Stays pending until creation calls AddTarget or TargetCreationFailed, which
                    // may happen within Create.
                    pendingTargetData.Add(foundData);
                    foundData.Create(TrackingFound, TrackingLost, TrackingDestroyed, AddTarget, TargetCreationFailed);
                }
                else
                {
                    Utilities.Log.Debug("Target Manager: IARTarget Found: Ignoring");
                }
            }
        }

        public override bool Equals(System.Object obj)
        {
            TargetManager other = obj as TargetManager;
            if ((object)other == null) {
                return false;
            }
            // Only the three limits are compared, so managers with the same limits are equal
            // regardless of their analytics or effects fields.
            return maximumTargets == other.maximumTargets && maximumTrackingScanners == other.maximumTrackingScanners && targetCache == other.targetCache;
        }

        void TrackingFound(IARTarget target)
        {
            // Found reports outside the AR state are ignored entirely: the target is not activated
            // and no found event is raised.
            if (ApplicationManager.Instance.State != ApplicationManager.ApplicationState.AR)
            {
                return;
            }

            // activate target; one returning from extended tracking already holds its place
            if (target.CurrentTrackingStatus == TrackingStatus.ExtendedTracking || RoomForTarget())
            {
                // The incoming target is counted as active here, so the cache trim leaves room for
                // it.
                ClearInactiveTargetsToLimit(target);
                // The experience UI is cleared only for a target coming from Untracked, not for
                // one returning from extended tracking.
                if (target.CurrentTrackingStatus == TrackingStatus.Untracked)
                {
                    UIManager.ClearExperienceUI();
                }
                ProfileReport.Report(ProfileReport.ProfileType.TargetToInstatiate, ProfileReport.ProfileFlag.Begin, target.ToString());

                target.Activate(trackingEffectsManager);
                _trackingFoundEvent(target);
            }
        }

        bool AreAnyTargetsTracked()
        {
            // True when at least one managed target is tracking; this check is handed to the
            // effects manager in Init.
            IARTarget armarkerTarget = targets.Find(delegate (IARTarget t)
            {
                return (t.CurrentTrackingStatus == TrackingStatus.Tracking);
            });

            return (armarkerTarget != null);
        }

        void TrackingLost(IARTarget target)
        {
            // Only a tracking target is reported lost and deactivated; a target in any other
            // status is ignored.
            if (target.CurrentTrackingStatus == TrackingStatus.Tracking)
            {
                _trackingLostEvent(target);
                target.Deactivate();
            }
        }

        void TrackingDestroyed(IARTarget target)
        {
            targets.Remove(target);
        }

        /***
         * Adds an IInitializableTarget to the target list. This function will usually
         * be passed to a Target Constructor.
         ***/
        void AddTarget(IARTarget target, ScannerTargetData targetData)
        {
            // A null target is not listed, but its data still leaves the pending set.
            if (target != null)
            {
                target.RegisterWithAnalytics(analyticsTarget, analyticsExperience, analyticsVideo, analyticsAudio);
                targets.Add(target);
            }

            pendingTargetData.Remove(targetData);
        }

        /***
         * TargetCreationFailed gets passed to the ScannerTargetData.Create as an Action 
         * This means it gets invoked on the main thread whenever a send failed to instantiate in the scene
         ***/
        void TargetCreationFailed(ScannerTargetData targetData)
        {
            pendingTargetData.Remove(targetData);
        }

        /***
         * Check if there's room for the target.
         ***/
        bool RoomForTarget()
        {
            // Example with maximumTargets 2, one tracking target and two extended-tracking
            // targets. The total of 3 is not below 2, so overlap is 1 and the first extended
            // target is disposed (overlap 0). Because the loop runs while overlap is 0 or more, a
            // second one is disposed (overlap -1), leaving 1 and returning true. With only
            // tracking targets at the limit, nothing can be disposed and it returns false.
            List<IARTarget> tracking = (from target in targets where target.CurrentTrackingStatus == TrackingStatus.Tracking select target).ToList();
            List<IARTarget> extendTracking = (from target in targets where target.CurrentTrackingStatus == TrackingStatus.ExtendedTracking select target).ToList();

            if (tracking.Count + extendTracking.Count < maximumTargets || maximumTargets == -1)
            {
                return true;
            }

            // Deactivate existing extended trackers to make enough room
            int overlap = ((extendTracking.Count + tracking.Count) - maximumTargets);
            while (overlap >= 0 && extendTracking.Count() > 0)
            {
                IARTarget target = extendTracking[0];
                extendTracking.RemoveAt(0);
                target.Dispose();

                overlap = ((extendTracking.Count + tracking.Count) - maximumTargets);
            };

            return tracking.Count + extendTracking.Count < maximumTargets || maximumTargets == -1;
        }

        /// <summary>
        /// Remove all hidden experiences in excess of the targetCache limit
        /// </summary>
        void ClearInactiveTargetsToLimit(IARTarget incomingTarget = null)
        {
            if(targetCache == -1)
            {
                return;
            }

            // Both lists are ordered by LastTrackingLost ascending, so the untracked target lost
            // longest ago is disposed first; extended-tracking targets count toward neither list.
            List<IARTarget> inactiveTargets = (from target in (from target in targets orderby target.LastTrackingLost select target) where target.CurrentTrackingStatus == TrackingStatus.Untracked select target).ToList();
            List<IARTarget> activeTargets = (from target in (from target in targets orderby target.LastTrackingLost select target) where target.CurrentTrackingStatus == TrackingStatus.Tracking select target).ToList();

            if (incomingTarget != null)
            {
                if (inactiveTargets.Contains(incomingTarget))
                {
                    inactiveTargets.Remove(incomingTarget);
                }

                if(!activeTargets.Contains(incomingTarget))
                {
                    activeTargets.Add(incomingTarget);
                }
            }

            // Example with targetCache 3, three untracked targets and the incoming target counted
            // as active: overlap is 1, so the oldest untracked target is disposed and the loop
            // stops at 0. Tracking targets are never disposed here, so overlap can stay positive.
            int overlap = inactiveTargets.Count() + activeTargets.Count() - targetCache;

            while (overlap > 0 && inactiveTargets.Count > 0)
            {
                IARTarget target = inactiveTargets[0];
                inactiveTargets.RemoveAt(0);
                target.Dispose();
                overlap = inactiveTargets.Count() + activeTargets.Count() - targetCache;
            }
        }

        bool TypeAcceptable(Type type){

            // The type is acceptable when the type limit is disabled, when fewer distinct origin
            // types are tracking than allowed, or when the type is already among them. For
            // example, with a limit of 1 and only type A tracking, A is accepted and any other
            // type is rejected.
            List<Type> trackingTypes = ((from target in targets where target.CurrentTrackingStatus == TrackingStatus.Tracking select target.OriginType).Distinct()).ToList();

            return maximumTrackingScanners < 0 || trackingTypes.Count < maximumTrackingScanners || trackingTypes.Contains(type);
        }

        public static UnityEngine.Transform[] AllTargetTransforms()
        {
            // Includes targets in every status, as long as they expose a transform.
            return (from target in targets where target is ITargetTransform select ((ITargetTransform)target).Transform).ToArray();
        }

        public static Dictionary<string, UnityEngine.Transform> AllActiveTargetTransforms()
        {
            // Only tracking Target instances are included, keyed by TargetID; two such targets
            // sharing an ID make ToDictionary throw.
            return (from target in (from target in targets where target.CurrentTrackingStatus == TrackingStatus.Tracking && target is Target select target) select (Target)target).ToDictionary(x => x.TargetID, x => x.Transform);
        }
    }
}
