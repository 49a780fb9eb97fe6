using System;
using UnityEngine;

namespace Targets.Chapters.Transitions.Procedural {
    /// <summary>
    /// Sets up the behaviour that drives a ProceduralTransition; Play returns false if it cannot
    /// start.
    /// </summary>
    public interface ITransitionProceduralBuilder {
        bool Build(GameObject transitionGameObject, GameObject behaviorGameObject, GameObject targetGameObject, Direction direction);
        bool Play(Action doneCallback);
    }
}
