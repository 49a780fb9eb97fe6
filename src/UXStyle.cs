/*
 * Base for style assets: when Unity validates one, it finds a public static generic ApplyAllStyles
 * on the UXType behaviour and invokes it closed over that type.
 */
using UnityEngine;
using System;
using System.Reflection;

/// <summary>
/// UX style.
/// </summary>
[Serializable]
public abstract class UXStyle : ScriptableObject
{
	/// <summary>
	/// UXType
	/// </summary>
	public abstract Type UXType { get; }

	/// <summary>
	/// OnValidate
	/// </summary>
	public void OnValidate()
	{
		// FlattenHierarchy lets the lookup also find that public static method when a base class
		// declares it.
		MethodInfo method = UXType.GetMethod ("ApplyAllStyles", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
		if (method != null) {			
			method.MakeGenericMethod(UXType).Invoke(null, null);
		} else {
			Debug.LogError(string.Format("UXStyle: OnValidate: Could not find the method \"ApplyAllStyles\" for the type \"{0}\"", UXType.ToString()));
		}
	}
}
