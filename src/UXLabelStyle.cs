using UnityEngine;
using System;

/// <summary>
/// UXLabel class acting as a container for the properties of UILabel component.
/// </summary>
[Serializable]
public class UXLabelStyle : UXWidgetStyle
{
	/// <summary>
	/// These fields map one to one onto UILabel settings copied by UXLabel; color comes from
	/// UXWidgetStyle.
	/// </summary>
	public int 					size 			= 16;
	public UILabel.Crispness 	keepCrisp 		= UILabel.Crispness.OnDesktop;
	public Vector2 				spacing 		= Vector2.zero;
	public bool 				encoding 		= false;
	public bool 				gradient 		= false;
	public UILabel.Effect 		effect			= UILabel.Effect.None;
	public Color 				gradientTop		= Color.white;
	/// <summary>
	/// Gradient runs from white at the top to 70 percent grey at the bottom.
	/// </summary>
	public Color 				gradientBottom 	= new Color(0.7f, 0.7f, 0.7f);
	public Color 				effectColor 	= Color.black;
	public Vector2 				effectDistance 	= Vector2.one;
	
	/// <summary>
	/// Get the UGUI.
	/// </summary>
	public override Type UXType
	{ 
		get
		{
			return typeof(UXLabel);
		}
	}
}
