/*
 * While enabled, registers with CancelButton so that a cancel click runs this object's onClick
 * delegates.
 */
namespace UI.AppMenu {
    using System.Collections.Generic;
    using UnityEngine;

    public class CancelButtonSubscriber : MonoBehaviour {
        public List<EventDelegate> onClick = new List<EventDelegate>();

        private bool executed;

        private void OnEnable() {
            executed = false;
            CancelButton.AddCancelSubscriber(this,Execute);
        }

        private void OnDisable() {
            // After Execute runs, the entry has already been popped, so removing it again would
            // only log a missing-subscriber warning.
            if (!executed) {
                CancelButton.RemoveCancelSubscriber(this);
            }
        }

        private void Execute() {
            executed = true;
            EventDelegate.Execute(onClick);
        }
    }
}
