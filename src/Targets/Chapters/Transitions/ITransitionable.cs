using System;
using UnityEngine;

namespace Targets.Chapters.Transitions
{
	/// <summary>
	/// Something a TransitionController moves in or out: it prepares its object, hands back the
	/// object through the callback, and is shown or hidden inside its transition wrapper.
	/// </summary>
	public interface ITransitionable
	{
		string name { get; }
		GameObject transitionGameObject { get; }
		void PrepareToActivate(Action<ITransitionable, GameObject> preparationCompleteCallback);
		void Activate(ExperienceLocation location);
		void Deactivate(AExperience.DeactivationReason reason);
	}
}
