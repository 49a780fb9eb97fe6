using UnityEngine;
using System;

using Utilities;
using SelvoZa.ORE.Modules.CalleNo.Scanners;
using SelvoZa.ORE.Modules.Targets;

/// <summary>
/// A target the cloud recognised: its Target is fetched from the content server by its ID and
/// placed on a GameObject of its own, found while the cloud sees it and lost when it no longer does.
/// </summary>
public class VWSTargetData : ScannerTargetData
{
	private readonly string targetID;
	private Target target;
	private bool inView = true;
	private TargetManager.TrackingUpdate<IInitializableTarget> trackingFound;
	private TargetManager.TrackingUpdate<IInitializableTarget> trackingLost;

	/// <summary>
	/// Whether the target manager took this data and its target was not lost to a failed download;
	/// until then the scanner offers the target again.
	/// </summary>
	internal bool Taken { get; private set; }

	public VWSTargetData(string targetID)
	{
		this.targetID = targetID;
	}

	public override void Create(TargetManager.TrackingUpdate<IInitializableTarget> trackingFound, TargetManager.TrackingUpdate<IInitializableTarget> trackingLost, TargetManager.TrackingUpdate<IInitializableTarget> trackingDestroyed, Action<IInitializableTarget, ScannerTargetData> addTarget, Action<ScannerTargetData> targetCreationFailed)
	{
		this.trackingFound = trackingFound;
		this.trackingLost = trackingLost;
		Taken = true;
		IOManager.DownloadTarget(targetID, (Target downloaded, string url, string error) =>
		{
			if (downloaded == null)
			{
				Taken = false;
				targetCreationFailed(this);
				ErrorSystem.RaiseSoftError(new Exception("VWS Target Data: Create: Failed to get target " + targetID + ": " + error));
				return;
			}
			target = downloaded;
			target.Init(new GameObject("Cloud Target " + targetID), GetType(), Vector2.one, null);
			addTarget(target, this);
			if (inView)
			{
				trackingFound(target);
			}
		});
	}

	/// <summary>
	/// Told after every cloud answer whether the target was in it.
	/// </summary>
	internal void InView(bool inView)
	{
		if (this.inView == inView)
		{
			return;
		}
		this.inView = inView;
		if (target != null)
		{
			(inView ? trackingFound : trackingLost)(target);
		}
	}
}
