/*
 * Wraps one transitionable item and one ITransition into a step that is prepared, then played, and
 * reports back through the callbacks in a TransitionConstant. Load rejects any null part.
 * PrepareTransition asks the item to get ready; ExperienceReady then sets up the ITransition and
 * reports ready. Activate shows an entering item before playing and hides a leaving item after it.
 * Activate expects ExperienceReady to have run first, because it reads the failed flag and plays
 * the prepared transition.
 */
using System;
using Utilities;

/// <summary>
/// Consolidated information about a transition.
/// </summary>
namespace Targets.Chapters.Transitions
{
	public sealed class Transition
	{
		private readonly TransitionConstant constant;
		private readonly ITransitionable transitionable;
		private readonly ITransition transition;
		/// <summary>
		/// Set when the experience came back without an object; such an item is neither shown nor
		/// animated, it only reports finished when its turn comes.
		/// </summary>
		private bool failed;
		
		private Transition(TransitionConstant constant, ITransitionable transitionable, ITransition transition)
		{
			this.constant = constant;
			this.transitionable = transitionable;
			this.transition = transition;
		}
		/// <summary>
		/// Returns null and logs when any part is null, so callers must check the result; the
		/// controller then leaves that item out of its counts.
		/// </summary>
		public static Transition Load(TransitionConstant constant, ITransitionable transitionable, ITransition transition)
		{
			if (constant == null)
			{
				Log.Error("Targets.Chapters.Transitions: Load: TransitionConstant was null.");
				return null;
			}

			if (transitionable == null)
			{
				Log.Error("Targets.Chapters.Transitions: Load: ITransitionable was null.");
				return null;
			}

			if (transition == null)
			{
				Log.Error("Targets.Chapters.Transitions: Load: ITransition was null.");
				return null;
			}

			return new Transition(constant, transitionable, transition);
		}
		public void PrepareTransition()
		{
			// The item calls ExperienceReady back once its object exists, and only then is the
			// ITransition prepared.
			transitionable.PrepareToActivate(ExperienceReady);
		}
		public void Activate()
		{
			// A failed item still reports finished, so the controller's count of items left to
			// finish can reach zero.
			if (failed)
			{
				constant.transitionIsFinishedCallback(transitionable);
				return;
			}
			// Entering items are switched on before their animation so they are visible while it
			// plays; leaving items are switched off only in TransitionFinished.
			if (constant.direction == Direction.In)
				ToggleExperience(true);

			transition.Play(TransitionFinished);
		}
		private void ExperienceReady(ITransitionable experience, UnityEngine.GameObject experienceGameObject)
		{
			UnityEngine.GameObject transitionableGameObject = experience.transitionGameObject;
			failed = transitionableGameObject == null;
			if (failed)
				Log.Error(string.Format("Targets.Chapters.Transitions.Transition: ExperienceReady: Failed to locate the transioning gameobject for the transition for the experience \"{0}\".", (experience == null) ? "null" : ((AExperience)experience).name));
			else if (!transition.PrepareTransition(transitionableGameObject, experienceGameObject, constant.direction))
				Log.Error (string.Format("Targets.Chapters.Transitions.Transition: ExperienceReady: Failed to prepare the transition for the experience \"{0}\".", (experience == null)? "null" : ((AExperience)experience).name));

			// Ready is reported even on failure, because the controller plays nothing until every
			// item has reported.
			constant.transitionIsReadyCallback(experience);
		}
		private void TransitionFinished()
		{
			if (constant.direction == Direction.Out)
				ToggleExperience(false);

			constant.transitionIsFinishedCallback(transitionable);
		}
		private void ToggleExperience(bool activate)
		{
			// If activating the experience, ensure taht we are not being
			// told to do so without an Experience location.
			if (activate == true)
			{
				if (constant.activateLocation != null)
				{
					// The object is switched on before Activate, while the deactivation branch
					// switches it off only after Deactivate.
					transitionable.transitionGameObject.SetActive(true);
					transitionable.Activate(constant.activateLocation.Value);
				}
				else
				{
					Log.Error ("Targets.Chapters.Transitions: ToggleExperience: Was not told where to activate.");
				}
			}
			// Deactivation, ensure a reason for it being deactivated.
			else 
			{
				if (constant.deactivationReason != null)
				{
					transitionable.Deactivate(constant.deactivationReason.Value);
					transitionable.transitionGameObject.SetActive(false);
				}
				else
				{
					Log.Error("Targets.Chapters.Transitions: ToggleExperience: Was not told why its deactivating.");
				}
			}
		}
	}

	/// <summary>
	/// Settings shared by every Transition of one direction. The controller gives the leaving
	/// constant no location and the entering one no deactivation reason, so a mixed-up direction
	/// would reach the error logs in ToggleExperience.
	/// </summary>
	public class TransitionConstant
	{
		public readonly Direction direction;
		public readonly System.Nullable<ExperienceLocation> activateLocation;
		public readonly System.Nullable<AExperience.DeactivationReason> deactivationReason;
		public readonly System.Action<ITransitionable> transitionIsReadyCallback;
		public readonly System.Action<ITransitionable> transitionIsFinishedCallback;

		public TransitionConstant(Direction direction,
		                          System.Nullable<ExperienceLocation> activateLocation,
		                          System.Nullable<AExperience.DeactivationReason> deactivationReason,
		                          System.Action<ITransitionable> transitionIsReadyCallback,
		                          System.Action<ITransitionable> transitionIsFinishedCallback)
		{
			this.direction = direction;
			this.activateLocation = activateLocation;
			this.deactivationReason = deactivationReason;
			this.transitionIsReadyCallback = transitionIsReadyCallback;
			this.transitionIsFinishedCallback = transitionIsFinishedCallback;
		}
	}
}
