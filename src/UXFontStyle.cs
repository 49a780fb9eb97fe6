/*
 * Holds the font UXFont copies into a UILabel.
 */
using UnityEngine;
using System;

/// <summary>
/// UXFont.
/// </summary>
[Serializable]
public class UXFontStyle : UXStyle 
{
	public Font font;

	public override Type UXType
	{ 
		get
		{
			return typeof(UXFont);
		}
	}
}
