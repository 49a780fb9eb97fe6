/*
 * Anchor settings that UXRect copies onto the four sides of a UIRect.
 */
using UnityEngine;
using System;

/// <summary>
/// UXRect.
/// </summary>
[Serializable]
public class UXRectStyle : UXStyle
{
	public UIRect.AnchorPoint leftAnchor 	= new UIRect.AnchorPoint();
	/// <summary>
	/// Right and top pass 1f to the AnchorPoint constructor, while left and bottom keep its
	/// defaults.
	/// </summary>
	public UIRect.AnchorPoint rightAnchor 	= new UIRect.AnchorPoint(1f);
	public UIRect.AnchorPoint bottomAnchor 	= new UIRect.AnchorPoint();
	public UIRect.AnchorPoint topAnchor 	= new UIRect.AnchorPoint(1f);

	public override Type UXType
	{ 
		get
		{
			return typeof(UXRect);
		}
	}
}
