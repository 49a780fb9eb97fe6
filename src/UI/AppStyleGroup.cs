/*
 * A ScriptableObject asset holding string-keyed widget styles in a serializable dictionary, plus a
 * widget component that refers to such an asset and logs an error naming its GameObject when
 * enabled while its inherited style is null.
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

public class AppStyleGroup : ScriptableObject
{
	[SerializeField]
	private SerializedDictionaryUXWidgetStyle colorGroup = 
		new SerializedDictionaryUXWidgetStyle();
	public  SerializedDictionaryUXWidgetStyle colors { get { return colorGroup; } }
}

[ExecuteInEditMode]
[RequireComponent(typeof(UIWidget))]
public class AppStyleGroupColor : UXWidget
{
	[SerializeField]
	private AppStyleGroup group;
	public AppStyleGroup styleGroup { get { return group; } }
	
    private void OnEnable()
    {
	    if(style == null)
		{
			Debug.LogError(string.Format("Missing group type on {0}", name), this);
		}
	}
}

#region Namespace
}
}
}
#endregion // Namespace
