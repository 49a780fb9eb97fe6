using UnityEngine;

/// <summary>
/// Interface tween button color.
/// </summary>
[RequireComponent(typeof(UIButtonColor)), ExecuteInEditMode]
public class UXButtonColor : UXBehaviour<UXButtonColorStyle, UIButtonColor>
{
	/// <summary>
	/// UXButtonColor constructor.
	/// </summary>
	public UXButtonColor() 
	{
	}

	/// <summary>
	/// On apply style.
	/// </summary>
	protected override void OnApplyStyle()
	{
		// Only apply the normal state in the MonoBehaviour View			
		if (!Application.isPlaying) {
			// The normal color is pushed straight onto the tween target's widget only outside play
			// mode, so the editor view shows the resting state without running a tween.
			if (behavior.tweenTarget) {
				UIWidget widgetTarget = behavior.tweenTarget.GetComponent<UIWidget>();
				if (widgetTarget) {
					widgetTarget.color = style.normal;
					widgetTarget.MarkAsChanged();
				}
			}
		}
		// Hover, pressed and duration are copied in both modes; a button tints between them at
		// runtime.
		behavior.hover 		= style.hover;
		behavior.pressed 	= style.pressed;
		behavior.duration 	= style.duration;
	}
}
