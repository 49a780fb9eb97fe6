using System;
using Utilities;
using UnityEngine;

namespace Targets.Chapters.Transitions.Animations
{
	/// <summary>
	/// Animated transition. This class is able to wrap the Unity animation system as
	/// an ITransition. It requires that an ITransitionAnimationBuilder is supplied
	/// in its constructor.
	/// </summary>
	public sealed class AnimatedTransition : ITransition
	{
		private readonly ITransitionAnimationBuilder transitionAnimation;
		private GameObject transitionGameObject;
		private System.Action transitionCompleteCallback;
		private Animation animation;
		private AnimatedTransitionReceiver receiver;
		private AnimationClip clip;

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="Targets.Chapters.Transitions.Animations.AnimatedTransition"/> class.
		/// </summary>
		/// <param name="transitionAnimation">Transition animation.</param>
		public AnimatedTransition(ITransitionAnimationBuilder transitionAnimation)
		{
			this.transitionAnimation = transitionAnimation;
		}

		/// <summary>
		/// Prepare the animation for the sequence, building the animation
		/// clip, and placing it into the provided GameObject.
		/// </summary>
		/// <returns><c>true</c>, if transition was prepared, <c>false</c> otherwise.</returns>
		/// <param name="transitionGameObject">Transition game object.</param>
		/// <param name="behaviorGameObject">Behavior game object.</param>
		/// <param name="direction">Direction of the animation.</param>
		public bool PrepareTransition(GameObject transitionGameObject, GameObject behaviorGameObject, Direction direction)
		{
			this.transitionGameObject = transitionGameObject;
			
			// A new receiver is added on every prepare; AnimationDone destroys it, so each prepare
			// needs a matching play.
			receiver = transitionGameObject.AddComponent<AnimatedTransitionReceiver>();
			receiver.finishedAction = AnimationDone;
			animation = transitionGameObject.GetComponent<Animation>();
			
			if (animation == null)
			{
				animation = transitionGameObject.AddComponent<Animation>();
			}
			
			if (animation == null)
			{
				Log.Error(string.Format("Targets.Chapters.Transitions: PrepareTransition: Failed to add animation to {0}.", (transitionGameObject != null) ? transitionGameObject.name : "null"));
				return false;
			}
			
			animation.playAutomatically = false;
			
			// Keeps animating while the target is off camera; otherwise the end event might never
			// fire and the callback would never run.
			animation.cullingType = AnimationCullingType.AlwaysAnimate;
			
			// Build the animation clip
			clip = transitionAnimation.BuildAnimation(transitionGameObject, behaviorGameObject, behaviorGameObject.transform.root.gameObject, direction);
			
			AnimationEvent animEvent = new AnimationEvent();
			animEvent.functionName = "FinishedAnimation";
			// The event goes by SendMessage to every component; this hash lets only this receiver
			// act on it.
			animEvent.intParameter = receiver.GetHashCode();
			// Placed at the end of the clip, so completion is reported from the animation itself.
			animEvent.time = clip.length;
			
			clip.AddEvent(animEvent);
			animation.AddClip(clip, clip.name);
			receiver.stateName = clip.name;
			animation.clip = clip;
			
			return true;
		}

		/// <summary>
		/// Play the transition animation. Calls the Animation component Play method, after initializing the
		/// variables to the correct values.
		/// the transitionCompleteCallback will be called when the animation is done playing.
		/// </summary>
		/// <param name="transitionCompleteCallback">Transition complete callback.</param>
		public void Play(System.Action transitionCompleteCallback)
		{
			this.transitionCompleteCallback = transitionCompleteCallback;
			
			transitionAnimation.PrePlayEvent();
			
			animation.enabled = true;
			
			animation[clip.name].enabled = true;
			// Rewind and sample before playing, so the first rendered frame shows the starting
			// pose.
			animation[clip.name].time = 0;
			animation[clip.name].speed = 1;
			animation[clip.name].weight = 1;
			animation[clip.name].layer = 1;
			animation[clip.name].wrapMode = WrapMode.Default;
			animation.Sample ();
			
			animation.Play( clip.name);
		}
		
		private void AnimationDone()
		{
			transitionAnimation.PostPlayEvent();
			
			transitionAnimation.Reset(transitionGameObject);
			
			// Remove the clip off the animation.
			animation.RemoveClip(clip.name);
			
			animation.clip = null;
			
			GameObject.Destroy(receiver);
			receiver = null;
			clip = null;
			
			animation.enabled = false;
			animation = null;
			transitionGameObject = null;
			
			// Cleared before the call, so a callback that starts another transition sees a clean
			// state.
			System.Action callback = transitionCompleteCallback;
			transitionCompleteCallback = null;

			callback();
		}
	}
}
