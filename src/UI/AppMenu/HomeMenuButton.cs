using UI.Cards;
using UnityEngine;
using UI.AppMenu.StandardMenu;

namespace UI.AppMenu {
	public class HomeMenuButton : MonoBehaviour {

		UICamera uiCamera;

        [SerializeField]
        private OpenSplashButton alternateButton;

	    /// <summary>
	    /// Clicks do nothing when this layer's UICamera is disabled or a transition is running.
	    /// From the intro it goes to Splash (when enabled), from the AR states it goes to the Menu
	    /// application state, and from anything else it goes to StandardMenu.
	    /// </summary>
	    public void OnClick() {
            if (uiCamera != null && !uiCamera.enabled) {
                return;
            }

            if (UIManager.Transitioning) {
                return;
            }

            switch (UIManager.CurrentState) {
                case "Intro": {
                        if (UIManager.splashEnabled) {
                            UIManager.ChangeMenuState("Splash");
                        } else {
                            UIManager.ChangeMenuState("StandardMenu");
                        }
                        break;
                    }
                case "AR":
                case "ARMenuCard":
                case "OpenMenuButton": {
                        UIManager.ChangeApplicationState(ApplicationManager.ApplicationState.Menu);
                        break;
                    }
                default: {
                        UIManager.ChangeMenuState("StandardMenu");
                        break;
                    }
            }
        }
        
        /// <summary>
        /// Either this button or alternateButton is shown, chosen by MenuBehavior.ShouldShow. If
        /// ShouldShow is false, the button deactivates itself as soon as it is enabled.
        /// </summary>
        private void OnEnable() {
			Camera attachedCamera = NGUITools.FindCameraForLayer(gameObject.layer);
			if(attachedCamera) {
				uiCamera = attachedCamera.GetComponent<UICamera>();
			}

            gameObject.SetActive(MenuBehavior.ShouldShow);
            if (alternateButton != null) {
                alternateButton.gameObject.SetActive(!MenuBehavior.ShouldShow);
            }
        }
	}
}
