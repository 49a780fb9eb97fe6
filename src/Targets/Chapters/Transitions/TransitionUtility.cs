using System.Collections.Generic;
using Targets.Chapters.Transitions.Animations;
using Utilities;
using UnityEngine;

namespace Targets.Chapters.Transitions {

	public static class TransitionUtility {

		/// <summary>
		/// Utilizing MeshRenderers, this method goes through the experience and attempts to
		/// acquire the maximum boundaries for any rendering that is currently active
		/// in this gameobject, and any of its sub-gameobjects.
		/// </summary>
		/// <param name="behaviorGameObject">Behavior game object.</param>
		/// <param name="targetGameObject">Target game object.</param>
		/// <param name="bounds">Null if no mesh renderers are found, otherwise, the bounds.</param>
		/// <param name="space">Space.</param>
		public static void GetRenderingBounds( GameObject behaviorGameObject, 
		                                       GameObject targetGameObject,
		                                       out Bounds? bounds, 
		                                       Space space)
		{
			bounds = null;
			
			if (behaviorGameObject == null)
			{
				Log.Error("Targets.Chapters.Transitions.Animations.AnimatedTransition: GetRenderingBounds: " +
					"Supplied behaviorGameObject was invalid.");
				return;
			}
			
			if (targetGameObject == null)
			{
				Log.Error("Targets.Chapters.Transitions.Animations.AnimatedTransition: GetRenderingBounds: " +
					"Supplied targetGameObject was invalid.");
				return;
			}
			
			// In world space the scale is never used. A zero axis gives a factor of 0 instead of a
			// division by zero; for example a lossy scale of (2, 0, 4) gives (0.5, 0, 0.25).
			Vector3 inverseScale = (space == Space.World) ? Vector3.zero :
				new Vector3 (
				             ( targetGameObject.transform.lossyScale.x != 0 ) ? 1f/targetGameObject.transform.lossyScale.x : 0,
				             ( targetGameObject.transform.lossyScale.y != 0 ) ? 1f/targetGameObject.transform.lossyScale.y : 0,
				             ( targetGameObject.transform.lossyScale.z != 0 ) ? 1f/targetGameObject.transform.lossyScale.z : 0
				             );
			
			List<Renderer> allRenderers = new List<Renderer>();
			// The root renderer is taken even if the root is inactive; children are taken only
			// when active.
			Renderer rend = behaviorGameObject.GetComponent<Renderer>();
			
			if (rend != null)
				allRenderers.Add (rend);
			
			for (int i = 0, maxChildren = behaviorGameObject.transform.childCount; i < maxChildren; ++i)
			{
				GetActiveRenderers (behaviorGameObject.transform.GetChild(i), ref allRenderers);
			}
			
			foreach (Renderer renderer in allRenderers)
			{
				Vector3 center = renderer.bounds.center;
				Vector3 size = renderer.bounds.size;
				
				if (space == Space.Self)
				{
					center = targetGameObject.transform.InverseTransformPoint(center);
					// Each edge of the box is turned into the target's frame and the box around the
					// turned edges is taken, then divided by the lossy scale, so the size is in the
					// target's local units and never negative.
					Vector3 x = targetGameObject.transform.InverseTransformDirection(new Vector3(size.x, 0, 0));
					Vector3 y = targetGameObject.transform.InverseTransformDirection(new Vector3(0, size.y, 0));
					Vector3 z = targetGameObject.transform.InverseTransformDirection(new Vector3(0, 0, size.z));
					size = Vector3.Scale ( new Vector3(Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x),
					                                   Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y),
					                                   Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z)), inverseScale );
				}
				
				Bounds bnds = new Bounds(center, size);
				
				// The first renderer sets the bounds; the rest are added with Encapsulate. With no
				// renderers the result stays null.
				if (!bounds.HasValue )
				{
					bounds = bnds;
				}
				else
				{
					Bounds combined = bounds.Value;
					combined.Encapsulate( bnds ); 
					bounds = combined;
				}
			}
		}
		
		private static void GetActiveRenderers(Transform transform, ref List<Renderer> renderers)
		{
			// An inactive object's whole subtree is skipped, even children that are active
			// themselves.
			if (transform != null &&
			    transform.gameObject != null &&
			    transform.gameObject.activeSelf)
			{
				Renderer rend = transform.GetComponent<Renderer>();
				if (rend != null)
					renderers.Add(rend);
				
				for (int i = 0, maxChildren = transform.childCount; i < maxChildren; ++i)
				{
					GetActiveRenderers( transform.GetChild(i), ref renderers);
				}
			}
		}

	} // End TransitionUtility
}
