using UnityEngine;

/// <summary>
/// Interface button: the button colours of UXButtonColor plus the disabled colour.
/// </summary>
[RequireComponent(typeof(UIButton)), ExecuteInEditMode]
public class UXButton : UXBehaviour<UXButtonStyle, UIButton>
{
	protected override void OnApplyStyle()
	{
		behavior.hover = style.hover;
		behavior.pressed = style.pressed;
		behavior.duration = style.duration;
		behavior.disabledColor = style.disabled;
	}
}
