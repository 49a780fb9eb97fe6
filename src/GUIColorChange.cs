/*
 * Temporarily overrides IMGUI colors for the span of a using block. A constructor saves GUI.color,
 * backgroundColor and contentColor, then sets either the global color or the background and
 * content pair, and Dispose writes the saved values back. With useColor false nothing is saved or
 * set and Dispose does nothing, so callers can keep one using block and switch the tint on or off.
 */
using UnityEngine;
using System;
using Utilities;

public class GUIColorChange :System.IDisposable
{
	private Color prevGlobalColor = Color.grey;
	private Color prevBGColor = Color.grey;
	private Color prevContentColor= Color.grey;
	private bool changedColor;
	
	public GUIColorChange (Color bgColor, Color contentColor, bool useColor)
	{
		changedColor = useColor;
		if(changedColor)
		{
			SaveGUIColors();
			GUI.backgroundColor = bgColor;
			GUI.contentColor = contentColor;
		}
	}
	
	public GUIColorChange (Color newColor, bool useColor)
	{
		changedColor = useColor;
		if(changedColor)
		{
			SaveGUIColors();
			GUI.color = newColor;
		}
	}
	
	public GUIColorChange (Color bgColor, Color contentColor)
		:this(bgColor, contentColor, true) {}
	
	public GUIColorChange (Color newColor)
		:this(newColor, true) {}
	
	public void Dispose ()
	{
		// All three saved colors are restored, including those the constructor did not set, so
		// changes made to them inside the scope are undone as well.
		if(changedColor)
		{
			GUI.color = prevGlobalColor;
			GUI.backgroundColor = prevBGColor;
			GUI.contentColor = prevContentColor;
		}
	}
	
	void SaveGUIColors ()
	{
		prevGlobalColor = GUI.color;
		prevContentColor = GUI.contentColor;
		prevBGColor = GUI.backgroundColor;
	}
}
