namespace Targets.Chapters.Transitions.Animations {
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    //  Script to build a transition that flips a 3D object out of screen.
    /// </summary>
    public class FlipTransitionOld : ITransitionAnimationBuilder {
        private Transform goParent;
        private Vector3 startPosition = Vector3.zero;
        private Quaternion startRotation = Quaternion.identity;
        private Bounds? bounds;

        /// <summary>
        /// Builds an animation clip to flip targetGameObject out of screen.
        /// </summary>
        public AnimationClip BuildAnimation(GameObject transitionGameObject, GameObject behaviorGameObject, GameObject targetGameObject, Direction direction) {
            // Builds a clip that turns the object 90 degrees about an axis through a pivot under
            // its bounds. With no rendering bounds, the pivot and axis stay zero and the end
            // rotation equals the start rotation.
            Vector3 pivot = Vector3.zero;
            goParent = transitionGameObject.transform.parent;
            
            Vector3 angles = Vector3.zero;
            // The chained assignment keeps the current local rotation in startRotation for Reset.
            // startPosition keeps its zero initial value, so Reset moves the object to its
            // parent's origin.
            Quaternion endRotation = startRotation = transitionGameObject.transform.localRotation;
            TransitionUtility.GetRenderingBounds(transitionGameObject, targetGameObject, out bounds, Space.Self);
            if (bounds != null) {
                pivot = GetPivot((Bounds)bounds);
                
                // The flip axis is perpendicular to both the parent's forward and the object's
                // down direction. If those two are parallel, the cross product is zero and so is
                // the axis.
                angles = Vector3.Cross(this.goParent.forward, -transitionGameObject.transform.up).normalized;
                endRotation = Quaternion.AngleAxis(90, angles) * startRotation;

                #region DEBUG
                // Built only with FLIP_TRANSITION_MARKERS defined: each build then creates 16 sphere
                // objects under goParent, which nothing removes. Eight blue ones mark the bound
                // corners and eight magenta ones mark those corners turned about the pivot.
#if FLIP_TRANSITION_MARKERS
                DrawPoints((Bounds)bounds, goParent, transitionGameObject.name);
                DrawPoints((Bounds)bounds, goParent, transitionGameObject.name + " ROTATED", true, pivot, angles * 90);
#endif
                BuildDepthMaskBox();
                #endregion
            }

            AnimationClip clip = new AnimationClip { name = "scaleTransition " + direction };
            clip.wrapMode = WrapMode.Default;

            // With 20 steps of 0.1 and a length of 2, position keys run from time 0.1 to 2.0, so
            // progress reaches 1. The name check turns on per-key logging for one specific clone.
            BuildPositionCurve(ref clip, startPosition, pivot, 2f, 20, angles, 0f, 90f, direction, goParent, transitionGameObject.name == "Chapter 1(Clone)");
            // Rotation keys start at time 0 and step by 0.05 until 2, giving about 40 keys, ending
            // just before progress 1.
            BuildRotationCurve(ref clip, startRotation, endRotation, 2f, 20, direction);
            return clip;
        }

        public void Reset(GameObject go) {
            go.transform.localPosition = startPosition;
            go.transform.localRotation = startRotation;
        }

        public void PrePlayEvent() { }

        public void PostPlayEvent() { }

        /// <summary>
        /// Samples a position for each step. The start position is un-rotated by a slerped quarter
        /// turn, then turned about the pivot by a lerp between start and end degrees.
        /// </summary>
        private static void BuildPositionCurve(ref AnimationClip clip, Vector3 startValue, Vector3 pivotPoint, float curveLength, int steps, Vector3 angles, float start, float end, Direction direction, Transform goParent, bool debug) {
            List<Keyframe>[] curveSteps = new List<Keyframe>[] { new List<Keyframe>(), new List<Keyframe>(), new List<Keyframe>() };

            float stepLength = curveLength / steps;
            float stepProgress = 0.0f;
            for (float i = 0; i < steps; ++i) {
                stepProgress = Mathf.Min(stepProgress + stepLength, curveLength);
                float progressAmount = stepProgress / curveLength;
                // Out reverses progress, so the same path is sampled from the other end.
                if (direction == Direction.Out) {
                    progressAmount = 1.0f - progressAmount;
                }
                Quaternion forward = Quaternion.Slerp(Quaternion.identity, Quaternion.AngleAxis(90, angles), 1.0f - progressAmount);
                Vector3 startpos = Quaternion.Inverse(forward) * startValue;
                
                Vector3 current = RotatePointAroundPivot(
                    startpos,
                    pivotPoint,
                    angles * Mathf.Lerp(start, end, progressAmount)
                );
                if (debug)
                    Utilities.Log.Warning("CUR: current=" + current + ", startPosition=" + startValue + ", pivotPoint=" + pivotPoint + ", angles=" + (angles * Mathf.Lerp(start, end, progressAmount)));
                // One key per axis. The empty path binds the curves to the object the clip plays
                // on.
                for (int axis = 0; axis < 3; ++axis) {
                    Keyframe frame = new Keyframe(stepProgress, current[axis]);
                    curveSteps[axis].Add(frame);
                }
            }

            for (int i = 0; i < 3; ++i) {
                clip.SetCurve(string.Empty, typeof(Transform), string.Format("{0}.{1}", "localPosition", (char)('x' + i)), new AnimationCurve(curveSteps[i].ToArray()));
            }
        }

