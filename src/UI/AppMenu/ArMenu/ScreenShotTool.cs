/*
 * Captures a screenshot on a throwaway GameObject. The capture optionally hides the GUI-layer
 * camera and waits for the shared screenshot coroutine to write a timestamped file. It then
 * records the full path under persistentDataPath, restores the camera, passes the bare filename to
 * the callback and destroys the object. ScreenShotValues simply holds image dimensions and bytes.
 */
using System;
using System.Collections;
using UnityEngine;
using Utilities;

namespace UI.AppMenu.ArMenu {
    public class ScreenShotTool: MonoBehaviour {
        private bool deactivateGUICamera;
        private Action<string> finishedEvent;

        /// <summary>
        /// Creates its own GameObject to run the capture; the object is destroyed after the
        /// callback.
        /// </summary>
        public static void TakeScreenShot(bool deactivateGUICamera, Action<string> finishedEvent) {
            GameObject screenShotObject = new GameObject("ScreenShot");
            ScreenShotTool screenShot = screenShotObject.AddComponent<ScreenShotTool>();
            screenShot.deactivateGUICamera = deactivateGUICamera;
            screenShot.finishedEvent = finishedEvent;
            screenShot.StartCoroutine("TakeShot");
        }

        private IEnumerator TakeShot() {
            // The camera is looked up only when hiding is requested; otherwise it stays null and
            // both activation checks are skipped.
            Camera guiCamera = deactivateGUICamera ? NGUITools.FindCameraForLayer(LayerMask.NameToLayer("GUI")) : null;
            if(guiCamera != null) {
                guiCamera.gameObject.SetActive(false);
            }

            string filename = Utilities.Core.GetTimestampedScreenshotFilename();

            Log.Debug("screenshot with filename: " + filename);
            // Yielding on the nested coroutine pauses this one until the capture coroutine
            // completes.
            yield return StartCoroutine(Utilities.Core.TakeScreenShot(filename));
            TakeScreenshotReactorImpl.lastScreenshotPath = System.IO.Path.Combine(Application.persistentDataPath, filename);

            if (guiCamera != null) {
                guiCamera.gameObject.SetActive(true);
            }

            if (this.finishedEvent != null) {
                // The callback receives the filename only; the combined path is stored on
                // TakeScreenshotReactorImpl.
                this.finishedEvent(filename);
            }
            Destroy(gameObject);
        }
    }

    public class ScreenShotValues {

        public readonly int width;
        public readonly int height;
        public readonly Byte[] bytes;

        public ScreenShotValues(int width, int height, Byte[] bytes) {
            this.width = width;
            this.height = height;
            this.bytes = bytes;
        }
    }
}
