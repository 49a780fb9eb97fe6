/*
 * Opens an IMGUI layout group in the constructor and closes the matching group in Dispose, so a
 * using block inside OnGUI keeps BeginVertical, BeginHorizontal or BeginScrollView paired with its
 * End call. The alignment chosen at construction decides both calls, and None opens and closes
 * nothing. A scroll group needs a getter and setter for the scroll position: the getter supplies
 * the current offset to BeginScrollView and the setter stores the offset it returns, so the
 * caller's field follows user scrolling from frame to frame. Exceptions from the Begin and End
 * calls are caught and dropped.
 */
using System;
using UnityEngine;
using Utilities;

public enum GUIAlignment
{
	None,
	Vertical,
	Horizontal,
	Scroll
}
public class GUIGroupAlignment : IDisposable
{
	private readonly GUIAlignment alignment = GUIAlignment.None;
	private readonly GUIStyle style = GUIStyle.none;
	private readonly GUILayoutOption[] options;
	
	/// <summary>
	/// No-op defaults for the constructors without accessors; ApplyAlignment calls them only for
	/// Scroll, which only the accessor constructors set.
	/// </summary>
	private readonly Func<Vector2> getScroll = () => { return Vector2.zero; };
	private readonly Action<Vector2> setScroll = position => { return; };
	
	public GUIGroupAlignment (GUIAlignment alignment, params GUILayoutOption[] options)
	{
		if(alignment == GUIAlignment.Scroll)
		{
			// Scroll without accessors is logged and turned into Vertical, which still gives a
			// matching Begin and End pair.
			UnityEngine.Debug.LogError("You must use the GUIGroupAlignment c_tor with parameters that pass in Vector2 access and setters to utilize a scroll group.");
			alignment = GUIAlignment.Vertical;
		}
		
		this.alignment = alignment;
		this.options = options;
		ApplyAlignment();
	}
	
	public GUIGroupAlignment (GUIAlignment alignment, GUIStyle style, params GUILayoutOption[] options)
	{
		if(alignment == GUIAlignment.Scroll)
		{
			UnityEngine.Debug.LogError("You must use the GUIGroupAlignment c_tor with parameters that pass in Vector2 access and setters to utilize a scroll group.");
			alignment = GUIAlignment.Vertical;
		}
		
		this.alignment = alignment;
		this.options = options;
		this.style = style;
		ApplyAlignment();
	}
	
	public GUIGroupAlignment (Func<Vector2> getScroll, Action<Vector2> setScroll, params GUILayoutOption[] options)
	{
		alignment = GUIAlignment.Scroll;
		this.getScroll = getScroll;
		this.setScroll = setScroll;
		this.options = options;
		ApplyAlignment();
	}
	
	public GUIGroupAlignment (Func<Vector2> getScroll, Action<Vector2> setScroll, GUIStyle style, params GUILayoutOption[] options)
	{
		alignment = GUIAlignment.Scroll;
		this.getScroll = getScroll;
		this.setScroll = setScroll;
		this.options = options;
		this.style = style;
		ApplyAlignment();
	}
	
	
	public void Dispose ()
	{
		// Switches on the same readonly alignment that ApplyAlignment used, so the End call
		// matches the Begin call made at construction.
		try {
		switch(alignment)
		{
			case GUIAlignment.Vertical:
				GUILayout.EndVertical();
				break;
			case GUIAlignment.Horizontal:
				GUILayout.EndHorizontal();
				break;
			case GUIAlignment.Scroll:
				GUILayout.EndScrollView();
				break;
		}
		} catch {}
	}
	
	void ApplyAlignment()
	{
		try {
		switch(alignment)
		{
			case GUIAlignment.Vertical:
				GUILayout.BeginVertical(style, options);
				break;
			case GUIAlignment.Horizontal:
				GUILayout.BeginHorizontal(style, options);
				break;
			case GUIAlignment.Scroll:
				// Example: getScroll returns (0, 40); if the user drags this frame,
				// BeginScrollView returns the new offset, say (0, 75), and setScroll stores it for
				// the next OnGUI pass.
				setScroll(GUILayout.BeginScrollView(getScroll(), style, options));
				break;
		}
		} catch {}
	}
}
