/*
 * Keeps one static stack of cancel actions shared by every CancelButton. Subscribers push an entry
 * on enable and remove it on disable. A click pops and runs the most recently added entry, so the
 * newest open panel is cancelled first.
 */
namespace UI.AppMenu {
    using UnityEngine;
    using System;
    using System.Collections.Generic;
    using Utilities;

    public class CancelButton : MonoBehaviour {
        private static readonly List<KeyValuePair<CancelButtonSubscriber, Action>> subscriberQueue = new List<KeyValuePair<CancelButtonSubscriber, Action>>();

        public static void AddCancelSubscriber(CancelButtonSubscriber cancelSubscriber, Action action) {
            subscriberQueue.Add(new KeyValuePair<CancelButtonSubscriber, Action>(cancelSubscriber, action));
        }

        public static bool RemoveCancelSubscriber(CancelButtonSubscriber cancelSubscriber) {
            // When a subscriber is registered more than once, only its earliest entry is removed.
            int removeIndex = subscriberQueue.FindIndex((KeyValuePair<CancelButtonSubscriber, Action> subscriber) => { return cancelSubscriber == subscriber.Key; });
            if (removeIndex != -1) {
                subscriberQueue.RemoveAt(removeIndex);
                return true;
            }

            Log.Warning("CancelButton: RemoveCancelAction: Could not locate cancelSubscriber to remove.");
            return false;
        }

        private void OnClick() {
            // Clicks during a UI transition, or with an empty stack, do nothing.
            if (UIManager.Transitioning) {
                return;
            }

            if (subscriberQueue.Count > 0) {
                int nextSubscriberIndex = subscriberQueue.Count - 1;
                var subscriber = subscriberQueue[nextSubscriberIndex];

                // The entry is removed before its action runs, so the action can add or remove
                // subscribers without meeting its own stale entry.
                subscriberQueue.RemoveAt(nextSubscriberIndex);
                subscriber.Value();
            }
        }
    }
}
