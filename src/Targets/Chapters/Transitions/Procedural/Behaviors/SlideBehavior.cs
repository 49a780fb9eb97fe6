/*
 * Moves its own object from one transform toward another, each with an offset, over a fixed time.
 * It then snaps the object to its parent's origin, removes itself and calls a done callback. Play
 * checks that both transforms are set and restarts the slide coroutine.
 */
using UnityEngine;
using System.Collections;
using System;

using Utilities;

namespace Targets.Chapters.Transitions.Procedural.Behaviors
{
	public class SlideBehavior : MonoBehaviour
	{
		#region FIELDS
		[NonSerialized] public Transform startTransform;
		[NonSerialized] public Transform endTransform;
		
		[NonSerialized] public Vector3 startOffset = Vector3.zero;
		[NonSerialized] public Vector3 endOffset = Vector3.zero;
		
		private Action doneCallback = () => {};
		#endregion
		
		
		#region PLAY
		public bool Play(Action doneCallback)
		{
			if(startTransform == null)
			{
				Log.Error("Targets.Chapters.Transitions.Procedural.Behaviors.SlideBehavior: Play: Did not have startTransform set.");
				return false;
			}
			
			if(endTransform == null)
			{
				Log.Error("Targets.Chapters.Transitions.Procedural.Behaviors.SlideBehavior: Play: Did not have endTransform set.");
				return false;
			}
			
			this.doneCallback = doneCallback;
			
			// Stopping by name first means a second Play restarts the slide from the beginning
			// instead of running two at once.
			StopCoroutine("Slide");
			StartCoroutine("Slide");
			
			return true;
		}
		
		private const float TRANSITION_TIME = 0.38196602f;
		private IEnumerator Slide()
		{
			// update
			for(float currentTime = 0.0f; currentTime < TRANSITION_TIME; )
			{
				// Both endpoints are re-read every frame, so the slide follows transforms that
				// move during it.
				Vector3 startPos = startTransform.position+startOffset;
				Vector3 endPos = endTransform.position+endOffset;
				
				float lerp = currentTime/TRANSITION_TIME;
				transform.position = Vector3.Lerp(startPos, endPos, lerp);
				
				yield return new WaitForEndOfFrame();
				
				// Clamping to TRANSITION_TIME ends the loop. The step where lerp reaches 1 is
				// never drawn; MakeLocalIdentity sets the final pose instead.
				currentTime = Mathf.Min(currentTime+Time.deltaTime, TRANSITION_TIME);
			}
			
			transform.MakeLocalIdentity();
			Destroy(this);
			doneCallback();
		}
		#endregion
	}
}
