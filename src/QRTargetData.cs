using UnityEngine;
using System;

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

    public override void Create(Targets.TargetManager.TrackingUpdate<Targets.IInitializableTarget> trackingFound, Targets.TargetManager.TrackingUpdate<Targets.IInitializableTarget> trackingLost, Targets.TargetManager.TrackingUpdate<Targets.IInitializableTarget> trackingDestroyed, Action<Targets.IInitializableTarget, ScannerTargetData> addTarget, Action<ScannerTargetData> targetCreationFailed)
    {
        Utilities.Presentations.PresentWebPage(url, string.Empty, Utilities.GlobalDataKeys.ShareType.NONE, true);
        targetCreationFailed(this);
    }
}
