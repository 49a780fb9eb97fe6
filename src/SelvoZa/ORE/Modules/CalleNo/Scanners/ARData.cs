using System;
using UnityEngine;

using Vuforia;

using SelvoZa.ORE.Modules.Targets;

namespace SelvoZa.ORE.Modules.CalleNo.Scanners
{
	/// <summary>
	/// Configuration data that builds an ARManager on the application's GameObject and hands it the
	/// scanner data and an optional target manager.
	/// </summary>
	public class ARData : ManagerDataBase
	{
        // the children of this sender
        public ScannerData[] scannersData;
        public Targets.TargetManager targetManager;

        public ARData() {
        }

        public ARData (ScannerData[] scannersData, Targets.TargetManager targetManager){
            this.scannersData = scannersData;
            this.targetManager = targetManager;
        }

        public override ConfigurationBase Create(ApplicationManager container) {
            ARManager arManager = container.gameObject.AddComponent<ARManager>();

            AnalyticsReporter wrapper = container.GetAnalyticsWrapper();
            // The one analytics wrapper is passed four times, once for each of the target,
            // experience, video and audio analytics roles.
            arManager.Init(scannersData, container.RegisterChangedApplicationState, wrapper, wrapper, wrapper, wrapper, targetManager);
            return arManager;
        }

        /// <summary>
        /// Equality is by value: the same number of scanner data entries, equal pairwise in order,
        /// and an equal target manager.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            ARData p = obj as ARData;
            if ((object)p == null) {
                return false;
            }
            // If reference is the same, return true
            if (ReferenceEquals(this, p)) {
                return true;
            }
            // Check same number of children
            if (scannersData.Length != p.scannersData.Length) {
                return false;
            }
            // Check all children are equal
            for (var i = 0; i < scannersData.Length; i++) {
                if (!scannersData[i].Equals(p.scannersData[i])) {
                    return false;
                }
            }
            // Two target managers compare equal when their three limits match, so different
            // instances with the same settings count as equal; two missing ones are equal too.
            return Equals(targetManager, p.targetManager);
        }
    }
}
