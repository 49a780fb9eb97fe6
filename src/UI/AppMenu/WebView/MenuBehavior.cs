/*
 * When enabled, in the editor as well, sets up the WebViewBehavior found among its children,
 * inactive ones included. It gives that view the size of the widget on the first child, the camera
 * for this object's layer, and the URL, zoom and pan flags from the shared static webViewSettings.
 */
using UnityEngine;

namespace UI.AppMenu.WebView
{
	[ExecuteInEditMode]
	public class MenuBehavior : MonoBehaviour
	{
		public static WebViewSettings webViewSettings = WebViewSettings.GetDefault();
		
		public MenuBehavior () {}
		
		void OnEnable()
		{
			// find the secondary background
			UIWidget secondaryBackground = transform.GetChild(0).GetComponent<UIWidget>();	
			
			// find and set the WebView NGUI widget
			WebViewBehavior webView = gameObject.GetComponentInChildren<WebViewBehavior>(true);
			webView.width = secondaryBackground.width;
			webView.height = secondaryBackground.height;
			webView.guiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
			// The url setter creates the native view and measures the widget through the camera,
			// so size and camera are assigned before it.
			webView.url = webViewSettings.webViewURL;
			webView.zoom = webViewSettings.allowZoom;
			webView.pan = webViewSettings.allowPan;
		}
	}
}
