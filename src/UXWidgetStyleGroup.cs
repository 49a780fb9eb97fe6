using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// UX widget style group, a container that holds style data for UX widgets.
/// </summary>
[System.Serializable]
public class UXWidgetStyleGroup : ScriptableObject
{
	/// <summary>
	/// The array of styles.
	/// </summary>
	public UXWidgetStyle[] styles = new UXWidgetStyle[0];

	/// <summary>
	/// The style dictionary.
	/// </summary>
	public Dictionary<string, UXWidgetStyle> s = new Dictionary<string, UXWidgetStyle>();

	/// <summary>
	/// The constructor for the UXWidgetStyleGroup
	/// </summary>
	public UXWidgetStyleGroup()
	{
	}
}
