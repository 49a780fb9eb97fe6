/*
 * Sizes an icon's UITexture to its texture's aspect ratio at the widget's current height, then
 * applies a uniform scale taken from a UXAppIconStyle asset. It runs on enable, also in edit mode,
 * and again when a style asset is validated.
 */
using UnityEngine;
using Utilities;

#region Namespace
namespace UI
{
namespace AppMenu
{
namespace Styles
{
#endregion // Namespace

[RequireComponent(typeof(UITexture))]
[ExecuteInEditMode]
public class UXAppIcon : MonoBehaviour
{
	[SerializeField]
	private UXAppIconStyle _style;

    public void ApplyStyle()
    {
        if (_style == null)
        {
            Debug.LogError(string.Format(
                "UXAppIcon: OnEnable: Missing style type on {0}", name), this);
            return;
        }
        var texture = GetComponent<UITexture>();
        if (!texture)
        {
            // A missing UITexture disables this component, whereas a missing style only logs.
            enabled = false;
            Log.Error("UXAppIcon: OnEnable: Missing its required UITexture component.");
            return;
        }
        if (!texture.mainTexture)
        {
            return;
        }
        // Height is kept and width follows the texture's aspect using integer division: a 256x128
        // texture on a widget 64 high gives width 128.
        texture.width = (texture.mainTexture.width * texture.height) / texture.mainTexture.height;
        transform.localScale = new Vector3(_style.scale, _style.scale, 1.0f);
    }

    private void OnEnable()
    {
        ApplyStyle();
    }
}

#region Namespace
}
}
}
#endregion // Namespace
