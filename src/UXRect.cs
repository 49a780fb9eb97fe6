using UnityEngine;

/// <summary>
/// UXRect.
/// </summary>
[RequireComponent(typeof(UIRect)), ExecuteInEditMode]
public class UXRect : UXBehaviour<UXRectStyle, UIRect>
{
	/// <summary>
	/// UXRect ctor.
	/// </summary>
	public UXRect() 
	{

	}

	/// <summary>
	/// On apply style.
	/// </summary>
	protected override void OnApplyStyle()
	{
		// All four anchors are replaced together, so one style fixes every edge of the rect.
		behavior.leftAnchor 	= style.leftAnchor;
		behavior.rightAnchor 	= style.rightAnchor;
		behavior.bottomAnchor 	= style.bottomAnchor;
		behavior.topAnchor 		= style.topAnchor;
	}
}
