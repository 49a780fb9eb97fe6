using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Helpers on engine objects and collections used across the project.
/// </summary>
public static class UnityExtensions
{
	/// <summary>
	/// Zero local position, identity local rotation and unit local scale.
	/// </summary>
	public static void MakeLocalIdentity(this Transform transform)
	{
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
	}

	/// <summary>
	/// The first T on this transform or one of its parents, or null.
	/// </summary>
	public static T FindInParents<T>(this Transform transform) where T : Component
	{
		for(Transform t = transform; t != null; t = t.parent)
		{
			T component = t.GetComponent<T>();
			if(component) { return component; }
		}
		return null;
	}

	#region Interfaces
	/// <summary>
	/// The first behaviour on the object that implements T, or null.
	/// </summary>
	public static T GetInterface<T>(this GameObject gameObject) where T : class
	{
		return gameObject.GetComponents<MonoBehaviour>().OfType<T>().FirstOrDefault();
	}

	/// <summary>
	/// The first behaviour on the object or its children (inactive ones too) that implements T,
	/// or null.
	/// </summary>
	public static T GetInterfaceInChildren<T>(this GameObject gameObject) where T : class
	{
		return gameObject.GetInterfacesInChildren<T>().FirstOrDefault();
	}

	/// <summary>
	/// Every behaviour on the object or its children (inactive ones too) that implements T.
	/// </summary>
	public static T[] GetInterfacesInChildren<T>(this GameObject gameObject) where T : class
	{
		return gameObject.GetComponentsInChildren<MonoBehaviour>(true).OfType<T>().ToArray();
	}
	#endregion

	/// <summary>
	/// Same keys, and the values of each key equal by the comparer; two nulls are equivalent.
	/// </summary>
	public static bool Equivalent<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IDictionary<TKey, TValue> other, IEqualityComparer<TValue> valueComparer)
	{
		if(dictionary == null || other == null) { return dictionary == other; }
		if(dictionary.Count != other.Count) { return false; }

		TValue otherValue;
		return dictionary.All(pair => other.TryGetValue(pair.Key, out otherValue) && valueComparer.Equals(pair.Value, otherValue));
	}
}
