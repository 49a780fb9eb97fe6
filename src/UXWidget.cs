using UnityEngine;

/// <summary>
/// The extension for a NGUI widget's style application.
/// </summary>
[RequireComponent(typeof(UIWidget)), ExecuteInEditMode]
public class UXWidget : UXBehaviour<UXWidgetStyle, UIWidget>
{
	/// <summary>
	/// Constructor.
	/// </summary>
	public UXWidget() 
	{

	}

	/// <summary>
	/// Application of style to the Widget this extension compoent exists on.
	/// </summary>
	protected override void OnApplyStyle()
	{
		// MarkAsChanged forces the widget to rebuild so the new color shows in the editor without
		// waiting for another change.
		behavior.color = style.color;			
		behavior.MarkAsChanged();
	}
}
