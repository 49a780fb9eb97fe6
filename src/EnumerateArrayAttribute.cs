using System;
using UnityEngine;

/// <summary>
/// Editor label for the entries of an array field: entry i is named after value i of the enum.
/// </summary>
public class EnumerateArrayAttribute : PropertyAttribute
{
	public readonly Type enumType;

	public EnumerateArrayAttribute(Type enumType)
	{
		this.enumType = enumType;
	}
}
