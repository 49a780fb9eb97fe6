/*
 * Sizes a UITexture so its texture keeps its aspect ratio while covering the panel's metrics area.
 * Format returns early when no texture is set. When there is neither a panel on the widget nor one
 * found by searching its transform and layer, or the panel has no metrics, it logs a warning and
 * calls Dirty. Otherwise SetTextureAspect applies one scale to both axes.
 */
using UnityEngine;
using Utilities;
namespace UI.AppMenu
{		
	public class FormatToScreenSizeAtTextureAspect :FormatTexture
	{
		public FormatToScreenSizeAtTextureAspect (){}
		
		protected override void Format()
		{
			if(!uiTexture.mainTexture)
			{
				return;
			}
			
			UIPanel panel = uiTexture.panel;
			if(panel == null)
			{
				panel = UIPanel.Find(uiTexture.transform, false, uiTexture.gameObject.layer);
				if(panel == null)
				{
					Log.Warning(string.Format("FormatToTextureAspect: Format: Panel is missing on gameObject \"{0}\".", name));
					Dirty();
				}
			}

			if(panel != null)
			{
				UXMetrics metrics = panel.metrics();
				if(metrics)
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
		
		void SetTextureAspect(UXMetrics metrics)
		{
			Vector2 image = new Vector2(uiTexture.mainTexture.width, uiTexture.mainTexture.height);
			Vector2 screen = new Vector2(Screen.width, Screen.height);
			
			float imageAspectRatio = image.x / image.y;
			float screenAspectRatio = screen.x / screen.y;
			
			// Compares the image ratio with the screen ratio and scales by the dimension that
			// makes the image cover the area: a relatively narrower image fills the width, a wider
			// one fills the height. Example: a 1000×500 image (ratio 2) on a 1080×1920 screen
			// (0.5625) uses metrics.height/500; with metrics.height 1920 the scale is 3.84, giving
			// 3840×1920, wider than the screen.
			float scale = (imageAspectRatio < screenAspectRatio) ? metrics.width / image.x : metrics.height / image.y;

			// Ceil rounds up, so the widget is never a fraction of a pixel smaller than the scaled
			// image.
			uiTexture.width = (int)Mathf.Ceil(image.x * scale);	
			uiTexture.height = (int)Mathf.Ceil(image.y * scale);	
		}
	}

}
