/*
 * Sets up a SlideBehavior that moves an object between its place relative to the target and a spot
 * just past a side of the camera's view. Build picks the object camera, falling back to the main
 * camera. It then casts rays from the object's bounds centre along the object's right and left
 * axes at the left, right, bottom and top frustum planes, and keeps the nearest hit. That point,
 * taken relative to the camera position, becomes the start offset for In and the end offset for
 * Out. Build must run before Play, which hands the done callback to the behavior.
 */
namespace Targets.Chapters.Transitions.Procedural {
    using System;
    using Targets.Chapters.Transitions.Procedural.Behaviors;
    using UnityEngine;
    using Random = UnityEngine.Random;

    public class SlideTransition : ITransitionProceduralBuilder {
        /// <summary>
        /// Values follow the order in which GeometryUtility.CalculateFrustumPlanes returns planes;
        /// the loop below visits indices 0 to 3, the four sides.
        /// </summary>
        private enum FrustumSide {
            Left = 0,
            Right = 1,
            Bottom = 2,
            Up = 3,
            Near = 4,
            Far = 5
        }

        private SlideBehavior slideBehavior;

        public bool Build(GameObject transitionGameObject, GameObject behaviorGameObject, GameObject targetGameObject, Direction direction) {
            // Added before the camera check, so the component exists even when Build returns
            // false, and each call adds another one.
            slideBehavior = transitionGameObject.AddComponent<SlideBehavior>();
            Camera objectCamera = ApplicationManager.ObjectCamera;
            if (objectCamera == null) {
                Utilities.Log.Warning("Targets.Chapters.Transitions.Procedural.SlideTransition: Build: Could not locate the object camera, reverting to main camera.");
                objectCamera = Camera.main;
                // With no camera at all nothing is built, and the slide finishes as soon as it plays.
                if (objectCamera == null)
                    return false;
            }

            
            Vector3 planeCenter = Vector3.zero;
            Bounds? bounds = null;
            TransitionUtility.GetRenderingBounds(behaviorGameObject, targetGameObject, out bounds, Space.World);
            float maxBoundSize = 0.0f;
            if (bounds != null) {
                // Half of the largest extent is later added to each hit distance, so the whole
                // object clears the plane.
                maxBoundSize = Mathf.Max(((Bounds)bounds).size.x, ((Bounds)bounds).size.y, ((Bounds)bounds).size.z);
                // Offset from the object's position to the bounds centre; it stays zero without
                // bounds, so rays then start at the object's position.
                planeCenter = ((Bounds)bounds).center - transitionGameObject.transform.position;
            }
                
            


            Plane[] cameraPlanes = GeometryUtility.CalculateFrustumPlanes(objectCamera);
            Vector3[] directionToCheck = new Vector3[2] { transitionGameObject.transform.right, -transitionGameObject.transform.right };
            Plane? wallHit = null;
            Vector3 slideDirection = directionToCheck[0];
            float closestMagnitude = float.PositiveInfinity;
            Vector3 pointAtPlane = Vector3.zero;
            // The origin is the bounds centre in world space, since planeCenter was taken relative
            // to the object's position.
            Ray ray = new Ray(transitionGameObject.transform.position + planeCenter, slideDirection);
            bool firstPass = true;
            for (int i = 0, l = 4; i < l; ++i) {
                Plane cameraPlane = cameraPlanes[i];
                foreach (Vector3 candidateDirection in directionToCheck) {
                    ray.direction = candidateDirection;
                    // Frustum plane normals point inward, so -normal points out through that side.
                    // On the first pass a direction counts only if its dot with that vector is
                    // above 0.45; the second pass tests every side against both directions.
                    if (Vector3.Dot(ray.direction.normalized, -cameraPlane.normal.normalized) > 0.45f || !firstPass) {
                        ray.direction *= 1000;
                        float magnitude;
                        if (cameraPlane.Raycast(ray, out magnitude)) {
                            // For example, a hit 4 units away and a largest bound size of 2 give
                            // 5.
                            magnitude += maxBoundSize * 0.5f;
                            if (magnitude < closestMagnitude) {
                                wallHit = cameraPlane;
                                slideDirection = candidateDirection;
                                closestMagnitude = magnitude;
                                // Taken 5 units along the ray in that example, and stored as a
                                // world-space offset from the camera position, not in camera-local
                                // space.
                                pointAtPlane = ray.GetPoint(closestMagnitude) - objectCamera.transform.position;
                            }
                        }
                    }
                }
                // Setting i to -1 restarts the loop at 0 for one unfiltered pass. firstPass stops
                // a third pass.
                if (i == 3 && wallHit == null && firstPass) {
                    Utilities.Log.Warning("Targets.Chapters.Transitions.Procedural.SlideTransition: Build: Could not locate a plane facing the transitionables left or right, check all sides.");
                    firstPass = false;
                    i = -1;
                }

            }
            // Without a hit, pointAtPlane stays zero, so the offscreen spot is the camera position
            // itself.
            if (wallHit == null)
                Utilities.Log.Warning("Targets.Chapters.Transitions.Procedural.SlideTransition: Build: Could not locate any spots on camera to slide to.");

            bool isIn = direction == Direction.In;
            // In pairs the camera with pointAtPlane at the start, and the target with the object's
            // current world offset from it at the end; Out swaps the two ends.
            slideBehavior.startTransform = isIn ? objectCamera.transform : targetGameObject.transform;
            slideBehavior.endTransform = isIn ? targetGameObject.transform : objectCamera.transform;
            slideBehavior.startOffset = isIn ? pointAtPlane : transitionGameObject.transform.position - targetGameObject.transform.position;
            slideBehavior.endOffset = isIn ? transitionGameObject.transform.position - targetGameObject.transform.position : pointAtPlane;

            // Returns true even when no plane was found; false only without a camera.
            return true;
        }

        /// <summary>
        /// Needs a prior Build, which sets slideBehavior. A false result makes ProceduralTransition
        /// call its completion callback at once.
        /// </summary>
        public bool Play(Action doneCallback) {
            return slideBehavior.Play(doneCallback);
        }
    }
}
