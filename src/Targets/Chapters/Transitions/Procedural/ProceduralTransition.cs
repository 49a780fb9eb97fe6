namespace Targets.Chapters.Transitions.Procedural {
    using System;
    using UnityEngine;

    /// <summary>
    /// A procedural transitions sets up behavior-driven animations to play
    /// when the a chapter is either being shown or being hidden.
    /// </summary>
    public sealed class ProceduralTransition : ITransition {
        /// <summary>
        /// The transition procedural which drives this transition.
        /// </summary>
        private readonly ITransitionProceduralBuilder transitionProcedural;

        /// <summary>
        /// Called when the transition has finished playing.
        /// </summary>
        private Action transitionCompleteCallback;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProceduralTransition"/> class.
        /// </summary>
        /// <param name="transitionProcedural">The transition procedural which defines this procedural transition.</param>
        public ProceduralTransition(ITransitionProceduralBuilder transitionProcedural) {
            this.transitionProcedural = transitionProcedural;
        }

        /// <summary>
        /// Prepares the transition for immediate play.
        /// </summary>
        /// <param name="transitionGameObject">The game object this transition operates on.</param>
        /// <returns>Returns whether the transition was sucessfully built.</returns>
        public bool PrepareTransition(GameObject transitionGameObject, GameObject behaviorGameObject, Direction direction) {
            // The target passed to the builder is the root of the transition object's hierarchy.
            return transitionProcedural.Build(transitionGameObject, behaviorGameObject, transitionGameObject.transform.root.gameObject, direction);
        }

        /// <summary>
        /// Called by ITransitionable whenever this transition is played.
        /// </summary>
        /// <param name="transitionCompleteCallback">Will be called when the transition has finished playing.</param>
        public void Play(Action transitionCompleteCallback) {
            // The callback is stored before the builder plays, because the builder may call
            // FinishedPlay at once.
            this.transitionCompleteCallback = transitionCompleteCallback;
            // If the builder cannot play, completion fires immediately so the caller is not left
            // waiting.
            if (!transitionProcedural.Play(this.FinishedPlay)) {
                this.FinishedPlay();
            }
        }


        /// <summary>
        /// Called when the transition has finished playing.
        /// </summary>
        private void FinishedPlay() {
            this.transitionCompleteCallback();
        }
    }
}
