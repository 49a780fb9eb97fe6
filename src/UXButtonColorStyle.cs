/*
 * Serializable colors and tween duration that UXButtonColor copies onto a UIButtonColor, with
 * UXType naming UXButtonColor for validation.
 */
using UnityEngine;
using System;

/// <summary>
/// Interface tween button color.
/// </summary>
[Serializable]
public class UXButtonColorStyle : UXWidgetContainerStyle
{
	/// <summary>
	/// Applied to the tween target's widget only outside play mode; hover, pressed and duration are
	/// copied on every apply.
	/// </summary>
	public Color normal 	= new Color(0.238f, 0.238f, 0.238f, 0.5f);
	public Color hover 		= new Color(0.238f, 0.238f, 0.238f, 1f);
	public Color pressed 	= new Color(0.238f, 0.238f, 0.238f, 1f);
	public float duration 	= 0.2f;
		 
	public override Type UXType
	{ 
		get
		{
			return typeof(UXButtonColor);
		}
	}
	
	/// <summary>
	/// UXButtonColorStyle constructor.
	/// </summary>
	public UXButtonColorStyle():base() 
	{
	}
}
