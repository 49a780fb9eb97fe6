using System;
using UnityEngine;

/// <summary>
/// Editor label for the entries of an array field (entry i after value i of the enum); only an
/// editor drawer would read it, so it carries nothing here.
/// </summary>
public class EnumerateArrayAttribute : PropertyAttribute
{
	public EnumerateArrayAttribute(Type enumType)
	{
	}
}
