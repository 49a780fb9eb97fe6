using UnityEngine;
using System;
using SelvoZa.ORE.Modules.CalleNo.Scanners;
using SelvoZa.ORE.Modules.Targets;

/// <summary>
/// This data type holds the URL that a triggered QR code decodes into to be augmented.
/// </summary>
public class QRTargetData : ScannerTargetData
{
    private string url;

    public QRTargetData(string result)
    {
        url = result;
    }

    public override void Create(TargetManager.TrackingUpdate<IInitializableTarget> trackingFound, TargetManager.TrackingUpdate<IInitializableTarget> trackingLost, TargetManager.TrackingUpdate<IInitializableTarget> trackingDestroyed, Action<IInitializableTarget, ScannerTargetData> addTarget, Action<ScannerTargetData> targetCreationFailed)
    {
        // The decoded text is shown as a web page. Creation is then always reported as failed, so
        // a QR code never becomes a tracked target.
        Utilities.Presentations.PresentWebPage(url, string.Empty, GlobalDataKeys.ShareType.NONE, true);
        targetCreationFailed(this);
    }
}
