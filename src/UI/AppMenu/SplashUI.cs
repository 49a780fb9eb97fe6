/*
 * Shows this splash object when the app is about to pause and hides it on resume. Init must be
 * called to subscribe to both events, and OnDestroy unsubscribes them.
 */
namespace UI.AppMenu {
    using UnityEngine;
    using Cards.Lists;

    public class SplashUI : MonoBehaviour {

        [SerializeField]
        private Camera guiCamera;

        public void Init() {
            ApplicationManager.DoOnApplicationPause += DoOnApplicationPause;
            ApplicationManager.DoOnApplicationWillPause += Activate;
        }

        private void OnDestroy() {
            ApplicationManager.DoOnApplicationWillPause -= Activate;
            ApplicationManager.DoOnApplicationPause -= DoOnApplicationPause;
        }

        private void DoOnApplicationPause(bool pause) {
            if (!pause) {
                DeActivate();
            }
        }

        private void Activate() {
            this.gameObject.SetActive(true);

            // The list's GUI camera is turned off while the splash is up and turned back on in
            // DeActivate.
            if (ListRoot.guiCamera != null) {
                ListRoot.guiCamera.enabled = false;
            }

            // Render draws the camera immediately, so the splash is rendered within this call
            // rather than on the next frame.
            guiCamera.enabled = false;
            guiCamera.Render();
            guiCamera.enabled = true;
        }

        private void DeActivate() {
            this.gameObject.SetActive(false);

            if (ListRoot.guiCamera != null) {
                ListRoot.guiCamera.enabled = true;
            }
        }

    }
}
