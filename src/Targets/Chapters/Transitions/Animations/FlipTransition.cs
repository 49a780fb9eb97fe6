using UnityEngine;

namespace Targets.Chapters.Transitions.Animations {

	/// <summary>
	/// Flip transition creates a 180 degree flip on the table surface. Another option would 
	/// be to upend it, rotating it from one of its vertical fulcrums.
	/// </summary>
	public class FlipTransition : ITransitionAnimationBuilder {

		private GameObject depthMask;

		/// <summary>
		/// An In clip runs from the flipped, lowered pose back to the start pose; an Out clip runs
		/// the other way.
		/// </summary>
		public AnimationClip BuildAnimation(GameObject transitionGameObject, GameObject behaviorGameObject, GameObject targetGameObject, Direction direction)
		{
			Transform transitionTransform = transitionGameObject.transform;

			Vector3 start = transitionTransform.localRotation.eulerAngles;
			Vector3 startPosition = transitionTransform.localPosition;

			// Depedent on the Direction, we are going to upend the entire prefab
			// being projected. This only flips it horizontally.
			// For Intro / In: Prefab is on the other side of the target
			// For Outro / Out: Prefab is on the target
			Vector3 resultRotation = start +
				Vector3.Cross(transitionTransform.forward, transitionTransform.up) * 180;

			// Normalize the behavior to the bounds for the various sizes and locations
			// of the experience prefabs.
			float resultHeight = 2;

			// Create the minimum and maximum normalized renering bounds.
			Bounds? bounds = null;
			TransitionUtility.GetRenderingBounds(behaviorGameObject, targetGameObject, out bounds, Space.Self);

			// Grab only the maximum normalized height.
			if (bounds != null)
			{
				// Size plus top edge, so the content drops fully below the target plane; for a
				// size of 1 and a max.y of 0.5 it drops 1.5.
				resultHeight = Mathf.Abs(bounds.Value.size.y) + bounds.Value.max.y;
				
				// The mask is built only when bounds exist; PrePlayEvent and PostPlayEvent check
				// for null.
				BuildDepthMask(bounds.Value, transitionGameObject);
			}
			Vector3 resultPosition = startPosition - transitionTransform.up * resultHeight;

			AnimationClip clip = new AnimationClip();
			clip.name = "flipTransition " + direction;
			clip.wrapMode = WrapMode.Default;

			// Build up the position and rotation, starting from the direction if the user is actually sending in an "In" animation.
			BuildRotationCurve(ref clip, (direction == Direction.Out) ? start : resultRotation, (direction == Direction.In) ? start : resultRotation, 0.38196602f);
			BuildPositionCurve(ref clip, (direction == Direction.Out) ? startPosition : resultPosition, (direction == Direction.In) ? startPosition : resultPosition, 0.38196602f);

			return clip;
		}
		
		public void Reset(GameObject go)
		{
			go.transform.MakeLocalIdentity();
		}

		public void PrePlayEvent()
		{
			// Activate the stencil depth mask.
			if (depthMask != null)
				depthMask.SetActive(true);
		}
		public void PostPlayEvent()
		{
			// Remove the depth mask after the animation is played, because they are removed before the
			// animation receiver is told its done.
			if (depthMask != null)
			{
				GameObject.Destroy(depthMask);
				depthMask = null;
			}
		}

		/// <summary>
		/// Builds the depth mask into the unity hireachy.
		/// </summary>
		/// <param name="bounds"></param>
		/// <param name="go">Go.</param>
		private void BuildDepthMask(Bounds bounds, GameObject go)
		{
			depthMask = GameObject.CreatePrimitive(PrimitiveType.Cube);
			var transform = depthMask.transform;
			
			transform.name = string.Format("{0} depth mask", go.name);
			// Parented to the root so it stays still under the target while the content moves.
			transform.parent = go.transform.root;
			transform.MakeLocalIdentity();
			
			// A cube of 10 units; its centre is lowered half its height plus the content drop, so
			// its top face sits below the lowest point of the content.
			transform.localScale = new Vector3(10, 10, 10);
			
			transform.localPosition -= go.transform.up * (transform.localScale.y * 0.5f + Mathf.Abs(bounds.size.y) * 0.5f + bounds.max.y);
			
			var meshRend = depthMask.GetComponent<MeshRenderer>();
			meshRend.material.shader = Shader.Find("DepthMask");
			
			// Kept hidden until PrePlayEvent, so it appears only while the flip plays.
			depthMask.SetActive(false);
		}
		/// <summary>
		/// Build the path of the entire animation in the form of a Position curve for
		/// an animation clip, given the differing start and end values, and the length
		/// of the curve.
		/// </summary>
		/// <param name="clip">Clip to write to.</param>
		/// <param name="startValue">Start value.</param>
		/// <param name="endValue">End value.</param>
		/// <param name="curveLength">Curve length.</param>
		private static void BuildPositionCurve(ref AnimationClip clip, Vector3 startValue, Vector3 endValue, float curveLength)
		{
			AnimationCurve xCurve = AnimationCurve.EaseInOut(0f, startValue.x, curveLength, endValue.x);
			AnimationCurve yCurve = AnimationCurve.EaseInOut(0f, startValue.y, curveLength, endValue.y);
			AnimationCurve zCurve = AnimationCurve.EaseInOut(0f, startValue.z, curveLength, endValue.z);
			
			clip.SetCurve(string.Empty, typeof(Transform), string.Format("{0}.{1}", "localPosition", "x"), xCurve);
			clip.SetCurve(string.Empty, typeof(Transform), string.Format("{0}.{1}", "localPosition", "y"), yCurve);
			clip.SetCurve(string.Empty, typeof(Transform), string.Format("{0}.{1}", "localPosition", "z"), zCurve);
		}
		
		/// <summary>
		/// Build the path of the entire animation in the form of a Rotation curve for
		/// an animation clip, given the differing start and end eulars, and the length
		/// of the curve.
		/// </summary>
		/// <param name="clip">Clip to write to.</param>
		/// <param name="startValue">Start eular.</param>
		/// <param name="endValue">End eular.</param>
		/// <param name="curveLength">Curve length.</param>
		private static void BuildRotationCurve(ref AnimationClip clip, Vector3 startValue, Vector3 endValue, float curveLength)
		{
			//Euler system we ised in the rotation will be ignored. We need to convert it from euler to quaternion, because Unity only studies quaternions.
			Quaternion start = Quaternion.Euler(startValue);
			Quaternion end = Quaternion.Euler(endValue);
			// Each quaternion part is eased on its own, so poses in the middle are not unit
			// quaternions.
			AnimationCurve xCurve = AnimationCurve.EaseInOut(0f, start.x, curveLength, end.x);
			AnimationCurve yCurve = AnimationCurve.EaseInOut(0f, start.y, curveLength, end.y);
			AnimationCurve zCurve = AnimationCurve.EaseInOut(0f, start.z, curveLength, end.z);
			AnimationCurve wCurve = AnimationCurve.EaseInOut(0f, start.w, curveLength, end.w);
			
			// LocalRotation is confusing.
			clip.SetCurve(string.Empty, typeof(Transform), string.Format("{0}.{1}", "localRotation", "x"), xCurve);
			clip.SetCurve(string.Empty, typeof(Transform), string.Format("{0}.{1}", "localRotation", "y"), yCurve);
			clip.SetCurve(string.Empty, typeof(Transform), string.Format("{0}.{1}", "localRotation", "z"), zCurve);
			clip.SetCurve(string.Empty, typeof(Transform), string.Format("{0}.{1}", "localRotation", "w"), wCurve);
		}
	}
}
