using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Blocks UI input while view transitions run, by disabling the enabled UICameras. Transitions
/// overlap, so each Disallow counts; input comes back (to the cameras it disabled) at the last Allow.
/// </summary>
public static class InputController
{
	private static int blocks;
	private static readonly List<UICamera> disabledCameras = new List<UICamera>();

	public static void Disallow()
	{
		if(blocks++ > 0) { return; }

		foreach(UICamera uiCamera in Object.FindObjectsOfType<UICamera>())
		{
			if(uiCamera.enabled)
			{
				uiCamera.enabled = false;
				disabledCameras.Add(uiCamera);
			}
		}
	}

	/// <summary>
	/// Never goes below zero, so an Allow without its Disallow does nothing.
	/// </summary>
	public static void Allow()
	{
		if(blocks == 0 || --blocks > 0) { return; }

		foreach(UICamera uiCamera in disabledCameras)
		{
			if(uiCamera) { uiCamera.enabled = true; }
		}
		disabledCameras.Clear();
	}
}
