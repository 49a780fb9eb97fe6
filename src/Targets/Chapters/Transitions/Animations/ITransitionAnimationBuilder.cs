using UnityEngine;

namespace Targets.Chapters.Transitions.Animations {
    /// <summary>
    /// Builds the clip an AnimatedTransition plays on the wrapper, and puts the wrapper back at rest.
    /// </summary>
    public interface ITransitionAnimationBuilder {
        AnimationClip BuildAnimation(GameObject transitionGameObject, GameObject behaviorGameObject, GameObject targetGameObject, Direction direction);
        void Reset(GameObject go);
        void PrePlayEvent();
        void PostPlayEvent();
    }
}
