using UnityEngine;

/// <summary>
/// UXFont.
/// </summary>
[RequireComponent(typeof(UILabel)), ExecuteInEditMode]
public class UXFont : UXBehaviour<UXFontStyle, UILabel>
{
	/// <summary>
	/// UXFont constructor.
	/// </summary>
	public UXFont() 
	{
	}
	
	/// <summary>
	/// Apply the style.
	/// </summary>
	protected override void OnApplyStyle()
	{
		// Assigns through ambigiousFont, which takes a dynamic Unity Font object.
		behavior.ambigiousFont = style.font;
	}
}
