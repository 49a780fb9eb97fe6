using UnityEngine;
using UI.AppMenu.StandardMenu;

class IntroSkipButton : MonoBehaviour {
	 public string[] splashIntroView; //The view to transition to when the Skip button is pressed

	//Do a bunch of stuff once when this button is pressed
	void OnClick () {
		if(UIManager.Transitioning) {
			return;
		}

		// The view change plays immediately, before the menu state change. The target is then
		// chosen in this order: Splash if enabled, then StandardMenu, then AR.
		ViewTransition.Prepare(splashIntroView, ViewTransition.Intent.Immediate)
		              .Play();

        if (UIManager.splashEnabled) {
            UIManager.ChangeMenuState("Splash");
        }
        else if (MenuBehavior.ShouldShow) {
		    UIManager.ChangeMenuState("StandardMenu");
        }
        else {
            UIManager.ChangeApplicationState(ApplicationManager.ApplicationState.AR);
        }
	}
}
