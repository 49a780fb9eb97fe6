using System;
using UnityEngine;
using Utilities;

namespace Targets.Chapters.Transitions
{
	/// <summary>
	/// The Transition receiver makes it easier to receive information regarding the
	/// end of animations in Unity. Because the animation end event uses attributes
	/// that should not be used without caution (GameObject and MonoBehaviour),
	/// these protect the user from accidental droppings of AnimationEvents.
	/// </summary>
	public class AnimatedTransitionReceiver : MonoBehaviour
	{
		public System.Action finishedAction;
		public string stateName;

		void FinishedAnimation(int hashCode)
		{
			// No need to check the component being sent here... passed in object is required for
			// the check... this function is the "filter".
			if (this.GetHashCode() != hashCode)
			{
				// This is an event not tailored for this function.
				return;
			}
			
			if (stateName == null)
			{
				Log.Error("Targets.Chapters.Transitions: FinishedAnimation: Invalid animation state.");
				return;
			}
			
			var animation = GetComponent<Animation>();
			
			// Require a frame to continue... the animations must keep going in order
			// to finish the animation properly. They should not be skipped.
			if (animation[stateName] != null)
			{
				animation[stateName].enabled = false;
			}
			
			// Delayed to a later frame so that the final animation frame is applied before cleanup
			// resets the transform.
			Invoke("SendMessage", 0);
		}
		
		void SendMessage()
		{
			if (finishedAction == null)
			{
				Log.Error("Targets.Chapters.Transitions: SendMessage: Finished action was not set.");
				return;
			}
			
			finishedAction();
		}
	}
}
