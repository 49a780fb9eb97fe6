/*
 * Moves the ARMenu from Tier1 to Tier2 on click; in any other state the click does nothing.
 */
namespace UI.AppMenu.ArMenu {
	using UnityEngine;

	public class TierButtonShare : MonoBehaviour {
		ARMenu arMenu;

		void Start() {
			arMenu = NGUITools.FindInParents< ARMenu >( transform );
		}

		void OnClick() {
			if ( arMenu.state == ARMenuState.Tier1 ) {
				arMenu.state = ARMenuState.Tier2;
			}
		}
	}
}
