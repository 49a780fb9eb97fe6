/*
 * A button that leaves the standard menu for the Splash view, or from any other state returns the
 * application to the menu state. Clicks are ignored during a transition or while the layer's UI
 * camera is disabled. In play mode the button hides itself when the splash is turned off.
 */
using UnityEngine;
using Utilities;

#region Namespace
namespace UI
{
namespace AppMenu
{
namespace StandardMenu
{
#endregion // Namespace

public class OpenSplashButton : MonoBehaviour
{
	private UICamera uiCamera;
	
	public void OnClick()
	{
		// With no camera found on enable, uiCamera stays null and this check is skipped.
		if (uiCamera != null && !uiCamera.enabled)
		{
			return;
		}
		if (UIManager.Transitioning)
		{
			return;
		}
		if (UIManager.CurrentState == "StandardMenu")
		{
			UIManager.ChangeMenuState("Splash");
		}
		else
		{
			UIManager.ChangeApplicationState(ApplicationManager.ApplicationState.Menu);
		}
	}
	
    private void OnEnable()
    {
		if (!Application.isPlaying)
		{
			return;
		}
    	if (!UIManager.splashEnabled)
		{
            gameObject.SetActive(false);
			return;
		}
		Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);
		if (cam)
		{
			uiCamera = cam.GetComponent<UICamera>();
		}
    }
}

#region Namespace
}
}
}
#endregion // Namespace
