using System;
using UnityEngine;

namespace TrackingEffects.Data
{
	/// <summary>
	/// Configuration of the tracking effects: the Resources path of the tracking effect prefab,
	/// the data of its scanning, loading and chapter-change effects, and how long a chapter change
	/// runs before the chapter-change indicator shows.
	/// </summary>
	public class TrackingEffectData
	{
		Action<TrackingEffectBase, ITargetTransform> clearCallback;

		public TrackingEffectData() { }

		public string Prefab { get; private set; }
		public EffectBehaviorData ScanningEffect { get; private set; }
		public EffectBehaviorData LoadingEffect { get; private set; }
		public EffectBehaviorData ChapterChangeEffect { get; private set; }
		public int ChapterChangeMilliSecondDelay { get; private set; }

		/// <summary>
		/// Fails without a tracking effect prefab. Sets up the shared chapter-change indicator.
		/// </summary>
		public bool Init(Action<TrackingEffectBase, ITargetTransform> clearCallback)
		{
			if (string.IsNullOrEmpty(Prefab))
			{
				Utilities.Log.Error("TrackingEffectData: Init: No tracking effect prefab is set.");
				return false;
			}
			this.clearCallback = clearCallback;
			ChapterChangingIndicator.Init(ChapterChangeEffect != null ? ChapterChangeEffect.Instantiate(null) : null, ChapterChangeMilliSecondDelay);
			return true;
		}

		/// <summary>
		/// Makes a tracking effect on the target, or on screen for a null target.
		/// </summary>
		public TrackingEffectBase Create(ITargetTransform target)
		{
			GameObject effectObject = EffectBehaviorData.InstantiatePrefab(Prefab, target != null ? target.Transform : null);
			TrackingEffectBase effect = effectObject != null ? effectObject.GetComponent<TrackingEffectBase>() : null;
			if (effect == null)
			{
				Utilities.Log.Error("TrackingEffectData: Create: No tracking effect at " + Prefab);
				if (effectObject != null)
				{
					UnityEngine.Object.Destroy(effectObject);
				}
				return null;
			}
			effect.Init(this, clearCallback, target);
			return effect;
		}
	}
}
