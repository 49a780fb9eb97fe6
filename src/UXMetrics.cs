using UnityEngine;

/// <summary>
/// Size of a panel's area in UI units: the screen at a fixed height of manualHeight units, as
/// the UI root scales it; the width follows the screen's aspect.
/// </summary>
public class UXMetrics : MonoBehaviour
{
	[SerializeField]
	private int manualHeight = 1080;

	public float width
	{
		get { return manualHeight * (float)Screen.width / Screen.height; }
	}

	public float height
	{
		get { return manualHeight; }
	}
}

/// <summary>
/// The project's addition to NGUI's panel: the metrics on the panel's object, or null.
/// </summary>
public static class UIPanelMetrics
{
	public static UXMetrics metrics(this UIPanel panel)
	{
		return panel.GetComponent<UXMetrics>();
	}
}
