/*
 * Gives the placeholder button a click handler that does nothing.
 */
namespace UI.AppMenu.ArMenu {
	using UnityEngine;

	public class TierButtonEmpty : MonoBehaviour {
		void OnClick() {
			// do nothing
		}
	}
}
