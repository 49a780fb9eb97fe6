/*
 * NGUI widget that overlays a native web view on its screen rectangle. Setting url creates the
 * native view through PluginFactory on first use, sends the pan and zoom flags, and then loads and
 * shows the page, or hides the view when the URL is empty; the pan and zoom setters forward to an
 * existing view. Every update converts the widget's top-left and bottom-right world corners to
 * screen pixels measured from the top-left and sends position and size only when they changed.
 * Disabling hides the native view and destroying the component destroys it.
 */
using UnityEngine;

namespace UI.AppMenu.WebView
{
	[ExecuteInEditMode]
	public class WebViewBehavior : UIWidget
	{
		public Camera guiCamera;
		
		[SerializeField] private string _url = string.Empty;
		[SerializeField] private bool _pan = false;
		[SerializeField] private bool _zoom = false;
		
		private INativeWebView webview;
		
		/// <summary>
		/// Falls back to the camera rendering this object's layer when no guiCamera is assigned.
		/// </summary>
		private Camera viewCamera { get { return guiCamera != null ? guiCamera : NGUITools.FindCameraForLayer(gameObject.layer); } }
	
		/// <summary>
		/// Last position and size sent to the native view; resetting them to zero makes the next
		/// UpdateSizeAndPos send both again.
		/// </summary>
		private Vector2 externalPixelPos = Vector2.zero;
		private Vector2 externalPixelSize = Vector2.zero;	
		
		public string url 
		{ 
			get { return _url; } 
			set 
			{ 
				_url = value;
				URLUpdated();
			}
		}
		
		public bool pan
		{
			get { return _pan; }
			set
			{
				_pan = value;
				if (webview != null)
				{
					webview.SetAllowScrolling(_pan);
				}
			}
		}
		
		public bool zoom
		{
			get { return _zoom; }
			set
			{
				_zoom = value;
				if (webview != null)
				{
					webview.SetAllowZooming(_zoom);
				}
			}
		}
		
		protected override void OnStart ()
		{
			base.OnStart ();
			
			// Replays a URL serialized in the inspector; with no URL the native view is not
			// created here.
			if (!string.IsNullOrEmpty(_url))
			{
				URLUpdated();
			}
		}
		
		protected override void OnUpdate ()
		{
			base.OnUpdate ();
			
			if (webview != null)
			{
				UpdateSizeAndPos();
			}	
		}
		
		protected override void OnInit ()
		{
			base.OnInit ();
			
			externalPixelPos = externalPixelSize = Vector2.zero;
			UpdateSizeAndPos();
			
			// Shows the view only when a URL is set, matching URLUpdated, which hides it for an
			// empty one.
			if (webview != null && !string.IsNullOrEmpty(_url))
			{
				webview.Show();
			}
		}
		
		protected override void OnDisable ()
		{
			base.OnDisable ();
			
			if (webview != null)
			{
				webview.Hide();
			}
		}
		
		void OnDestroy()
		{
			if (webview != null)
			{
				webview.Destroy();
			}
		}
		
		private void URLUpdated()
		{
			if (webview == null)
			{
				// Created once and reused for later URL changes until OnDestroy.
				webview = PluginFactory.CreateNativeWebView();
			}
			
			externalPixelPos = externalPixelSize = Vector2.zero;
			UpdateSizeAndPos();
			
			webview.SetAllowScrolling(_pan);
			webview.SetAllowZooming(_zoom);
			
			if (!string.IsNullOrEmpty(_url))
			{
				webview.SetURL(_url);
				webview.Show();
			}
			else
			{
				webview.Hide();
			}
		}
		
	    private Vector2 GetExternalPositionInPixels() 
		{
			// Before the widget has corners there is nothing to measure, so zero is returned.
			if (mCorners.Length == 0)
			{
				return Vector2.zero;
			}
			
   	        Vector2 positionCoord = viewCamera.WorldToScreenPoint(worldCorners[1]);
			// The native view is placed by its top-left corner and measures y from the top of the
			// screen, while Unity measures it from the bottom, so y is flipped.
			positionCoord.Set(Mathf.Ceil(positionCoord.x), Mathf.Ceil(Screen.height - positionCoord.y));
			
            // Example: a top-left corner at screen (100.4, 1500) on a 1920-pixel-high screen
            // becomes (101, 420).
            return positionCoord;
        }

	    private Vector2 GetExternalSizeInPixels() 
		{
			if (mCorners.Length == 0)
			{
				return Vector2.zero;
			}
			
			Vector3 pos0 = viewCamera.WorldToScreenPoint(worldCorners[1]);
			Vector3 pos1 = viewCamera.WorldToScreenPoint(worldCorners[3]);
			
			// Corner 1 is top-left and corner 3 bottom-right, so width is the gain in x and height
			// is the drop in y; top-left (100, 1500) and bottom-right (980, 900) give 880×600.
			Vector2 sizeCoord = new Vector2(Mathf.Ceil(pos1.x - pos0.x),
											Mathf.Ceil(pos0.y - pos1.y));
			return sizeCoord;
		}

		private void UpdateSizeAndPos ()
		{
			// Without a camera the screen rectangle cannot be computed, so the cached values stay
			// as they are.
			if (viewCamera == null)
			{
				return;
			}
			
			Vector2 pixelPos = GetExternalPositionInPixels();
			// Comparing with the cache keeps the native view from being moved every frame while
			// the widget is still.
			if (pixelPos != externalPixelPos)
			{
				externalPixelPos = pixelPos;
				if (webview != null)
				{
					webview.SetPositionPixels((int)externalPixelPos.x, (int)externalPixelPos.y, false, 1f);
				}
			}

			Vector2 pixelSize = GetExternalSizeInPixels();
			if (pixelSize != externalPixelSize)
			{
				externalPixelSize = pixelSize;
				if (webview != null)
				{
					webview.SetSizePixels((int)externalPixelSize.x, (int)externalPixelSize.y, false, 1f);
				}
			}
		}
	}
	
	/// <summary>
	/// Plain settings that MenuBehavior copies into a web view; GetDefault starts with an empty URL
	/// and all flags false.
	/// </summary>
	public struct WebViewSettings
	{
		public string webViewURL;
		public bool allowZoom;
		public bool allowPan;
		public bool externalWebView;
		
		public static WebViewSettings GetDefault()
		{
			var ret = new WebViewSettings();
			ret.webViewURL = string.Empty;
			return ret;
		}
		
		public override string ToString()
		{
			return string.Format("[WebViewSettings: webViewURL={0}, allowZoom={1}, allowPan={2}, externalWebView={3}]", webViewURL, allowZoom, allowPan, externalWebView);
		}
	}
}
