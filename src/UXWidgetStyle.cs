using UnityEngine;
using System;

/// <summary>
/// Style properties for the NGUI UIWidget MonoBehaviour.
/// </summary>
[Serializable]
public class UXWidgetStyle : UXStyle 
{
	/// <summary>
	/// White keeps the widget's own texture colors unchanged.
	/// </summary>
	public Color color 	= Color.white;

	public override Type UXType
	{ 
		get
		{
			return typeof(UXWidget);
		}
	}
}
