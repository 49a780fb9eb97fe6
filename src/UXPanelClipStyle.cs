/*
 * Holds the clipping mode UXPanelClip copies onto a UIPanel, defaulting to none.
 */
using UnityEngine;
using System;

/// <summary>
/// UXPanel clip.
/// </summary>
[Serializable]
public class UXPanelClipStyle : UXStyle
{
	public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;

	public override Type UXType
	{ 
		get
		{
			return typeof(UXPanelClip);
		}
	}
}
