/*
 * Debug helper that, while startTest is set, sends the configured message every frame to each test
 * object that can be found. Each test element's name path is joined into a GameObject.Find path.
 * An object is sent the message only when the camera for its layer is enabled. Traversal starts at
 * startIndex and wraps so each element is visited once per frame.
 */
namespace UI.Debugging {
    using UnityEngine;

    public class UITest : MonoBehaviour {

        [SerializeField]
        private string message = "OnClick";
        [SerializeField]
        private int startIndex = 0;
        public bool startTest = false;

        [SerializeField]
        UITestElement[] tests = new UITestElement[] {
            new UITestElement() { path = new string[] { "29 Share With Your Friends", "(Header)" } },
            new UITestElement() { path = new string[] { "Top Menu(Clone)", "Anchor", "Standard Menu Button", "bg" } },
        };

        [System.Serializable]
        private class UITestElement {
            public string[] path = new string[0];

            public UITestElement() {

            }

            public UITestElement(string[] path) {
                this.path = path;
            }

            public GameObject gameObject {
                get {
                    GameObject result = null;
                    // The path parts are joined with "/"; {"Top Menu(Clone)", "Anchor"}, for
                    // example, becomes "Top Menu(Clone)/Anchor". An empty path skips the search
                    // and returns null.
                    string search = (path.Length > 0) ? path[0] : string.Empty;
                    for (int cnt = 1; cnt < path.Length; ++cnt) {
                        search += "/" + path[cnt];
                    }

                    if (!string.IsNullOrEmpty(search)) {
                        result = GameObject.Find(search);
                        if (!result) {
                            Debug.LogWarning("Could not find: " + search);
                        }
                    }

                    return result;
                }
            }
        }

        void Update() {
            // The tests run only while startIndex is within the array.
            if (startTest && tests.Length > 0 && startIndex < tests.Length) {
                int cnt = startIndex;

                // The do-while visits each element once, wrapping at the end; with three tests and
                // startIndex 1 the order is 1, 2, 0.
                do {
                    GameObject testObject = tests[cnt].gameObject;
                    if (testObject) {
                        Camera attachedCamera = NGUITools.FindCameraForLayer(testObject.layer);
                        if (attachedCamera.enabled) {
                            Debug.LogWarning(Time.frameCount + " Sending message to: " + testObject.name);
                            testObject.SendMessage(message);
                        }
                    }

                    cnt += 1;
                    if (cnt >= tests.Length) {
                        cnt = 0;
                    }
                } while (cnt != startIndex);
            }
        }
    }
}
