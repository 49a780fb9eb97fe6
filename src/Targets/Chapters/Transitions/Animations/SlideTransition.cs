/*
 * Builds a clip that moves an object between its current local position and a point just outside
 * the object camera's view, to the left or right of the target. GetOffScreenPosition finds the
 * bounding-box corners that lie furthest left and right and casts each across to the frustum plane
 * it heads toward. It then shifts the object by the shorter of the two trips, so its trailing edge
 * reaches that plane. The resulting world point is turned into the target's local space and keyed
 * per axis against the current local position.
 */
namespace Targets.Chapters.Transitions.Animations {
    using System.Collections.Generic;
    using UnityEngine;

    public class SlideTransition : ITransitionAnimationBuilder {
        public AnimationClip BuildAnimation(GameObject transitionGameObject, GameObject behaviorGameObject, GameObject targetGameObject, Direction direction) {
            // Into the target's local space; on invalid input the zero vector from
            // GetOffScreenPosition is transformed like any other point.
            Vector3 offscreenPos = targetGameObject.transform.InverseTransformPoint(GetOffScreenPosition(transitionGameObject, behaviorGameObject, targetGameObject));


            AnimationClip clip = new AnimationClip { name = "slideTransition " + direction };
            clip.wrapMode = WrapMode.Default;

            for (int axis = 0; axis < 3; ++axis) {
                float localValue = transitionGameObject.transform.localPosition[axis];

                List<Keyframe> curveSteps = new List<Keyframe>();
                // Out starts at the offscreen value and ends at the current one; In runs from the
                // current value to the offscreen one.
                Keyframe frame = new Keyframe(0, direction == Direction.Out ? (offscreenPos[axis]) : localValue);
                frame.outTangent = frame.inTangent = 0;
                curveSteps.Add(frame);
                // The second key sits at 0.38196602 seconds, the same length ScaleTransition uses.
                frame = new Keyframe(0.38196602f, direction == Direction.Out ? localValue : (offscreenPos[axis]));
                curveSteps.Add(frame);

                clip.SetCurve(string.Empty, typeof(Transform), string.Format("{0}.{1}", "localPosition", (char)('x' + axis)), new AnimationCurve(curveSteps.ToArray()));
            }

            return clip;
        }

        public void Reset(GameObject go) {
            go.transform.MakeLocalIdentity();
        }

        public void PrePlayEvent() { }

        public void PostPlayEvent() { }

        private static Vector3 GetOffScreenPosition(GameObject transitionGameObject, GameObject behaviorGameObject, GameObject targetGameObject) {
            // The implicit bool of a Unity object is false for null and for destroyed objects; any
            // invalid input yields the zero vector.
            if (!transitionGameObject) {
                Utilities.Log.Error("Targets.Chapters.Transitions.Animations.SlideTransition: GetOffScreenPosition: Supplied transitionGameObject was invalid.");
                return Vector3.zero;
            }
            if (!behaviorGameObject) {
                Utilities.Log.Error("Targets.Chapters.Transitions.Animations.SlideTransition: GetOffScreenPosition: Supplied behaviorGameObject was invalid.");
                return Vector3.zero;
            }
            if (!targetGameObject) {
                Utilities.Log.Error("Targets.Chapters.Transitions.Animations.SlideTransition: GetOffScreenPosition: Supplied targetGameObject was invalid.");
                return Vector3.zero;
            }

            Vector3 offscreenPos = transitionGameObject.transform.position;
            // Left and right follow the target's right axis, not the transition object's.
            Vector3 directionLeft = -targetGameObject.transform.right;
            Vector3 directionRight = targetGameObject.transform.right;
            Vector3 furthestLeft;
            Vector3 furthestRight;
            GetFurthestPointOnObjectInDirections(behaviorGameObject, targetGameObject, directionLeft, directionRight, out furthestLeft, out furthestRight);

            float? distFromPlaneLeft, distFromPlaneRight;
            Vector3? planeIntersectionRight;
            // Each ray starts at the trailing edge, so when that point reaches the plane, the
            // whole object has cleared it; the object's position keeps its offset from that edge.
            FindIntersect(furthestLeft, directionRight, out distFromPlaneRight, out planeIntersectionRight);
            Vector3? planeIntersectionLeft;
            FindIntersect(furthestRight, directionLeft, out distFromPlaneLeft, out planeIntersectionLeft);

            // With both hits, the shorter ray wins. For example, a right distance of 3 and a left
            // distance of 5 move the object by the right intersection minus furthestLeft.
            if ((distFromPlaneLeft != null) && (distFromPlaneRight != null)) {
                offscreenPos += (distFromPlaneRight < distFromPlaneLeft) ? (Vector3)planeIntersectionRight - furthestLeft : (Vector3)planeIntersectionLeft - furthestRight;
            } else if (distFromPlaneRight != null) {
                offscreenPos += (Vector3)planeIntersectionRight - furthestLeft;
            } else if (distFromPlaneLeft != null) {
                offscreenPos += (Vector3)planeIntersectionLeft - furthestRight;
            }

            // With no hit at all, the object's world position comes back unchanged.
            return offscreenPos;
        }

