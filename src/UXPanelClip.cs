using UnityEngine;

/// <summary>
/// UXPanel clip.
/// </summary>
[RequireComponent(typeof(UIPanel)), ExecuteInEditMode]
public class UXPanelClip : UXBehaviour<UXPanelClipStyle, UIPanel>
{
	/// <summary>
	/// UXPanel ctor.
	/// </summary>
	public UXPanelClip() 
	{
	}

	/// <summary>
	/// Apply the style.
	/// </summary>
	protected override void OnApplyStyle()
	{
		// Only the clipping mode is styled; clip region and softness stay per panel.
		behavior.clipping = style.clipping;
	}
}
