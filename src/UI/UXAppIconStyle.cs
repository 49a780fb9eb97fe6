/*
 * Shared icon scale asset. When edited, it has every UXAppIcon found in memory reapply its own
 * style, skipping objects whose flags are exactly HideAndDontSave or NotEditable.
 */
using UnityEngine;

#region Namespace
namespace UI
{
namespace AppMenu
{
namespace Styles
{
#endregion // Namespace

[System.Serializable]
public class UXAppIconStyle : ScriptableObject
{
	public float scale = 1.0f;

	public void OnValidate()
	{
		var icons = Resources.FindObjectsOfTypeAll<UXAppIcon>();
		foreach (var icon in icons)
		{
			var go = icon.gameObject;
			if (go.hideFlags == HideFlags.HideAndDontSave ||
				go.hideFlags == HideFlags.NotEditable)
			{
				continue;
			}
			icon.ApplyStyle();
		}
	}
}

#region Namespace
}
}
}
#endregion // Namespace
