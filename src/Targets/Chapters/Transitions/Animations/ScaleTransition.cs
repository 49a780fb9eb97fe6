/*
 * Builds a two-key clip that scales each local axis between zero and the object's current local
 * scale over 0.38196602 seconds; Reset hands the object to MakeLocalIdentity.
 */
namespace Targets.Chapters.Transitions.Animations {
    using System.Collections.Generic;
    using UnityEngine;

    public class ScaleTransition : ITransitionAnimationBuilder {
        public AnimationClip BuildAnimation(GameObject transitionGameObject, GameObject behaviorGameObject, GameObject targetGameObject, Direction direction) {
            AnimationClip clip = new AnimationClip { name = "scaleTransition " + direction };
            clip.wrapMode = WrapMode.Default;

            // Time of the second key, so the clip lasts this long.
            const float TRANSITION_TIME = 0.38196602f;

            for (int axis = 0; axis < 3; ++axis) {
                // Read once when the clip is built; later scale changes do not alter the keys.
                float localValue = transitionGameObject.transform.localScale[axis];

                List<Keyframe> curveSteps = new List<Keyframe>();
                // In starts at zero and ends at the current scale; Out goes the other way. Only
                // the first key has flat tangents.
                Keyframe frame = new Keyframe(0, direction == Direction.In ? 0 : localValue);
                frame.outTangent = frame.inTangent = 0;
                curveSteps.Add(frame);
                frame = new Keyframe(TRANSITION_TIME, direction == Direction.In ? localValue : 0);
                curveSteps.Add(frame);


                // The empty path binds the curve to the object the clip plays on; (char)('x' +
                // axis) gives x, y or z, as in localScale.x.
                clip.SetCurve(string.Empty, typeof(Transform), string.Format("{0}.{1}", "localScale", (char)('x' + axis)), new AnimationCurve(curveSteps.ToArray()));
            }

            return clip;
        }

        public void Reset(GameObject go) {
            go.transform.MakeLocalIdentity();
        }

        public void PrePlayEvent() { }

        public void PostPlayEvent() { }
    }
}
