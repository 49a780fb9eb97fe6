/*
 * Static holder for one effect shown while any tracking effect is subscribed. The first subscriber
 * activates it and removing the last one deactivates it. Subscribers live in a set, so adding or
 * removing the same effect twice changes nothing. MilliSecondDelay is only stored, for callers to
 * read.
 */
using UnityEngine;
using System.Collections.Generic;
using TrackingEffects.EffectBehaviors;

namespace TrackingEffects
{
	public static class ChapterChangingIndicator
	{
		/// <summary>
		/// Init never clears this set, so subscribers outlive a re-Init and decide whether the new
		/// effect shows at once.
		/// </summary>
		static readonly HashSet<TrackingEffectBase> subscribers = new HashSet<TrackingEffectBase>();

		static EffectBehaviorBase effect = null;
		public static int MilliSecondDelay { get; private set; }

		/// <summary>
		/// Calling it again tears down the previous effect's object first. A new effect starts
		/// hidden until the first subscriber arrives, or shown when subscribers are still there.
		/// </summary>
		public static void Init(EffectBehaviorBase effect, int milliSecondDelay)
		{
			if (ChapterChangingIndicator.effect != null)
			{
				Utilities.Log.Warning("ChapterChangingIndicator: Init: Effect already initialized.");
				// Unity's bool check is false once the GameObject is destroyed. The old reference
				// is then not cleared here, but it is overwritten just below.
				if (ChapterChangingIndicator.effect.gameObject)
				{
					ChapterChangingIndicator.effect.DeActivate();
					GameObject.Destroy(ChapterChangingIndicator.effect.gameObject);
					ChapterChangingIndicator.effect = null;
				}
			}
			ChapterChangingIndicator.effect = effect;
			ChapterChangingIndicator.MilliSecondDelay = milliSecondDelay;

			if (ChapterChangingIndicator.effect != null)
			{
				// Deactivated before any Activate call, so a new effect starts hidden whatever its
				// active state was.
				ChapterChangingIndicator.effect.gameObject.SetActive(false);
				if (subscribers.Count > 0)
				{
					ChapterChangingIndicator.effect.Activate();
				}
			}
		}

		public static void AddSubscriber(TrackingEffectBase trackingEffect)
		{
			if (trackingEffect != null && !subscribers.Contains(trackingEffect))
			{
				Debug.Log("AddSubscriber");
				subscribers.Add(trackingEffect);
				// The IsActivated check keeps later subscribers from activating an effect that is
				// already running.
				if (effect != null && !effect.IsActivated)
				{
					effect.Activate();
				}
			}
		}

		public static void RemoveSubscriber(TrackingEffectBase trackingEffect)
		{
			if (trackingEffect != null && subscribers.Contains(trackingEffect))
			{
				Debug.Log("RemoveSubscriber");
				subscribers.Remove(trackingEffect);
				if (effect != null && effect.IsActivated && subscribers.Count == 0)
				{
					effect.DeActivate();
				}
			}
		}
	}
}
