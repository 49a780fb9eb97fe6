using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Which elements a screen shows: prefab names (FromElements) or template objects (FromObjects,
/// keyed by their instance id). element_instances holds the loaded elements by name; activeViews
/// the view each root shows, written when a transition ends.
/// </summary>
public class View
{
	public static readonly Dictionary<string, View> activeViews = new Dictionary<string, View>();

	public readonly List<string> elements;
	public readonly List<GameObject> gameobjects;
	public readonly Dictionary<string, ViewElement> element_instances = new Dictionary<string, ViewElement>();

	private View(List<string> elements, List<GameObject> gameobjects)
	{
		this.elements = elements;
		this.gameobjects = gameobjects;
	}

	/// <summary>
	/// A new view of the named elements, in order; null gives an empty view.
	/// </summary>
	public static View FromElements(string[] elements)
	{
		return new View(elements != null ? new List<string>(elements) : new List<string>(), null);
	}

	public static View FromObjects(GameObject[] objects)
	{
		List<GameObject> gameobjects = objects != null ? new List<GameObject>(objects) : new List<GameObject>();
		return new View(gameobjects.ConvertAll(o => o.GetInstanceID().ToString()), gameobjects);
	}

	public static implicit operator View(string[] elements)
	{
		return FromElements(elements);
	}
}
