/*
 * On click, opens its TierButton's card in the scene's ARMenu. It logs an error and returns if the
 * button, its card or the menu is missing.
 */
namespace UI.AppMenu.ArMenu {
	using UnityEngine;

	public class TierButtonExperience : MonoBehaviour {
		TierButton button;

		void OnEnable() {
			button = GetComponent<TierButton>();
		}

		void OnClick() {
			if ( button == null ) {
				Utilities.Log.Error( "TierButtonExperience: OnClick: Did not have button set." );
				return;
			}

			if ( button.card == null ) {
				Utilities.Log.Error( "TierButtonExperience: OnClick: Button did not have a card set.");
				return;
			}

			// The scene is searched on every click; nothing is cached.
			var arMenu = GameObject.FindObjectOfType<ARMenu>();

			if ( !arMenu ) {
				Utilities.Log.Error( "TierButtonExperience: OnClick: Could not find the ARMenu." );
				return;
			}

			arMenu.ShowCard( button.card );
		}
	}
}
