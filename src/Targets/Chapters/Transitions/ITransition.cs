using System;
using UnityEngine;

namespace Targets.Chapters.Transitions
{
	/// <summary>
	/// One way of moving a wrapper in or out; Play calls its callback once when done.
	/// </summary>
	public interface ITransition
	{
		bool PrepareTransition(GameObject transitionGameObject, GameObject behaviorGameObject, Direction direction);
		void Play(Action transitionCompleteCallback);
	}
}
