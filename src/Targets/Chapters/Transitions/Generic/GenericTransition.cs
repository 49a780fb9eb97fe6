namespace Targets.Chapters.Transitions.Generic {
    using System;
    using UnityEngine;

    /// <summary>
    // A generic transition to be used with non-linked content.
    /// </summary>
    public sealed class GenericTransition : ITransition {
        /// <summary>
        /// Prepares the transition for immediate play.
        /// </summary>
        /// <param name="transitionGameObject">The game object this transition operates on.</param>
        /// <returns>Returns whether the transition was sucessfully built.</returns>
        public bool PrepareTransition(GameObject transitionGameObject, GameObject behaviorGameObject, Direction direction) {
            // Always succeeds.
            return true;
        }

        /// <summary>
        /// Calls the supplied transition callback.
        /// </summary>
        /// <param name="transitionCompleteCallback">Callback which notifies when the transition is complete.</param>
        public void Play(Action transitionCompleteCallback) {
            // Immediately fire the transition complete call back.
            transitionCompleteCallback();
        }
    }
}