        private static bool FindIntersect(Vector3 position, Vector3 direction, out float? distFromPlane, out Vector3? planeIntersection) {
            distFromPlane = null;
            planeIntersection = null;
            // Frustum plane normals point into the frustum, so the plane with the largest dot of
            // -direction and its normal is the one the ray leaves through.
            Plane[] frustumPlanes = GeometryUtility.CalculateFrustumPlanes(ApplicationManager.ObjectCamera);
            // Normalized so the raycast distance is in world units, which keeps the left and right
            // distances comparable.
            direction = direction.normalized;

            Plane? closestPlane = null;
            float? dot = null;
            foreach (Plane frustumPlane in frustumPlanes) {
                float tempDot = Vector3.Dot(-direction, frustumPlane.normal);
                if (dot == null || tempDot > dot) {
                    dot = tempDot;
                    closestPlane = frustumPlane;
                }
            }
            //This should be impossible, as we should have at least one plane.
            if (dot == null)
                return false;

            float distance;
            Ray ray = new Ray(position, direction);
            // Plane.Raycast returns false when the ray runs parallel to the plane or points away
            // from it. The caller ignores the bool and checks the nullable outputs instead.
            if (!((Plane)closestPlane).Raycast(ray, out distance)) {
                Utilities.Log.Warning("Targets.Chapters.Transitions.Animations.SlideTransition: FindIntersect: Raycast failed, this should not happen, check math!");
                return false;
            }
            distFromPlane = distance;
            planeIntersection = ray.GetPoint(distance);
            return true;
        }

        private static void GetFurthestPointOnObjectInDirections(GameObject behaviorGameObject, GameObject targetGameObject, Vector3 directionLeft, Vector3 directionRight, out Vector3 furthestLeft, out Vector3 furthestRight) {
            // Both stay zero for an invalid behavior object, and fall back to its world position
            // when it has no rendering bounds.
            furthestLeft = furthestRight = Vector3.zero;
            if (!behaviorGameObject) {
                Utilities.Log.Error("Targets.Chapters.Transitions.Animations.SlideTransition: GetFurthestPointOnObjectInDirection: Supplied behaviorGameObject was invalid.");
                return;
            }
            furthestLeft = furthestRight = behaviorGameObject.transform.position;
            Bounds? bounds = null;
            TransitionUtility.GetRenderingBounds(behaviorGameObject, targetGameObject, out bounds, Space.World);
            if (bounds == null)
                return;

            Bounds renderingBounds = (Bounds)bounds;
            Vector3 min = renderingBounds.min;
            Vector3 max = renderingBounds.max;

            // The box is axis-aligned in world space, so the chosen corner depends only on the
            // signs of the direction's components.
            furthestLeft = CalculateFurthestFromMinMax(directionLeft, min, max);
            furthestRight = CalculateFurthestFromMinMax(directionRight, min, max);
        }

        private static Vector3 CalculateFurthestFromMinMax(Vector3 direction, Vector3 min, Vector3 max) {
            // Takes min on each axis where the direction is negative and max otherwise, so zero
            // counts as positive. For direction (-1, 0, 0), min (-1, -2, -3) and max (1, 2, 3),
            // the result is (-1, 2, 3).
            return new Vector3((direction.x < 0) ? min.x : max.x,
                                (direction.y < 0) ? min.y : max.y,
                                (direction.z < 0) ? min.z : max.z);
        }
    }
}
