/*
 * Describes one found target. Create builds the target and reports back through addTarget or
 * targetCreationFailed, which ends its pending state in the target manager.
 */
using System;
using SelvoZa.ORE.Modules.Targets;

namespace SelvoZa.ORE.Modules.CalleNo.Scanners
{
    public abstract class ScannerTargetData
    {
        public abstract void Create(TargetManager.TrackingUpdate<IInitializableTarget> trackingFound, TargetManager.TrackingUpdate<IInitializableTarget> trackingLost, TargetManager.TrackingUpdate<IInitializableTarget> trackingDestroyed, Action<IInitializableTarget, ScannerTargetData> addTarget, Action<ScannerTargetData> targetCreationFailed);
    }
}
