using UnityEngine;
using System;

/// <summary>
/// Interface button.
/// </summary>
[Serializable]
public class UXButtonStyle : UXButtonColorStyle
{
	/// <summary>
	/// Fully transparent black by default, so a disabled button fades out unless a color is set.
	/// </summary>
	public Color disabled 	= new Color(0f, 0f, 0f, 0f);
	public override Type UXType
	{ 
		get
		{
			return typeof(UXButton);
		}
	}
	
	/// <summary>
	/// UXButtonStyle constructor.
	/// </summary>
	public UXButtonStyle():base() 
	{
	}
}
