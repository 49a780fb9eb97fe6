/*
 * Resizes a UITexture so its texture fits the screen at the texture's own aspect ratio. The
 * abstract base runs Format once on enable. A subclass that lacks layout data can call Dirty to
 * run it again shortly after. The subclass finds the widget's panel and that panel's metrics, then
 * scales the widget so the texture matches the panel along the axis where the texture is
 * relatively wider.
 */
using UnityEngine;
using Utilities;

#region Namespace
namespace UI
{
namespace AppMenu
{
#endregion // Namespace

[ExecuteInEditMode]
[RequireComponent(typeof(UITexture))]
public abstract class FormatTexture : MonoBehaviour
{
    private UITexture _uiTexture;
	protected UITexture uiTexture
    {
        get { return _uiTexture != null ? _uiTexture : (_uiTexture = GetComponent<UITexture>()); }
    }
	
	protected abstract void Format();
	
	protected void Dirty()
	{
        	// Only one pending call is kept, so repeated Dirty calls before it runs collapse into
        	// a single retry.
        	if (!IsInvoking("ApplyFormating"))
        	{
	            Invoke("ApplyFormating", 0.0001f);
        	}
	}
	
    private void ApplyFormating()
    {
        if (uiTexture != null)
        {
			Format();
        }
        else
        {
            Log.Error("FormatTexture: OnEnable: Missing its required UITexture component.");
        }
    }

    private void OnEnable()
    {
		ApplyFormating();
    }
}

public class FormatToScreenFitAtTextureAspect : FormatTexture
{
	protected override void Format()
	{
        // Without a texture there is nothing to size, and this case schedules no retry.
        if (!uiTexture.mainTexture)
        {
            return;
        }
        UIPanel panel = uiTexture.panel;
        // We need to find the next panel since the panel is not set internally until the update
        if (panel == null)
        {
            // A panel missing or lacking metrics leads to a warning and a retry through Dirty,
            // repeated until both are found.
            panel = UIPanel.Find(uiTexture.transform, false, uiTexture.gameObject.layer);
            if (panel == null)
            {
                Log.Warning(string.Format("FormatToTextureAspect: Format: Panel is missing on gameObject \"{0}\".", name));
                Dirty();
            }
        }
		if (panel != null)
		{
            UXMetrics metrics = panel.metrics();
            if (metrics != null)
            {
                SetTextureAspect(metrics);
            }
            else
            {
                Log.Warning(string.Format("FormatToTextureAspect: Format: Metrics is missing from UITexture's panel on gameObject \"{0}\".", name));
                Dirty();
            }
		}
	}

    private void SetTextureAspect(UXMetrics metrics)
    {
        Vector2 textureSize = new Vector2(uiTexture.mainTexture.width, uiTexture.mainTexture.height);
        Vector2 screenSize = new Vector2(Screen.width, Screen.height);
        
        float textureAspect = textureSize.x / textureSize.y;
        float screenAspect = screenSize.x / screenSize.y;
        
        // The relatively wider axis is matched exactly. A 2048x1024 texture (aspect 2.0) on a
        // 1920x1080 screen (1.78) uses metrics.width; with a width of 1280 the scale is 0.625 and
        // the widget becomes 1280x640.
        float scale = textureAspect > screenAspect ?
            metrics.width / textureSize.x : metrics.height / textureSize.y;
        
        // Ceil rounds up, so the widget is never smaller than the scaled size.
        uiTexture.width = (int)Mathf.Ceil(textureSize.x * scale);
        uiTexture.height = (int)Mathf.Ceil(textureSize.y * scale);
    }
}

#region Namespace
}
}
#endregion // Namespace
