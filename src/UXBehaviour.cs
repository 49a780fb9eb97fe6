using UnityEngine;

/// <summary>
/// Copies a style asset onto an NGUI component of the same object: when enabled, and for every
/// user of a style type when a style asset changes (UXStyle.OnValidate calls ApplyAllStyles).
/// </summary>
[ExecuteInEditMode]
public abstract class UXBehaviour<TStyle, TBehaviour> : MonoBehaviour
	where TStyle : UXStyle
	where TBehaviour : Component
{
	[SerializeField]
	private TStyle _style;

	public TStyle style { get { return _style; } }

	public TBehaviour behavior { get { return GetComponent<TBehaviour>(); } }

	/// <summary>
	/// Copies the style's values onto behavior; called only when both exist.
	/// </summary>
	protected abstract void OnApplyStyle();

	public void ApplyStyle()
	{
		if(!style)
		{
			Debug.LogError(string.Format("{0}: ApplyStyle: Missing style on {1}", GetType().Name, name), this);
			return;
		}
		if(!behavior)
		{
			Debug.LogError(string.Format("{0}: ApplyStyle: Missing its {1} on {2}", GetType().Name, typeof(TBehaviour).Name, name), this);
			return;
		}
		OnApplyStyle();
	}

	private void OnEnable()
	{
		ApplyStyle();
	}

	/// <summary>
	/// Reapplies the style of every loaded T; objects with exactly those hide flags are skipped.
	/// </summary>
	public static void ApplyAllStyles<T>() where T : UXBehaviour<TStyle, TBehaviour>
	{
		foreach(T ux in Resources.FindObjectsOfTypeAll<T>())
		{
			GameObject go = ux.gameObject;
			if(go.hideFlags == HideFlags.HideAndDontSave || go.hideFlags == HideFlags.NotEditable)
			{
				continue;
			}
			ux.ApplyStyle();
		}
	}
}