        /// <summary>
        /// Keys hold the four quaternion parts of each slerp step.
        /// </summary>
        private static void BuildRotationCurve(ref AnimationClip clip, Quaternion startRot, Quaternion endRot, float curveLength, int steps, Direction direction, bool debug = false) {
            List<Keyframe>[] curveSteps = new List<Keyframe>[] { new List<Keyframe>(), new List<Keyframe>(), new List<Keyframe>(), new List<Keyframe>() };

            float stepLength = 1.0f / steps;
            float stepProgress = 0.0f;
            while (stepProgress < curveLength) {
                float progressAmount = stepProgress / curveLength;
                if (direction == Direction.Out) {
                    progressAmount = 1.0f - progressAmount;
                }
                Quaternion curRot = Quaternion.Slerp(startRot, endRot, progressAmount);
                if (debug)
                    Utilities.Log.Warning("CUR ROT: " + curRot.eulerAngles);
                for (int axis = 0; axis < 4; ++axis) {
                    Keyframe frame = new Keyframe(stepProgress, curRot[axis]);
                    curveSteps[axis].Add(frame);
                }
                // The clamp makes the loop end once progress reaches curveLength. No key is
                // written at curveLength itself.
                stepProgress = Mathf.Min(stepProgress + stepLength, curveLength);
            }

            for (int i = 0; i < 4; ++i) {
                clip.SetCurve(string.Empty, typeof(Transform), string.Format("{0}.{1}", "localRotation", "xyzw"[i]), new AnimationCurve(curveSteps[i].ToArray()));
            }
        }

        private void BuildDepthMaskBox() {

        }

        private static void DrawSphere(Vector3 point, Transform parent, string goName, string name) {
            DrawSphere(point, parent, goName, name, false, Vector3.zero, Vector3.zero);
        }

        /// <summary>
        /// Accessing renderer.material gives each sphere its own material instance, so changing the
        /// colour affects only that sphere.
        /// </summary>
        private static void DrawSphere(Vector3 point, Transform parent, string goName, string name, bool rotated, Vector3 pivot, Vector3 angles) {
            GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            sphere.name = string.Format("{0} - {1}", goName, name);

            sphere.transform.parent = parent;
            sphere.transform.localRotation = Quaternion.identity;
            sphere.transform.localScale = Vector3.one * 0.05f;
            MeshRenderer mr = sphere.GetComponent<MeshRenderer>();
            if (rotated) {
                point = RotatePointAroundPivot(point, pivot, angles);
                mr.material.SetColor("_Color", Color.magenta);
            } else {
                mr.material.SetColor("_Color", Color.blue);
            }
            sphere.transform.localPosition = point;
        }

        private static void DrawPoints(Bounds bounds, Transform parent, string name) {
            DrawPoints(bounds, parent, name, false, Vector3.zero, Vector3.zero);
        }

        /// <summary>
        /// Creates one marker for each of the eight min/max corner combinations of the bounds.
        /// </summary>
        private static void DrawPoints(Bounds bounds, Transform parent, string name, bool rotated, Vector3 pivot, Vector3 angles) {
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            Vector3 left_back_bot = new Vector3(min.x, min.y, min.z);
            Vector3 left_front_bot = new Vector3(min.x, max.y, min.z);
            Vector3 left_back_top = new Vector3(min.x, min.y, max.z);
            Vector3 left_front_top = new Vector3(min.x, max.y, max.z);

            Vector3 right_back_bot = new Vector3(max.x, min.y, min.z);
            Vector3 right_front_bot = new Vector3(max.x, max.y, min.z);
            Vector3 right_back_top = new Vector3(max.x, min.y, max.z);
            Vector3 right_front_top = new Vector3(max.x, max.y, max.z);

            DrawSphere(left_back_bot, parent, name, "left_back_bot", rotated, pivot, angles);
            DrawSphere(left_front_bot, parent, name, "left_front_bot", rotated, pivot, angles);
            DrawSphere(left_back_top, parent, name, "left_back_top", rotated, pivot, angles);
            DrawSphere(left_front_top, parent, name, "left_front_top", rotated, pivot, angles);

            DrawSphere(right_back_bot, parent, name, "right_back_bot", rotated, pivot, angles);
            DrawSphere(right_front_bot, parent, name, "right_front_bot", rotated, pivot, angles);
            DrawSphere(right_back_top, parent, name, "right_back_top", rotated, pivot, angles);
            DrawSphere(right_front_top, parent, name, "right_front_top", rotated, pivot, angles);
        }

        /// <summary>
        /// The pivot lies straight below the bottom centre by half the depth. For example, center
        /// (0,0,0) and size (2,1,4) give a bottom of (0,-0.5,0) and a pivot of (0,-2.5,0).
        /// </summary>
        private static Vector3 GetPivot(Bounds bounds) {
            Vector3 centerBot = new Vector3(bounds.center.x, bounds.min.y, bounds.center.z);
            Vector3 upPoint = centerBot + Vector3.up;

            Vector3 direction = Vector3.Normalize(centerBot - upPoint);
            float totalDist = bounds.size.z * 0.5f;
            return centerBot + direction * totalDist;
        }

        /// <summary>
        /// The angles are Euler degrees applied to the offset from the pivot.
        /// </summary>
        private static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles) {
            Vector3 dir = point - pivot;
            dir = Quaternion.Euler(angles) * dir;
            point = dir + pivot;
            return point;
        }
    }
}
