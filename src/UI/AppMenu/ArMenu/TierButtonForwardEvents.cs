/*
 * Passes clicks on to every OnClick handler on target through SendMessage; with no target, clicks
 * are ignored.
 */
namespace UI.AppMenu.ArMenu {
	using UnityEngine;

	public class TierButtonForwardEvents : MonoBehaviour {
		[SerializeField]
		GameObject target;

		void OnClick() {
			if ( target != null ) {
				target.SendMessage( "OnClick", SendMessageOptions.DontRequireReceiver );
			}
		}
	}
}
