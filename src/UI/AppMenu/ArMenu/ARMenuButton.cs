/*
 * Steps the AR menu back one state per click, or opens Tier1 when it is closed. The ARMenu is
 * looked up again each time this object is enabled.
 */
using UnityEngine;
using Utilities;

namespace UI.AppMenu.ArMenu {
    public class ARMenuButton : MonoBehaviour {
        private ARMenu menu;

        private void OnEnable() {
            menu = (ARMenu)FindObjectOfType(typeof(ARMenu));
        }

        private void OnClick() {
            if (menu == null) {
                Log.Error("ARMenuButton: OnClick: Could not locate the ARMenu.");
                return;
            }

            menu.state = menu.state > ARMenuState.Closed ? menu.state - 1 : ARMenuState.Tier1;
        }

    }
}
