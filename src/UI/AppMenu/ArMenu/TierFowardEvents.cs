/*
 * Relays Activate and SetToClose messages received here to the first Tier among this object's
 * children, looked up on enable.
 */
namespace UI.AppMenu.ArMenu {
	using UnityEngine;

	public class TierFowardEvents : MonoBehaviour {
		Tier tier;

		void OnEnable() {
			tier = GetComponentInChildren< Tier >();
		}

		void Activate() {
			tier.Activate();
		}

		void SetToClose() {
			tier.SetToClose();
		}
	}
}
